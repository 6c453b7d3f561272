/*
 * Dialog that records the technic description of a set of layer parameters. Each constructor
 * pre-fills the hosted TechnicInfoPage from the eight GlobalParam.TechnicRemarks entries. These
 * come either from one related dictionary or from the last dictionary of a full layer list. On
 * confirm, IsModifiedRemark chooses between two paths: writing the page's values back into
 * RelatedLayerParams, or building a Lua chunk of all layers and inserting it through
 * TechnicLibraryManager. The dialog result becomes true when the chosen path succeeds, and the
 * update-only path always counts as success.
 */
using LayerParamPlane;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TechnicLibraryManagerPlane;
using Bravevia.Laser.CommonControlsPlane;

namespace LayerParamPlane
{
    /// <summary>
    /// SaveTechnicDialogHigh.xaml 的交互逻辑
    /// </summary>
    public partial class SaveTechnicDialogHigh : Window
    {
        #region 构造函数
        public SaveTechnicDialogHigh()
        {
            InitializeComponent();

            // Both overloaded constructors chain to this one, so the library manager singleton is
            // initialised before either of their bodies runs.
            TechnicLibraryManager.GetInstance().Initialize(null);
            this.KeyDown += new KeyEventHandler(SaveTechnicDialogHigh_KeyDown);
        }

        void SaveTechnicDialogHigh_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape closes without setting DialogResult, so a ShowDialog caller gets false.
                this.Close();
                e.Handled = true;
            }
        }

        public SaveTechnicDialogHigh(List<Dictionary<string, LayerParamInfo>> listLayerParams)
            : this()
        {
            // The last dictionary in the list holds the global parameters and must contain all
            // eight TechnicRemarks keys, or the indexer throws KeyNotFoundException. An empty list
            // fails on index -1.
            AllLayerParams = listLayerParams;
            // TechnicInfo is a string of key=value pairs, each ended by ';'. The order is power,
            // material, thickness, process, gas, jet, jet size and user remark.
            TechnicInfoPage.TechnicInfo = string.Format("LaserPower={0};Material ={1};MaterialThickness={2};ProcessType={3};CutGas={4};JetType={5};JetDiameter={6};Remark={7};",
            AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.LaserPower"].Value,
            AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.Material"].Value,
            AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.MaterialThickness"].Value,
             AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.CutType"].Value,
             AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.Gas"].Value,
             AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.Jet"].Value,
             AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.JetSize"].Value,
              AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.UserDefine"].Value
            );


        }

        public SaveTechnicDialogHigh(Dictionary<string, LayerParamInfo> relatedLayerParams)
            : this()
        {
            RelatedLayerParams = relatedLayerParams;
            // This builds the same string as the list constructor, but from the single dictionary.
            // This overload leaves AllLayerParams null, so it fits only the IsModifiedRemark path
            // of the confirm handler.
            TechnicInfoPage.TechnicInfo = string.Format("LaserPower={0};Material ={1};MaterialThickness={2};ProcessType={3};CutGas={4};JetType={5};JetDiameter={6};Remark={7};",
            relatedLayerParams["GlobalParam.TechnicRemarks.LaserPower"].Value,
            relatedLayerParams["GlobalParam.TechnicRemarks.Material"].Value,
            relatedLayerParams["GlobalParam.TechnicRemarks.MaterialThickness"].Value,
             relatedLayerParams["GlobalParam.TechnicRemarks.CutType"].Value,
             relatedLayerParams["GlobalParam.TechnicRemarks.Gas"].Value,
             relatedLayerParams["GlobalParam.TechnicRemarks.Jet"].Value,
             relatedLayerParams["GlobalParam.TechnicRemarks.JetSize"].Value,
              relatedLayerParams["GlobalParam.TechnicRemarks.UserDefine"].Value
            );
        }
        #endregion

        #region 工艺库的处理
        /// <summary>
        /// This must be set before confirm. True uses RelatedLayerParams and false uses
        /// AllLayerParams, and each of these is filled by a different constructor.
        /// </summary>
        public bool IsModifiedRemark { get; set; }

        public Dictionary<string, LayerParamInfo> RelatedLayerParams { get; set; }

        public List<Dictionary<string, LayerParamInfo>> AllLayerParams { get; set; }

        private void TechnicInfoPage_OnConfirmClick(object sender, RoutedEventArgs e)
        {
            // A sender other than TechnicInfoPage just closes the host window as confirmed, with
            // nothing saved.
            if (!(sender is TechnicInfoPage))
            {
                Window win = Window.GetWindow(this);
                if (win != null)
                {
                    win.DialogResult = true;
                    win.Close();
                }
                return;
            }
            bool result = true;
            TechnicInfoPage technicInfoPage = (TechnicInfoPage)sender;


            // The remark joins seven fields with '-'. For example, power 1000, Steel, 2, process
            // 0, gas O2, jet 1 and diameter 1.5 give "1000-Steel-2-0-O2-1-1.5". A non-empty Remark
            // is appended after one more '-'. The '-' separator is the character
            // SaveSingleTechnicDialog's text boxes reject.
            string remarkFromTechnicInfo = technicInfoPage.LaserPower + "-" + technicInfoPage.Material + "-" + technicInfoPage.MaterialThickness + "-" + technicInfoPage.ProcessType + "-" +
                technicInfoPage.CutGas + "-" + technicInfoPage.JetType + "-" + technicInfoPage.JetDiameter;
            remarkFromTechnicInfo = string.IsNullOrEmpty(technicInfoPage.Remark) ? remarkFromTechnicInfo : remarkFromTechnicInfo + "-" + technicInfoPage.Remark;

            //如果是修改参数并且保存到工艺库中
            if (IsModifiedRemark)
            {
                // This path changes RelatedLayerParams in place and inserts nothing into the
                // library, so result stays true.
                RelatedLayerParams["GlobalParam.Remark"].Value = remarkFromTechnicInfo;

                RelatedLayerParams.ReplaceValue("GlobalParam.TechnicRemarks.Jet", technicInfoPage.JetType);

                RelatedLayerParams.ReplaceValue("GlobalParam.TechnicRemarks.JetSize", technicInfoPage.JetDiameter);
                RelatedLayerParams.ReplaceValue("GlobalParam.TechnicRemarks.LaserPower", technicInfoPage.LaserPower);
                RelatedLayerParams.ReplaceValue("GlobalParam.TechnicRemarks.Material", technicInfoPage.Material);
                RelatedLayerParams.ReplaceValue("GlobalParam.TechnicRemarks.MaterialThickness", technicInfoPage.MaterialThickness);
                RelatedLayerParams.ReplaceValue("GlobalParam.TechnicRemarks.Gas", technicInfoPage.CutGas);
                RelatedLayerParams.ReplaceValue("GlobalParam.TechnicRemarks.CutType", technicInfoPage.ProcessType);
                RelatedLayerParams.ReplaceValue("GlobalParam.TechnicRemarks.UserDefine", technicInfoPage.Remark);
            }
            else
            {
                // The page values go into the last dictionary, the global one, before the copies
                // are made, so the saved chunk carries the new remark fields.
                AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.Remark"].Value = remarkFromTechnicInfo;
                AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.LaserPower"].Value = technicInfoPage.LaserPower;
                AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.Material"].Value = technicInfoPage.Material;
                AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.MaterialThickness"].Value = technicInfoPage.MaterialThickness;
                AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.CutType"].Value = technicInfoPage.ProcessType;
                AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.Gas"].Value = technicInfoPage.CutGas;
                AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.Jet"].Value = technicInfoPage.JetType;
                AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.JetSize"].Value = technicInfoPage.JetDiameter;
                AllLayerParams[AllLayerParams.Count - 1]["GlobalParam.TechnicRemarks.UserDefine"].Value = technicInfoPage.Remark;
                List<Dictionary<string, LayerParamInfo>> dics = new List<Dictionary<string, LayerParamInfo>>();
                for (int i = 0; i < AllLayerParams.Count; i++)
                {
                    // Every layer except the last gets IsUsed set to "true" on its DeepCopy
                    // result. The last entry, the global one, is added without that change.
                    Dictionary<string, LayerParamInfo> layerParamsCopy = AllLayerParams[i].DeepCopy();
                    if (i != AllLayerParams.Count - 1)
                    {
                        layerParamsCopy["IsUsed"].Value = "true";
                    }
                    dics.Add(layerParamsCopy);
                }

                string layerParamsTable = dics.ToLuaTableString();

                StringBuilder luaTable = new StringBuilder("TechnicLibrary_LayerParams={");

                // The braces are passed as arguments {8} and {9}, so the format string needs no
                // escaped braces. The text written is "TechnicInfo=" followed by a table of
                // [[...]] values, which are Lua long strings, so quotes and backslashes in them
                // need no escaping.
                luaTable.AppendFormat("\r\nTechnicInfo=\r\n{8}\r\n" +
                                      "\tJetDiameter=[[{0}]],\r\n\t" +
                                      "Remark=[[{1}]],\r\n\t" +
                                      "JetType=[[{2}]],\r\n\t" +
                                      "Material=[[{3}]],\r\n\t" +
                                      "ProcessType=[[{4}]],\r\n\t" +
                                      "CutGas=[[{5}]],\r\n\t" +
                                      "LaserPower=[[{6}]],\r\n\t" +
                                      "MaterialThickness=[[{7}]], {9},",
                                      technicInfoPage.JetDiameter,
                                      technicInfoPage.Remark,
                                      technicInfoPage.JetType, technicInfoPage.Material, technicInfoPage.ProcessType, technicInfoPage.CutGas,
                                      technicInfoPage.LaserPower,
                         technicInfoPage.MaterialThickness, "{", "}");

                // The layers table string follows the TechnicInfo table, and the final "}" closes
                // the opening "TechnicLibrary_LayerParams={".
                luaTable.AppendFormat("{0}{1}", layerParamsTable, "}");

                result = TechnicLibraryManager.InsertTechnic(luaTable.ToString(), null);
            }

            // On a window shown with ShowDialog, setting DialogResult also closes it. A failed
            // insert leaves the dialog open.
            if (result)
            {

                Window win = Window.GetWindow(this);
                if (win != null)
                {
                    win.DialogResult = true;
                }
            }

        }
        #endregion

        #region 更新验证码的随机数
        private void TechnicInfoPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The page gets a fresh random value each time it loads.
            TechnicInfoPage.RefreshRandomNumber = new Random().Next();
        }
        #endregion
    }
}
