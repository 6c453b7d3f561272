/*
 * Loads a technic file chosen in a library picker as Lua, turns its LayerParams.SingleParams table
 * into parameter entries, and replaces the current layer's parameters in the owning control. The
 * confirm handler writes into that control's Lua state, dictionaries and layer list, so the window
 * needs the control-taking constructor.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace LayerParamPlane
{
    /// <summary>
    ///     SelectTechnic.xaml 的交互逻辑
    /// </summary>
    public partial class SelectTechnic : Window
    {
        /// <summary>
        /// Owning control; the parameterless constructor leaves it null.
        /// </summary>
        private LayerParamUserControl layerParamUserControl;

        public SelectTechnic()
        {
            InitializeComponent();
        }

        public SelectTechnic(LayerParamUserControl layerParamUserControl) : this()
        {
            this.layerParamUserControl = layerParamUserControl;
        }


        private void TechnicLibraryManager_OnConfirmEvent(object sender, RoutedEventArgs e)
        {
            // Only the library manager provides the selected file path.
            if (!(sender is Bravevia.Phoenix.UI.LaserControls.TechnicLibraryManager))
                return;

            // Reads the file in the system default encoding and runs it as a Lua chunk.
            var content = File.ReadAllText(((Bravevia.Phoenix.UI.LaserControls.TechnicLibraryManager)sender).SelectedFilePath, Encoding.Default);
            layerParamUserControl.lua.DoString(content, "chunk");

            var layerParam = layerParamUserControl.lua.GetTable("LayerParams.SingleParams");
            layerParamUserControl.dicParams = new Dictionary<string, LayerParamInfo>();
            ExtendMethods.ToLayerParam(layerParam, layerParamUserControl.lua, layerParamUserControl.dicParams, "");
            layerParam.Dispose();
            // Files with no Version entry go through the pressure conversion.
            if (!layerParamUserControl.dicParams.ContainsKey("Version"))
                layerParamUserControl.LoadPressureConverter(layerParamUserControl.dicParams);

            // Fit the loaded values onto the normal layer template, then stamp this layer's own
            // name and index.
            layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex] = ExtendMethods.CopyToTemplate(layerParamUserControl.dicParams, layerParamUserControl.normalLayerTemplate);
            layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex]["Name"] =
                    new LayerParamInfo("Name", layerParamUserControl.layerNames[layerParamUserControl.CurLayerIndex]);
            layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex]["Index"] =
                new LayerParamInfo("Index", layerParamUserControl.CurLayerIndex.ToString());

            // Push the new layer entries to the bound UI.
            layerParamUserControl.UpdateDataBinding(layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex]);
        }
    }
}
