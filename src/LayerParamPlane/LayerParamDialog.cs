/*
 * Hosts a LayerParamUserControl in a window, exposes its results, and can also build a default
 * layer parameter string through Lua. Each constructor overload creates the user control from the
 * caller's parameter text and subscribes OnOk, so the control's OK closes the dialog with
 * DialogResult true. It then adds the control as content and picks an owner and a title. After
 * closing, callers read LayerParams, ModifyFlags and the unit properties from the hosted control,
 * so they must do this before Dispose clears it. The static path properties forward to ConfigParam
 * and are shared by every dialog and by GetDefaultLayerParam.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NLua;

using System.Windows;

using Bravevia.Laser.CommonControlsPlane;

namespace LayerParamPlane
{
    /// <summary>
    /// 交互逻辑
    /// </summary>
    public partial class LayerParamDialog
    {
        private LayerParamUserControl ucLayerParam;

        public LayerParamDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 加载默认图层参数
        /// </summary>
        public static string GetDefaultLayerParam()
        {
            StringBuilder paramsBuilder = new StringBuilder();
            // The null argument formats as empty text, producing Params={LayerParams={}} with an
            // empty inner table, so ParseAllLayerParams always takes its default-table branch
            // here.
            paramsBuilder.AppendFormat("Params={0}LayerParams={1}{2}{3}{4}", "{", "{", null, "}", "}");
            return ParseAllLayerParams(paramsBuilder.ToString());
        }

        /// <summary>
        /// Runs the text as a Lua chunk and looks up Params.LayerParams. Only when that table is
        /// missing or has no keys does it build default parameters from
        /// ConfigParam.LayerParamIniFilePath and the layer names below, then serialize and return
        /// them. When the input already holds layers, the result is an empty string, not the input.
        /// </summary>
        private static string ParseAllLayerParams(string inputParams)
        {
            Lua lua = new Lua();
            lua.State.Encoding = Encoding.UTF8;

            // Seven layer names are passed to the default-table builder in this order: three
            // localized graphic sizes, L1 to L3, and a localized mark layer.
            string[] layerNames = { Localizer.LS("LayerName.BigGraphics", "大图形"), Localizer.LS("LayerName.MediumGraphics", "中图形"), Localizer.LS("LayerName.SmallGraphics", "小图形"), "L1", "L2", "L3", Localizer.LS("LayerName.Mark", "打标") };

            var regionParams = new List<Dictionary<string, LayerParamInfo>>();  //多区域内图层参数
            string outputParamString = string.Empty;
            lua.DoString(inputParams, "chunk");
            var paramTable = lua.GetTable("Params");
            lua.GetTableDict(paramTable);
            LuaTable layerTable = lua.GetTable("Params.LayerParams");
            if (layerTable == null || layerTable.Keys.Count == 0)
            {
                ExtendMethods.CreateNewDefaultLayerParamTable(lua, regionParams, ConfigParam.LayerParamIniFilePath, layerNames, 8);
                outputParamString = ExtendMethods.ToLuaTableString(regionParams);
            }
           
            lua.Dispose();
            return outputParamString;
        }

        public LayerParamDialog(string inputParams, Window ownerWindow = null)
            : this()
        {
            ucLayerParam = new LayerParamUserControl(inputParams);
            // Removing before adding keeps OnOk subscribed exactly once; every overload repeats
            // the same pair.
            ucLayerParam.OnOk -= OnOk;
            ucLayerParam.OnOk += OnOk;
            AddChild(ucLayerParam);

            // An explicit owner wins; otherwise ExtendMethods.GetOwnerWindow supplies one. The
            // title falls back to the localized layer-setting text when ConfigParam.DialogTitle is
            // null or empty.
            Owner = ownerWindow ?? ExtendMethods.GetOwnerWindow(this);
            Title = string.IsNullOrEmpty(ucLayerParam.ConfigParam.DialogTitle) ? Localizer.LS("UI.LayerSet", "图层设置") : ucLayerParam.ConfigParam.DialogTitle;
        }

        public LayerParamDialog(string color, string inputParams, Window ownerWindow = null)
            : this()
        {
            ucLayerParam = new LayerParamUserControl(color, inputParams);
            ucLayerParam.OnOk -= OnOk;
            ucLayerParam.OnOk += OnOk;
            AddChild(ucLayerParam);

            Owner = ownerWindow ?? ExtendMethods.GetOwnerWindow(this);
            Title = string.IsNullOrEmpty(ucLayerParam.ConfigParam.DialogTitle) ? Localizer.LS("UI.LayerSet", "图层设置") : ucLayerParam.ConfigParam.DialogTitle;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="isVisExportButton">是否显示导出按钮</param>
        public LayerParamDialog(string color, string inputParams, Window ownerWindow, bool isVisExportButton)
            : this()
        {
            ucLayerParam = new LayerParamUserControl(color, inputParams);
            // This only hides the export button; it still exists on the user control.
            if (!isVisExportButton)
            {
                ucLayerParam.btnExport.Visibility = Visibility.Collapsed;
            }
            ucLayerParam.OnOk -= OnOk;
            ucLayerParam.OnOk += OnOk;
            AddChild(ucLayerParam);

            Owner = ownerWindow ?? ExtendMethods.GetOwnerWindow(this);
            Title = string.IsNullOrEmpty(ucLayerParam.ConfigParam.DialogTitle) ? Localizer.LS("UI.LayerSet", "图层设置") : ucLayerParam.ConfigParam.DialogTitle;
        }

        public LayerParamDialog(string color, string unit, string inputParams, Window ownerWindow = null)
            : this()
        {
            StringBuilder paramStrings = new StringBuilder();
            // Unlike the other overloads, this one wraps the raw layer text itself: for example,
            // inputParams "[1]={...}" becomes Params={LayerParams={[1]={...}}} before the control
            // parses it.
            paramStrings.AppendFormat("Params={0}LayerParams={1}{2}{3}{4}", "{", "{", inputParams, "}", "}");
            ucLayerParam = new LayerParamUserControl(color, unit, paramStrings.ToString());
            ucLayerParam.OnOk -= OnOk;
            ucLayerParam.OnOk += OnOk;
            AddChild(ucLayerParam);

            Owner = ownerWindow ?? ExtendMethods.GetOwnerWindow(this);
            Title = string.IsNullOrEmpty(ucLayerParam.ConfigParam.DialogTitle) ? Localizer.LS("UI.LayerSet", "图层设置") : ucLayerParam.ConfigParam.DialogTitle;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public LayerParamDialog(string inputParams, Dictionary<object, object> technicInfo, Window ownerWindow = null)
            : this()
        {
            // Color and unit are passed as empty strings; the technicInfo dictionary goes to the
            // control unchanged.
            ucLayerParam = new LayerParamUserControl("", "", inputParams, technicInfo);
            ucLayerParam.OnOk -= OnOk;
            ucLayerParam.OnOk += OnOk;
            AddChild(ucLayerParam);

            Owner = ownerWindow ?? ExtendMethods.GetOwnerWindow(this);
            Title = string.IsNullOrEmpty(ucLayerParam.ConfigParam.DialogTitle) ? Localizer.LS("UI.LayerSet", "图层设置") : ucLayerParam.ConfigParam.DialogTitle;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="isVisExportButton">是否显示导出按钮</param>
        public LayerParamDialog(string inputParams, Dictionary<object, object> technicInfo, Window ownerWindow, bool isVisExportButton)
            : this()
        {
            ucLayerParam = new LayerParamUserControl("", "", inputParams, technicInfo);
            if (!isVisExportButton)
            {
                ucLayerParam.btnExport.Visibility = Visibility.Collapsed;
            }
            ucLayerParam.OnOk -= OnOk;
            ucLayerParam.OnOk += OnOk;
            AddChild(ucLayerParam);

            Owner = ownerWindow ?? ExtendMethods.GetOwnerWindow(this);
            Title = string.IsNullOrEmpty(ucLayerParam.ConfigParam.DialogTitle) ? Localizer.LS("UI.LayerSet", "图层设置") : ucLayerParam.ConfigParam.DialogTitle;
        }

        private void OnOk(object sender, EventArgs e)
        {
            // WPF allows setting DialogResult only on a window opened with ShowDialog; a window
            // opened with Show throws here.
            DialogResult = true;
            this.Close();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Centers the window on the primary screen from its Width and Height, ignoring the
            // owner's position. It runs on ContentRendered, so it applies after the content is
            // first drawn.
            Left = SystemParameters.PrimaryScreenWidth / 2 - Width / 2;
            Top = SystemParameters.PrimaryScreenHeight / 2 - Height / 2;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Detaching OnOk stops the user control from holding a reference to this closed
            // window. The forced collection and finalizer wait then block until pending finalizers
            // finish.
            this.ucLayerParam.OnOk -= this.OnOk;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void Dispose()
        {
            // Also nulls the hosted control, after which LayerParams, ModifyFlags and the unit
            // properties throw. Calling it after Window_Closed only repeats an unsubscribe that
            // does nothing.
            this.ucLayerParam.OnOk -= this.OnOk;
            this.ucLayerParam = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #region Public Property

        /// <summary>
        /// This is static and backed by ConfigParam, so setting it affects every dialog and
        /// GetDefaultLayerParam; set it before either needs the file.
        /// </summary>
        public static string LayerParamIniFilePath
        {
            get
            {
                return ConfigParam.LayerParamIniFilePath;
            }
            set
            {
                ConfigParam.LayerParamIniFilePath = value;
            }
        }

        public static string Ch0_PEPmtzFilePath
        {
            get
            {
                return ConfigParam.Ch0_PEPmtzFilePath;
            }
            set
            {
                ConfigParam.Ch0_PEPmtzFilePath = value;
            }
        }

        public static string LayerTechicIniFilePath
        {
            get
            {
                return ConfigParam.LayerTechicIniFilePath;
            }
            set
            {
                ConfigParam.LayerTechicIniFilePath = value;
            }
        }

        /// <summary>
        /// 返回当前图层参数
        /// </summary>
        public string LayerParams
        {
            get
            {
                // Reads from the hosted control at call time rather than from a stored copy, so it
                // reflects the control's current state.
                return ucLayerParam.OutLayerParams;
            }
        }

        /// <summary>
        /// 返回当前控件区域修改标志列表，每位对应一个控制区域
        /// </summary>
        public uint ModifyFlags
        {
            get
            {
                return ucLayerParam.ModifyFlags;
            }
        }

        /// <summary>
        /// 返回时间单位
        /// </summary>
        public string TimeUnit
        {
            get
            {
                return ucLayerParam.ConfigParam.TimeUnit;
            }
        }

        /// <summary>
        /// 返回速度单位
        /// </summary>
        public string VelocityUnit
        {
            get
            {
                return ucLayerParam.ConfigParam.VelocityUnit;
            }
        }

        /// <summary>
        /// 返回加速度单位
        /// </summary>
        public string AccelerationUnit
        {
            get
            {
                return ucLayerParam.ConfigParam.AccelerationUnit;
            }
        }

        /// <summary>
        /// 返回压力单位
        /// </summary>
        public string PressureUnit
        {
            get
            {
                return ucLayerParam.ConfigParam.PressureUnit;
            }
        }
        # endregion Public Property
    }
}
