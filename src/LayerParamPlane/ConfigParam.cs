using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NLua;

namespace LayerParamPlane
{
    /// <summary>
    /// 图层参数对话框的配置：输入脚本中的可选字段、系统参数文件（.pmtz）和单位
    /// </summary>
    public class ConfigParam
    {
        #region 静态参数
        private static readonly ConfigParam instance = new ConfigParam();

        /// <summary>
        /// 默认图层参数模板（DefaultLayerParams.lua）的路径
        /// </summary>
        public static string LayerParamIniFilePath { get; set; }

        /// <summary>
        /// 系统参数文件（.pmtz）的路径
        /// </summary>
        public static string Ch0_PEPmtzFilePath { get; set; }

        public static string LayerTechicIniFilePath { get; set; }

        /// <summary>
        /// Gases of the system file; the key is the gas's position there, which is also its index
        /// in a gas combo box. The same object is refilled on every load.
        /// </summary>
        public static Dictionary<int, GasParam> GasParams { get; } = new Dictionary<int, GasParam>();

        public static ConfigParam GetInstance()
        {
            return instance;
        }
        #endregion

        private ConfigParam()
        {
            VelocityUnit = VelocityUnits[0];
            AccelerationUnit = AccelerationUnits[0];
            TimeUnit = TimeUnits[0];
            PressureUnit = PressureUnits[0];
        }

        #region 输入参数
        public string DialogTitle { get; set; } = string.Empty;

        /// <summary>
        /// 图层颜色，以'-'分隔
        /// </summary>
        public string Colors { get; set; } = string.Empty;

        /// <summary>
        /// 输入脚本含有 Params.LayerParams.SingleParams 时为单图层编辑
        /// </summary>
        public bool EditSingleLayerParams { get; set; }

        public int EditMode { get; set; }

        public int TechnicLibraryMode { get; set; }

        public int StartAction { get; set; }

        public BindingParam BindingParam { get; } = new BindingParam();

        /// <summary>
        /// Runs the input script in its own Lua state and reads the optional fields of Params;
        /// then loads the system file at Ch0_PEPmtzFilePath when it exists.
        /// </summary>
        public void Parse(string inputParams)
        {
            using (var lua = new Lua())
            {
                lua.State.Encoding = Encoding.UTF8;
                lua.DoString(inputParams, "chunk");
                LuaTable paramTable = lua.GetTable("Params");
                var layerTable = paramTable["LayerParams"] as LuaTable;
                EditSingleLayerParams = layerTable?["SingleParams"] is LuaTable;
                DialogTitle = Convert.ToString(paramTable["DialogTitle"]);
                Colors = Convert.ToString(paramTable["Colors"]);
                EditMode = Convert.ToInt32(paramTable["EditMode"]);
                TechnicLibraryMode = Convert.ToInt32(paramTable["TechnicLibraryMode"]);
                StartAction = Convert.ToInt32(paramTable["StartAction"]);
            }
            if (File.Exists(Ch0_PEPmtzFilePath))
            {
                LoadSystemParam(Ch0_PEPmtzFilePath);
            }
        }
        #endregion

        #region 单位
        public List<string> VelocityUnits { get; } = new List<string> { "mm/s", "m/min" };

        public List<string> AccelerationUnits { get; } = new List<string> { "mm/s^2", "G" };

        public List<string> TimeUnits { get; } = new List<string> { "ms", "s" };

        public List<string> PressureUnits { get; } = new List<string> { "bar", "MPa" };

        public string VelocityUnit { get; set; }

        public string AccelerationUnit { get; set; }

        public string TimeUnit { get; set; }

        public string PressureUnit { get; set; }
        #endregion

        #region 系统参数
        public double MaxPower { get; set; }

        /// <summary>
        /// 备用气体的序号
        /// </summary>
        public int BackupGasIndex { get; set; }

        /// <summary>
        /// True when the file runs as Lua and defines SystemParams with a GasParams table.
        /// </summary>
        public bool CheckSystemParam(string filePath)
        {
            try
            {
                using (var lua = new Lua())
                {
                    lua.DoFile(filePath);
                    return (lua["SystemParams"] as LuaTable)?["GasParams"] is LuaTable;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the file over Ch0_PEPmtzFilePath when that path is set, then loads it.
        /// </summary>
        public void UpdateSystemParam(string filePath)
        {
            if (!string.IsNullOrEmpty(Ch0_PEPmtzFilePath) && Path.GetFullPath(filePath) != Path.GetFullPath(Ch0_PEPmtzFilePath))
            {
                File.Copy(filePath, Ch0_PEPmtzFilePath, true);
            }
            LoadSystemParam(filePath);
        }

        private void LoadSystemParam(string filePath)
        {
            using (var lua = new Lua())
            {
                lua.State.Encoding = Encoding.UTF8;
                lua.DoFile(filePath);
                var systemParams = (LuaTable)lua["SystemParams"];
                MaxPower = Convert.ToDouble(systemParams["MaxPower"]);
                BackupGasIndex = Convert.ToInt32(systemParams["BackupGasIndex"]);
                GasParams.Clear();
                // Filled in key order, so the gas combo boxes list the gases by position.
                foreach (var gas in lua.GetTableDict((LuaTable)systemParams["GasParams"]).OrderBy(t => Convert.ToInt32(t.Key)))
                {
                    var gasTable = (LuaTable)gas.Value;
                    GasParams.Add(Convert.ToInt32(gas.Key), new GasParam
                    {
                        GasName = Convert.ToString(gasTable["GasName"]),
                        GasIndex = Convert.ToInt32(gasTable["GasIndex"]),
                        MaxValue = Convert.ToDouble(gasTable["MaxValue"])
                    });
                }
            }
        }
        #endregion
    }
}
