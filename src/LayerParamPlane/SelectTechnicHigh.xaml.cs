/*
 * Dialog that lets the user pick a technic from the library page and loads it into every layer of
 * a LayerParamUserControl. The confirm handler runs the chosen Lua text on the control's Lua state
 * and converts each numbered layer table into the control's layer list. It then merges the last
 * table into the global entry under a GlobalParam. prefix, refreshes the bindings and closes the
 * host window. The control must be passed in through the overloaded constructor before confirm is
 * used.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLua;
using Bravevia.Laser.CommonControlsPlane;

namespace LayerParamPlane
{
    /// <summary>
    /// SelectTechnicHigh.xaml 的交互逻辑
    /// </summary>
    public partial class SelectTechnicHigh : Window
    {
        #region 构造函数
        private LayerParamUserControl layerParamUserControl;
        public SelectTechnicHigh()
        {
            InitializeComponent();

            // The overload chains to this constructor, so initialising the library manager
            // singleton here covers both constructors.
            TechnicLibraryManagerPlane.TechnicLibraryManager.GetInstance().Initialize(null);
            this.KeyDown += new KeyEventHandler(SelectTechnicHigh_KeyDown);
        }

        void SelectTechnicHigh_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }
        }


        public SelectTechnicHigh(LayerParamUserControl layerParamUserControl)
            : this()
        {
            this.layerParamUserControl = layerParamUserControl;
        }
        #endregion

        #region 导入工艺数据
        private void TechnicLibraryPage_OnConfirmClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is TechnicLibraryManagerPlane.TechnicLibraryPage))
            {
                return;
            }

            TechnicLibraryManagerPlane.TechnicLibraryPage technicLibraryPage = (TechnicLibraryManagerPlane.TechnicLibraryPage)sender;
            string selectedLayerParam = technicLibraryPage.SelectedLayerParams;

            // An empty or whitespace-only selection stops with an error and leaves all parameters
            // unchanged. Answering No to the overwrite question below does the same.
            if (string.IsNullOrWhiteSpace(selectedLayerParam))
            {
                CustomMessageBox.ShowOK(Localizer.LS("LayerParam.EmptyTechnicFile", "工艺文件为空，请检查。"), ExtendMethods.GetAppName(), Localizer.LS("UI.Controls.OK", "确定"), "Error");
                return;
            }

            if (CustomMessageBox.ShowYesNo(Localizer.LS("UI.LoadLayerFile", "导入参数将覆盖当前参数，是否继续？"), ExtendMethods.GetAppName(), Localizer.LS("Prog.Yes", "是"), Localizer.LS("Prog.No", "否"), "Question") == MessageBoxResult.No)
            {
                return;
            }


            // The selected text must define a global table named SelectedLayerParams, which is
            // read right after the chunk runs.
            layerParamUserControl.lua.DoString(selectedLayerParam, "chunk");
            LuaTable layersParams = layerParamUserControl.lua.GetTable("SelectedLayerParams");
            //单精加工：支持层1、2的导入，不支持后面层的导入
            if (layerParamUserControl.ConfigParam.TechnicLibraryMode == 1)
            {
                // In library mode 1 with StartAction 1 or 2, the entry under key 7 has its Remark
                // and TechnicRemarks fields set to nil before the layers are read. When that key
                // holds no table, nothing changes.
                if (layerParamUserControl.ConfigParam.StartAction == 1 || layerParamUserControl.ConfigParam.StartAction == 2)
                {
                    LuaTable layer3Params = layersParams[7] as LuaTable;
                    if (layer3Params != null)
                    {
                        layer3Params["Remark"] = null;
                        layer3Params["TechnicRemarks"] = null;
                        layer3Params.Dispose();
                    }
                }

            }

            //提取层参数设置
            for (int i = 0; i < layersParams.Keys.Count - 1; i++)
            {
                layerParamUserControl.dicParams = new Dictionary<string, LayerParamInfo>();
                // Integer keys 0 to Count-2 are read as layers and key Count-1 as the global
                // table. With 5 keys, layers 0 to 3 are imported and key 4 becomes the global
                // entry. layerNames and listLayerParamdic need at least that many layer slots.
                LuaTable layerParams = (LuaTable)layersParams[i];

                layerParams.ToLayerParam(layerParamUserControl.lua, layerParamUserControl.dicParams);

                //如果没有找到Version则从ConfigParam中读取全局参数类型
                if (!layerParamUserControl.dicParams.ContainsKey("Version"))
                {
                    layerParamUserControl.LoadPressureConverter(layerParamUserControl.dicParams);
                }

                // The target slot's position and name are written into Index and Name, whatever
                // the file stored for them.
                layerParamUserControl.dicParams.ReplaceValue("Index", i.ToString());
                layerParamUserControl.dicParams.ReplaceValue("Name", layerParamUserControl.layerNames[i]);
                layerParamUserControl.listLayerParamdic[i] = layerParamUserControl.dicParams.CopyToTemplate(layerParamUserControl.normalLayerTemplate);

                layerParams?.Dispose();
            }

            //提取全局参数设置
            layerParamUserControl.dicParams = new Dictionary<string, LayerParamInfo>();
            LuaTable globalTable = (LuaTable)layersParams[layersParams.Keys.Count - 1];

            globalTable.ToLayerParam(layerParamUserControl.lua, layerParamUserControl.dicParams);
            Dictionary<string, LayerParamInfo> globalParams = new Dictionary<string, LayerParamInfo>();
            foreach (var item in layerParamUserControl.dicParams)
            {
                // Each key gets the "GlobalParam." prefix to match the keys of the control's
                // global entry, so Remark becomes GlobalParam.Remark. A key that repeats after
                // prefixing would make Add throw.
                string globalKey = "GlobalParam." + item.Key;
                globalParams.Add(globalKey, item.Value);
            }
            // The global values are laid over the existing last entry rather than over a fresh
            // template.
            layerParamUserControl.listLayerParamdic[layerParamUserControl.listLayerParamdic.Count - 1] = globalParams.CopyToTemplate(layerParamUserControl.listLayerParamdic[layerParamUserControl.listLayerParamdic.Count - 1]);

            //更新界面
            layerParamUserControl.UpdateDataBinding(layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex]);
            // The first refresh above shows the layer currently selected, and this second one
            // shows the new global entry.
            layerParamUserControl.UpdateDataBinding(layerParamUserControl.listLayerParamdic[layerParamUserControl.listLayerParamdic.Count - 1]);

            layersParams?.Dispose();
            globalTable?.Dispose();

            Window win = Window.GetWindow(technicLibraryPage);
            win?.Close();
        }
        #endregion
    }
}
