/*
 * Handles a SaveTechnic control's save event for the layer parameter dictionary passed in at
 * construction, in one of two modes chosen by isModifiedRemark. In remark mode it only rewrites
 * the Remark and remark-field entries of that dictionary in place, and no file is written.
 * Otherwise it serializes the layers into a file with an .ltpx extension, asking before it
 * overwrites an existing one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using System.Windows;

using Bravevia.Laser.CommonControlsPlane;

namespace LayerParamPlane
{
    /// <summary>
    /// 交互逻辑
    /// </summary>
    public partial class SaveTechnicDialog
    {
        private readonly LayerParamUserControl layerParamUserControl;
        private readonly Dictionary<string, LayerParamInfo> curLayerParams;
        private bool isModifiedRemark = false;

        public SaveTechnicDialog()
        {
            InitializeComponent();
        }

        public SaveTechnicDialog(Dictionary<string, LayerParamInfo> curLayerParams, LayerParamUserControl layerParamUserControl, bool isModifiedRemark)
            : this()
        {
            this.curLayerParams = curLayerParams;
            this.layerParamUserControl = layerParamUserControl;
            this.isModifiedRemark = isModifiedRemark;
        }

        private void SaveTechnic_OnSaveFileEvent(object sender, RoutedEventArgs e)
        {
            if (!(sender is Bravevia.Phoenix.UI.LaserControls.SaveTechnic))
            {
                return;
            }
            var saveTechnic = (Bravevia.Phoenix.UI.LaserControls.SaveTechnic)sender;
            //修改工艺库备注
            if (isModifiedRemark)
            {
                curLayerParams["Remark"].Value = saveTechnic.Remark;
                // TechnicRemarks is split on ':' and part k is paired with remarkFields[k], so it
                // needs at least as many parts as there are fields present in the dictionary.
                // curLayerParams must also hold a Remark key.
                string[] remarkValues = saveTechnic.TechnicRemarks.Split(':');
                for (int k = 0; k < layerParamUserControl.remarkFields.Length; k++)
                {
                    if (curLayerParams.ContainsKey(layerParamUserControl.remarkFields[k]))
                    {
                        curLayerParams[layerParamUserControl.remarkFields[k]].Value = remarkValues[k];
                    }
                }
                return;
            }

            // The path parts are joined by plain concatenation, so TechnicLibraryPath must already
            // end with a directory separator.
            string filePath = saveTechnic.TechnicLibraryPath + saveTechnic.FileSaveName + ".ltpx";
            // Saving stops unless the user confirms with OK; a file name that doesn't exist yet
            // skips the prompt.
            if (File.Exists(filePath) && CustomMessageBox.ShowOKCancel(Localizer.LS("UI.IsOverrideTechnicFile", "工艺库中已经存在同名工艺文件，是否进行覆盖？"), ExtendMethods.GetAppName(), Localizer.LS("UI.Yes", "是"), Localizer.LS("UI.No", "否"), "Exclamation") != MessageBoxResult.OK)
            {
                return;
            }
            string version = "2.0";
            string type = "[[" + "NORMAL" + "]]";
            string singleParamAbout = ExtendMethods.ToLuaTableString(curLayerParams.ToSingleLayerParams(saveTechnic.TechnicRemarks, saveTechnic.Remark));

            //工艺库文件内容
            StringBuilder technicBuilder = new StringBuilder();
            // Produces Lua table text such as LayerParams = { Version=2.0, Type=[[NORMAL]],
            // SingleParams={...} } with CRLF and tab layout; [[NORMAL]] is a Lua long-bracket
            // string.
            technicBuilder.AppendFormat("LayerParams = {0}\r\n\tVersion={1},\r\n\tType={2},\r\n\tSingleParams={3}\r\n{4}", "{", version, type, singleParamAbout, "}");
            // Append is false, so an existing file is replaced; the text is written in
            // Encoding.Default.
            using (var sw = new StreamWriter(filePath, false, Encoding.Default))
            {
                sw.Write(technicBuilder.ToString());
            }
        }
    }
}
