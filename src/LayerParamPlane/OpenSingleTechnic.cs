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

        private readonly LayerParamUserControl layerParamDialog;
        private readonly Dictionary<string, LayerParamInfo> curLayerParams;

        public string TechnicRemarks { get; set; } = string.Empty;

        public OpenSingleTechnic(Dictionary<string, LayerParamInfo> curLayerParams, LayerParamUserControl layerParamUserControl)
        {
            this.curLayerParams = curLayerParams;
            layerParamDialog = layerParamUserControl;
        }
        #endregion

        #region 导入参数

        private void ImportLayerParams(string filePath)
        {
            var temp = File.ReadAllText(filePath, Encoding.Default);
            layerParamDialog.lua.DoString(temp, "chunk");

            LuaTable layerParams = layerParamDialog.lua.GetTable("LayerParams.SingleParams");
            layerParamDialog.dicParams = new Dictionary<string, LayerParamInfo>();

            layerParams.ToLayerParam(layerParamDialog.lua, layerParamDialog.dicParams);

            //如果没有找到Version则从ConfigParam中读取全局参数类型
            if (!layerParamDialog.dicParams.ContainsKey("Version"))
            {
                layerParamDialog.LoadPressureConverter(layerParamDialog.dicParams);
            }

            layerParamDialog.listLayerParamdic[layerParamDialog.CurLayerIndex] = layerParamDialog.dicParams.CopyToTemplate(layerParamDialog.normalLayerTemplate);
            layerParamDialog.UpdateDataBinding(layerParamDialog.listLayerParamdic[layerParamDialog.CurLayerIndex]);

            layerParams?.Dispose();
        }
        #endregion
    }
}
