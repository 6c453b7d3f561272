/*
 * Loads one layer's parameters from a Lua script file into a shared LayerParamUserControl. The
 * constructor only stores references. ImportLayerParams runs the script on the control's own Lua
 * state, converts the resulting table and puts it in the slot of the currently selected layer, so
 * the other layers keep their values.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using NLua;
using Bravevia.Laser.CommonControlsPlane;
using Bravevia.Phoenix.UI.LaserControls;
using TechnicLibraryManagerPlane;

namespace LayerParamPlane
{
    public class OpenSingleTechnic
    {
        #region 构造函数

        private readonly LayerParamUserControl layerParamUserControl;
        private readonly Dictionary<string, LayerParamInfo> curLayerParams;

        public string TechnicRemarks { get; set; } = string.Empty;

        public OpenSingleTechnic(Dictionary<string, LayerParamInfo> curLayerParams, LayerParamUserControl layerParamUserControl)
        {
            this.curLayerParams = curLayerParams;
            this.layerParamUserControl = layerParamUserControl;
        }
        #endregion

        #region 导入参数

        private void ImportLayerParams(string filePath)
        {
            var script = File.ReadAllText(filePath, Encoding.Default);
            layerParamUserControl.lua.DoString(script, "chunk");

            LuaTable layerParams = layerParamUserControl.lua.GetTable("LayerParams.SingleParams");
            layerParamUserControl.dicParams = new Dictionary<string, LayerParamInfo>();

            // dicParams gets a new dictionary before the conversion so that entries from an
            // earlier import cannot mix into this one.
            layerParams.ToLayerParam(layerParamUserControl.lua, layerParamUserControl.dicParams);

            //如果没有找到Version则从ConfigParam中读取全局参数类型
            if (!layerParamUserControl.dicParams.ContainsKey("Version"))
            {
                layerParamUserControl.LoadPressureConverter(layerParamUserControl.dicParams);
            }

            // The converted values are laid over normalLayerTemplate, and the result replaces only
            // the entry at CurLayerIndex. The binding refresh then shows that same entry.
            layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex] = layerParamUserControl.dicParams.CopyToTemplate(layerParamUserControl.normalLayerTemplate);
            layerParamUserControl.UpdateDataBinding(layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex]);

            layerParams?.Dispose();
        }
        #endregion
    }
}
