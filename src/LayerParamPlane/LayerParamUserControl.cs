using Microsoft.Win32;
using NLua;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using Bravevia.Laser.CommonControlsPlane;
using LaserControls;
using System.Windows.Data;

namespace LayerParamPlane
{
    public partial class LayerParamUserControl : UserControl
    {
        /// <summary>
        /// Raised by SaveLayerParams with the sender and arguments of the save event, so a handler
        /// can read OutLayerParams directly.
        /// </summary>
        public event EventHandler<EventArgs> OnOk;
        /// <summary>
        /// 输入图层参数，赋值给LayerParam属性
        /// </summary>
        private string layerParams = string.Empty;
        /// <summary>
        /// Holds the raw Lua script this control was built from; SaveLayerParams and
        /// GGetModifyFlags rely on running it again.
        /// </summary>
        public string LayerParams
        {
            get { return layerParams; }
            // The setter also pushes the script into the shared ConfigParam.BindingParam, so
            // anything bound to that object sees the same text; ParseAllLayerParams reassigns this
            // property when it has to generate default layers.
            set { layerParams = value; this.ConfigParam.BindingParam.LayerParams = value; }
        }
        /// <summary>
        /// 输出图层参数，设置界面修改的参数返回给LayerParam(给外界开放的输出参数)
        /// </summary>
        public string OutLayerParams { get; set; }
        /// <summary>
        /// Single Lua state owned by this control: the template file, the input script and the
        /// save-time rerun all execute in it, leaving globals such as "ret" and "Params" behind. It
        /// is closed on Unloaded and in Dispose, so parsing and saving must happen before either.
        /// </summary>
        internal readonly Lua lua;
        /// <summary>
        /// Scratch dictionary shared by the parsing methods; each parse step assigns a fresh
        /// instance before filling it, and InitializeTemplate keeps references to two of them as
        /// the templates.
        /// </summary>
        internal Dictionary<string, LayerParamInfo> dicParams;
        /// <summary>
        /// Ordered list of parameter dictionaries. In all-layer mode entry i is layer i and the
        /// last entry is the global dictionary with "GlobalParam." keys; in single-layer mode it
        /// holds one dictionary. Many handlers use Count - 1 as the global index, so that entry
        /// must stay last.
        /// </summary>
        internal readonly List<Dictionary<string, LayerParamInfo>> listLayerParamdic;
        /// <summary>
        /// Built by InitializeTemplate from the OneLayerParam table; each parsed layer dictionary
        /// is passed through CopyToTemplate with it before being stored.
        /// </summary>
        internal Dictionary<string, LayerParamInfo> normalLayerTemplate;
        /// <summary>
        /// Built by InitializeTemplate from the GlobalParam table and applied the same way to the
        /// parsed global dictionary before its keys are prefixed.
        /// </summary>
        internal Dictionary<string, LayerParamInfo> globalLayerTemplate;
        /// <summary>
        /// Seven display names; ParseAllLayerParams writes layerNames[i] into the "Name" of layer
        /// i, so at most seven layer tables can be read.
        /// </summary>
        internal readonly string[] layerNames;
        internal string[] layerPaths = new string[7];
        /// <summary>
        /// Field suffixes that CopyPunchParam moves between Punch[n] entries, e.g. "Power" copies
        /// "Punch[2].Power" into "Punch[1].Power".
        /// </summary>
        internal List<string> punchParams;
        /// <summary>
        /// Keys that LayerParamCopy leaves untouched when the target is the mark layer and that
        /// LoadMarkLayer turns from "TRUE" (any case) to "false" on that layer.
        /// </summary>
        internal List<string> resetLayerParams;
        /// <summary>
        /// Index of the last of the seven layer names, the mark layer; compared with CurLayerIndex
        /// and used directly to index listLayerParamdic, which therefore needs at least seven
        /// entries when that layer is shown.
        /// </summary>
        public const int LAYERMARK = 6;

        /// <summary>
        /// Read from the layer list control; handlers treat -1 as no layer selected and guard
        /// against it before indexing.
        /// </summary>
        internal int CurLayerIndex
        {
            get { return listLayerType.CurLayerIndex; }
        }
        /// <summary>
        /// The code here only ORs bit 0x00000002 into this value in GetModifyFlags, so once set it
        /// stays set for the life of the instance unless a caller clears it.
        /// </summary>
        public uint ModifyFlags { get; set; }

        /// <summary>
        /// Taken from ConfigParam.GetInstance, so units, colours and the parsed settings are shared
        /// with any other code using that instance.
        /// </summary>
        public ConfigParam ConfigParam { get; }

        /// <summary>
        /// Common setup run by every public constructor through this(); it must finish before
        /// ParseParams because parsing uses lua, ConfigParam and layerNames.
        /// </summary>
        private LayerParamUserControl()
        {
            lua = new Lua();
            // Strings crossing between .NET and Lua are encoded as UTF-8, so localized names and
            // remarks in the scripts keep their characters.
            lua.State.Encoding = Encoding.UTF8;
            listLayerParamdic = new List<Dictionary<string, LayerParamInfo>>();         
            //各个枚举值分别为：大图形参数，中图形参数，小图形参数，L1参数，L2参数，L3参数，打标参数
            layerNames = new string[] {
                Localizer.LS("LayerName.BigGraphics","大图形"),
                Localizer.LS("LayerName.MediumGraphics","中图形"),
                Localizer.LS("LayerName.SmallGraphics","小图形"),
                "L1",
                "L2",
                "L3",
                Localizer.LS("LayerName.Mark","打标")
            };

            // Assigned before any public constructor body runs, because the unit handling and
            // ParseParams read and write this instance.
            ConfigParam = ConfigParam.GetInstance();
            punchParams = new List<string> { "PunchMethod", "IncrementalSpeed", "Height", "FocusPos", "Frequency",
                "StartFrequency", "EndFrequency", "DutyCycle", "StartDutyCycle", "EndDutyCycle", "VariableFrequencyTime", "Power", "Gas", "Pressure",
                "Delay", "LaserOffGasOn", "LaserOffGasOnHeight", "LaserOffGasOnGas", "LaserOffGasOnDelay", "LaserOffGasOnPressure"};
            resetLayerParams = new List<string>
            {
                "HighSpeedMicroJoinEnabled", "NoFeelPunch.Enabled", "Punch.PrePunchEnabled",
                "SlowlyStartup.Enabled", "SlowlyStartup.AccurateAdjustEnabled",
                "SlowlyStop.Enabled", "SlowlyStop.AccurateAdjustEnabled",
                "CoolantDelay", "Punch.Type", "CoolantGas", "NoFeelPunch.Type", "NoFeelPunch.Height",
                "SlowlyStop.Distance", "SlowlyStop.AccurateAdjustEnabled",
                "SlowlyStop.Speed", "SlowlyStop.Power", "SlowlyStop.Frequency",
                "SlowlyStop.DutyCycle", "SlowlyStop.Pressure", "SlowlyStartup.Distance",
                "SlowlyStartup.AccurateAdjustEnabled", "SlowlyStartup.Speed",
                "SlowlyStartup.Power", "SlowlyStartup.Frequency",
                "SlowlyStartup.DutyCycle", "SlowlyStartup.Pressure"
            };
        }
        /// <summary>
        /// Parses before InitializeComponent so the dictionaries exist when the XAML controls are
        /// created; bindings themselves are applied later in UserControl_Loaded.
        /// </summary>
        public LayerParamUserControl(string inputParams) : this()
        {
            LayerParams = inputParams;
            ParseParams(inputParams);
            InitializeComponent();
        }
        /// <summary>
        /// Same order as the three-argument constructor: the colour string is written after
        /// ParseParams so the value from the script does not replace it.
        /// </summary>
        public LayerParamUserControl(string color, string inputParams) : this()
        {
            LayerParams = inputParams;
            ParseParams(inputParams);
            if (!string.IsNullOrWhiteSpace(color))
            {
                ConfigParam.Colors = color;
            }
            InitializeComponent();
        }

        /// <summary>
        /// The unit string holds four indices joined by '-', in the order velocity, acceleration,
        /// time, pressure; for "1-0-2-0" it selects VelocityUnits[1], AccelerationUnits[0],
        /// TimeUnits[2] and PressureUnits[0]. Any other number of parts leaves all units unchanged,
        /// and a part that fails int.TryParse becomes 0.
        /// </summary>
        public LayerParamUserControl(string color, string unit, string inputParams) : this()
        {
            if (!string.IsNullOrWhiteSpace(unit))
            {
                string[] units = unit.Split('-');
                if (units.Length == 4)
                {
                    int.TryParse(units[0], out int indexV);
                    int.TryParse(units[1], out int indexA);
                    int.TryParse(units[2], out int indexT);
                    int.TryParse(units[3], out int indexP);
                    // Only the upper bound is checked here; an index at or past Count leaves that
                    // unit as it was.
                    if (ConfigParam.VelocityUnits != null && ConfigParam.VelocityUnits.Count > indexV)
                    {
                        ConfigParam.VelocityUnit = ConfigParam.VelocityUnits[indexV];
                    }
                    if (ConfigParam.AccelerationUnits != null && ConfigParam.AccelerationUnits.Count > indexA)
                    {
                        ConfigParam.AccelerationUnit = ConfigParam.AccelerationUnits[indexA];
                    }
                    if (ConfigParam.TimeUnits != null && ConfigParam.TimeUnits.Count > indexT)
                    {
                        ConfigParam.TimeUnit = ConfigParam.TimeUnits[indexT];
                    }
                    if (ConfigParam.PressureUnits != null && ConfigParam.PressureUnits.Count > indexP)
                    {
                        ConfigParam.PressureUnit = ConfigParam.PressureUnits[indexP];
                    }
                }
            }
            LayerParams = inputParams;
            ParseParams(inputParams);
            // The colour argument comes after parsing, which resets Colors to the script's value.
            if (!string.IsNullOrWhiteSpace(color))
            {
                ConfigParam.Colors = color;
            }
            InitializeComponent();
        }

        /// <summary>
        /// Runs the three-argument constructor first, then writes technique information into the
        /// last dictionary of the list. The dictionary must contain the keys LaserPower, Material,
        /// MaterialThickness, ProcessType, CutGas, JetType, JetDiameter and Remark, otherwise the
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public LayerParamUserControl(string color, string unit, string inputParams, Dictionary<object, object> technicInfo) : this(color, unit, inputParams)
        {
            if (technicInfo == null)
            {
                return;
            }
            int count = listLayerParamdic.Count;
            //工艺备注
            StringBuilder strTechnicRemark = new StringBuilder();
            // All values, in enumeration order, are joined with '-'; e.g. "3000", "Steel", "2"
            // gives "3000-Steel-2-" before trimming.
            foreach (var item in technicInfo)
            {
                strTechnicRemark.AppendFormat("{0}-", item.Value);
            }
            // Drops the trailing '-' left by the loop; the check below removes one more if the
            // last value itself ended in '-', so values "A" and "B-" give "A-B--", then "A-B-",
            // then "A-B".
            string technicRemark = strTechnicRemark.ToString().Substring(0, strTechnicRemark.ToString().Length - 1);
            if (technicRemark.EndsWith("-"))
            {
                technicRemark = technicRemark.Substring(0, technicRemark.Length - 1);
            }
            // Indexer assignment adds the key when it is missing and replaces the entry when
            // present, so these lines work whether or not the template already had the remark
            // keys.
            listLayerParamdic[count - 1]["GlobalParam.Remark"] = new LayerParamInfo { Path = "Remark", Value = technicRemark };
            //备注信息
            listLayerParamdic[count - 1]["GlobalParam.TechnicRemarks.LaserPower"] = new LayerParamInfo { Path = "TechnicRemarks.LaserPower", Value = technicInfo["LaserPower"].ToString() };
            listLayerParamdic[count - 1]["GlobalParam.TechnicRemarks.Material"] = new LayerParamInfo { Path = "TechnicRemarks.Material", Value = technicInfo["Material"].ToString() };
            listLayerParamdic[count - 1]["GlobalParam.TechnicRemarks.MaterialThickness"] = new LayerParamInfo { Path = "TechnicRemarks.MaterialThickness", Value = technicInfo["MaterialThickness"].ToString() };
            listLayerParamdic[count - 1]["GlobalParam.TechnicRemarks.CutType"] = new LayerParamInfo { Path = "TechnicRemarks.CutType", Value = technicInfo["ProcessType"].ToString() };
            listLayerParamdic[count - 1]["GlobalParam.TechnicRemarks.Gas"] = new LayerParamInfo { Path = "TechnicRemarks.Gas", Value = technicInfo["CutGas"].ToString() };
            listLayerParamdic[count - 1]["GlobalParam.TechnicRemarks.Jet"] = new LayerParamInfo { Path = "TechnicRemarks.Jet", Value = technicInfo["JetType"].ToString() };
            listLayerParamdic[count - 1]["GlobalParam.TechnicRemarks.JetSize"] = new LayerParamInfo { Path = "TechnicRemarks.JetSize", Value = technicInfo["JetDiameter"].ToString() };
            listLayerParamdic[count - 1]["GlobalParam.TechnicRemarks.UserDefine"] = new LayerParamInfo { Path = "TechnicRemarks.UserDefine", Value = technicInfo["Remark"].ToString() };
        }

        /// <summary>
        /// Screens shorter than 850 pixels get the scroll area capped at 600. The layer list is
        /// loaded first so CurLayerIndex is valid before the copy combo and bindings use it; the
        /// current layer is bound first and the global dictionary second, and DataContext is set
        /// last.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (SystemParameters.PrimaryScreenHeight < 850)
            {
                ScrollViewer.Height = 600;
            }
            LoadListLayerType();
            LoadCopyLayerItem();
            UpdateDataBinding(listLayerParamdic[listLayerType.CurLayerIndex]);
            // In single-layer mode Count - 1 is 0, so the same dictionary is bound twice.
            UpdateDataBinding(listLayerParamdic[listLayerParamdic.Count - 1]);
            this.DataContext = ConfigParam.BindingParam;
        }

        /// <summary>
        /// Closes the Lua state when the control leaves the visual tree; after this, anything that
        /// runs script in lua, such as SaveLayerParams, would run on a closed state.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            lua.Close();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Same cleanup as the Unloaded handler, for callers that release the control themselves;
        /// the null check keeps it usable on a partly constructed instance.
        /// </summary>
        public void Dispose()
        {
            if (lua != null)
            {
                lua.Close();
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        /// <summary>
        /// Stores the clicked radio button's Tag in the global dictionary; UpdateCutFilmType maps
        /// "2" and "3" to their buttons and shows anything else as one-by-one.
        /// </summary>
        private void ChangeCutFilmTypeClick(object sender, RoutedEventArgs e)
        {
            RadioButton rbType = sender as RadioButton;
            if (rbType != null)
            {
                int index = listLayerParamdic.Count - 1;
                if (listLayerParamdic[index].ContainsKey("GlobalParam.CutFilmType") && listLayerParamdic[index]["GlobalParam.CutFilmType"] != null)
                {
                    listLayerParamdic[index]["GlobalParam.CutFilmType"].Value = rbType.Tag.ToString();
                }
            }
        }

        /// <summary>
        /// Unchecking re-applies the default view, hiding layers whose IsUsed is false; checking,
        /// or a null or indeterminate sender, enables the combo and shows items 0 to Count - 2,
        /// which assumes combo item i matches layer i.
        /// </summary>
        private void ShowAllLayers(object sender, RoutedEventArgs e)
        {
            CheckBox chkBox = sender as CheckBox;
            if (chkBox != null && chkBox.IsChecked != null && chkBox.IsChecked.Value == false)
            {
                LoadCopyLayerItem();
            }
            else
            {
                cboCopyLayerParam.IsEnabled = true;
                for (int i = 0; i < listLayerParamdic.Count - 1; i++)
                {
                    var item = cboCopyLayerParam.Items[i] as ComboBoxItem;
                    item.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 图层参数复制切换
        /// </summary>
        private void LayerParamCopy(object sender, RoutedEventArgs e)
        {           
            // Copies every value of the chosen source layer into the current layer after a Yes/No
            // prompt. The combo is moved to the source first and moved back if the user declines;
            // picking the current layer itself copies nothing.
            int index = listLayerType.CurLayerIndex;
            ComboBoxItem newItem = sender as ComboBoxItem;
            if (newItem == null || index == -1 || newItem.Tag == null)
            {
                return;
            }
            // The item's Tag is the source layer index; a Tag that fails to parse becomes 0, i.e.
            // the first layer.
            int.TryParse(newItem.Tag.ToString(), out int sourceLayerIndex);
            int oldSelectIndex = cboCopyLayerParam.SelectedIndex;
            cboCopyLayerParam.SelectedIndex = sourceLayerIndex;
            if (index != sourceLayerIndex)
            {
                string msg = string.Format(Localizer.LS("UI.CopyLayerParams", "复制[{0}]图层参数到[{1}]图层，是否继续？"), listLayerParamdic[sourceLayerIndex]["Name"].Value, listLayerParamdic[index]["Name"].Value);
                if (CustomMessageBox.ShowYesNo(msg, ExtendMethods.GetAppName(), Localizer.LS("Prog.Yes", "是"), Localizer.LS("Prog.No", "否"), "Question") == MessageBoxResult.Yes)
                {
                    string layerName = listLayerParamdic[index]["Name"].Value;
                    // Keys are written through the target's indexer, so every source key must
                    // already exist in the target; both came through CopyToTemplate with the same
                    // template, which is what keeps their key sets aligned.
                    foreach (var newItemDic in listLayerParamdic[sourceLayerIndex])
                    {
                        // Keys in resetLayerParams keep their target values when the target is the
                        // mark layer; LoadMarkLayer below then forces its fixed values again.
                        if (index == LAYERMARK && resetLayerParams.Contains(newItemDic.Key))
                        {
                            continue;
                        }

                        listLayerParamdic[index][newItemDic.Key].Value = newItemDic.Value.Value;
                    }
                    // The loop also copied the source's Name and Index, so both are put back to
                    // the target's own values.
                    listLayerParamdic[index]["Name"].Value = layerName;
                    listLayerParamdic[index]["Index"].Value = index.ToString();
                    //更新绑定的数据
                    UpdateDataBinding(listLayerParamdic[index]);
                    //打标图层只能选择穿孔方式为ALl
                    if (index == LAYERMARK)
                    {
                        LoadMarkLayer();
                    }

                }
                else
                {
                    cboCopyLayerParam.SelectedIndex = oldSelectIndex;
                }
            }
        }

        /// <summary>
        /// Rebinds the newly selected layer and returns to the technique tab; the index check keeps
        /// an empty or out-of-range selection from indexing the list. Mark-layer restrictions are
        /// applied or lifted on every switch.
        /// </summary>
        private void LayerSwitching(object sender, SelectionChangedEventArgs e)
        {
            if (listLayerType.CurLayerIndex > -1 && listLayerType.CurLayerIndex < listLayerParamdic.Count)
            {
                UpdateDataBinding(listLayerParamdic[listLayerType.CurLayerIndex]);
                technic_param_item.IsSelected = true;
            }
            if (CurLayerIndex == LAYERMARK)
            {
                LoadMarkLayer();
            }
            else
            {
                LoadNormalLayer();
            }
        }
        /// <summary>
        /// Restricts the UI for the mark layer and rewrites its dictionary: every reset key that
        /// reads "TRUE" becomes "false", then CoolantDelay is set to "400", Punch.Type and
        /// CoolantGas to "0". Punch.Type "0" is shown by UpdatePunchType as NoPunchButton, matching
        /// the button checked here.
        /// </summary>
        private void LoadMarkLayer()
        {
            three_per_param_item.Visibility = Visibility.Hidden;
            leadLine_param_item.Visibility = Visibility.Hidden;
            //标识图层不支持“高速微连”
            HighSpeedMicroJoin_Enable.IsEnabled = false;
            //标识图层不支持“起刀工艺”、“收刀工艺”
            cbSlowlyStart.IsEnabled = false;
            cbSlowlyStop.IsEnabled = false;
            //标识图层不支持“冷却延时”
            CoolantDelay.IsEnabled = false;
            //标识图层不支持“冷却气体”
            Layer_CoolantGas.IsEnabled = false;
            //标识图层不支持“尖角工艺”、“圆弧工艺”
            cbEnableSharpCorner.IsEnabled = false;
            cbEnableArcCorner.IsEnabled = false;
            //标识图层不支持“无感穿孔”
            NoFeelPunch.IsEnabled = false;
            NoPunchButton.IsChecked = true;
            // Each key is checked for presence and null before reading, so a mark layer built from
            // an older template without some of these keys is skipped rather than failing.
            if (resetLayerParams != null && resetLayerParams.Any())
            {
                foreach (var item in resetLayerParams)
                {
                    if (listLayerParamdic[LAYERMARK].ContainsKey(item) && listLayerParamdic[LAYERMARK][item] != null)
                    {
                        var temp = listLayerParamdic[LAYERMARK][item];
                        //相关参数关闭
                        if (temp.Value.ToUpper() == "TRUE")
                        {
                            temp.Value = "false";
                        }
                    }
                }
            }
            //标识图层冷却延时为400
            if (listLayerParamdic[LAYERMARK].ContainsKey("CoolantDelay") && listLayerParamdic[LAYERMARK]["CoolantDelay"] != null)
            {
                listLayerParamdic[LAYERMARK]["CoolantDelay"].Value = "400";
            }
            //标识图层穿孔方式为ALL
            if (listLayerParamdic[LAYERMARK].ContainsKey("Punch.Type") && listLayerParamdic[LAYERMARK]["Punch.Type"] != null)
            {
                listLayerParamdic[LAYERMARK]["Punch.Type"].Value = "0";
            }
            //标识图层冷却气体为空气
            if (listLayerParamdic[LAYERMARK].ContainsKey("CoolantGas") && listLayerParamdic[LAYERMARK]["CoolantGas"] != null)
            {
                listLayerParamdic[LAYERMARK]["CoolantGas"].Value = "0";
            }
        }


        /// <summary>
        /// Only re-enables controls; values that LoadMarkLayer wrote stay in the mark layer's
        /// dictionary, and other layers were never changed by it.
        /// </summary>
        private void LoadNormalLayer()
        {
            three_per_param_item.Visibility = Visibility.Visible;
            leadLine_param_item.Visibility = Visibility.Visible;
            HighSpeedMicroJoin_Enable.IsEnabled = true;
            cbSlowlyStart.IsEnabled = true;
            cbSlowlyStop.IsEnabled = true;
            CoolantDelay.IsEnabled = true;
            Layer_CoolantGas.IsEnabled = true;
            cbEnableSharpCorner.IsEnabled = true;
            cbEnableArcCorner.IsEnabled = true;
            NoFeelPunch.IsEnabled = true;
        }

        /// <summary>
        /// The jet diameter combo is set one-way from UpdateControlState, so its text is written
        /// back to "Nozzle.Diameter" here when focus leaves; the guard skips the write when no
        /// valid layer is selected or the key is absent.
        /// </summary>
        private void NozzleDiameterLostFocus(object sender, RoutedEventArgs e)
        {
            if (listLayerParamdic == null || !listLayerParamdic.Any() || CurLayerIndex <= -1 || CurLayerIndex >= listLayerParamdic.Count
                || !listLayerParamdic[CurLayerIndex].ContainsKey("Nozzle.Diameter"))
            {
                return;
            }
            listLayerParamdic[CurLayerIndex]["Nozzle.Diameter"].Value = cboJetDiameter.Text;
        }

        /// <summary>
        /// The radio button Tag is both the stored Punch.Type string and, parsed as an int, the
        /// number of punch level grids to enable; a Tag that does not parse gives 0 and disables
        /// all five. The pre-punch option is unchecked on every change of type.
        /// </summary>
        private void PunchTypeChanged(object sender, RoutedEventArgs e)
        {
            var rbPunchNumber = sender as RadioButton;
            if (rbPunchNumber != null && listLayerParamdic != null && listLayerParamdic.Any() && CurLayerIndex > -1 && listLayerParamdic[CurLayerIndex].ContainsKey("Punch.Type"))
            {
                listLayerParamdic[CurLayerIndex]["Punch.Type"].Value = rbPunchNumber.Tag.ToString();
                int.TryParse(rbPunchNumber.Tag.ToString(), out int type);
                UpdatePunchTypeState(type);
                Per_PrePerforate.IsChecked = false;
            }
        }


        /// <summary>
        /// The button Tag n (accepted only from 1 to 4) copies Punch[n] into Punch[n-1]; for Tag
        /// "3" that is Punch[3] into Punch[2], shown to the user as level 4 into level 3.
        /// </summary>
        private void CopyToLowerLever(object sender, RoutedEventArgs e)
        {
            var copyButton = sender as Button;
            if (copyButton != null && copyButton.Tag != null)
            {
                int.TryParse(copyButton.Tag.ToString(), out int curIndex);
                if (curIndex < 5 && curIndex > 0)
                {
                    CopyPunchParam(curIndex, curIndex - 1);
                }
            }
        }

        /// <summary>
        /// Reverse direction of CopyToLowerLever: Tag n copies Punch[n-1] into Punch[n], so Tag "1"
        /// copies Punch[0] into Punch[1]; Tags outside 1 to 4 do nothing.
        /// </summary>
        private void CopyToUpperLever(object sender, RoutedEventArgs e)
        {
            var copyButton = sender as Button;
            if (copyButton != null && copyButton.Tag != null)
            {
                int.TryParse(copyButton.Tag.ToString(), out int curIndex);
                if (curIndex < 5 && curIndex > 0)
                {
                    CopyPunchParam(curIndex - 1, curIndex);
                }
            }
        }

        /// <summary>
        /// Copies the punchParams fields from Punch[curIndex] into Punch[targetIndex] of the
        /// current layer. Keys missing at the source are skipped, but each written key must exist
        /// at the target.
        /// </summary>
        private void CopyPunchParam(int curIndex, int targetIndex)
        {
            // Levels are shown to the user one-based, so indices 3 and 2 appear as 4 and 3.
            string msg = string.Format(Localizer.LS("UI.CopyPunchParam", "确认将{0}级穿孔参数复制到{1}级穿孔？"), curIndex + 1, targetIndex + 1);
            if (CustomMessageBox.ShowYesNo(msg, ExtendMethods.GetAppName(), Localizer.LS("Prog.Yes", "是"), Localizer.LS("Prog.No", "否"), "Question") == MessageBoxResult.Yes)
            {
                // This local hides the layerParams string field; inside the method the name refers
                // to the current layer's dictionary.
                var layerParams = listLayerParamdic[CurLayerIndex];
                foreach (var item in punchParams)
                {
                    if (layerParams.ContainsKey(string.Format("Punch[{0}].{1}", curIndex, item)) && layerParams[string.Format("Punch[{0}].{1}", curIndex, item)] != null)
                    {
                        layerParams[string.Format("Punch[{0}].{1}", targetIndex, item)].Value = layerParams[string.Format("Punch[{0}].{1}", curIndex, item)].Value;
                    }
                }
            }
        }

        private void SaveLayerParams(object sender, RoutedEventArgs e)
        {
            // The input script is run into the Lua state again so GetModifyFlags can compare the
            // edited dictionaries with it before they are serialized into OutLayerParams. OnOk
            // fires only after OutLayerParams is set.
            lua.DoString(LayerParams, "chunk");
            GetModifyFlags();
            OutLayerParams = listLayerParamdic.ToLuaTableString();           
            OnOk?.Invoke(sender, e);
        }

        /// <summary>
        /// Shared by the slow start and slow stop check boxes. Checking one is undone with a
        /// warning when high-speed micro-join is on, or else when either speed map is on; only the
        /// first clash found is reported, and unchecking is never blocked.
        /// </summary>
        private void CheckSlowlyLayer(object sender, RoutedEventArgs e)
        {
            var chkBox = sender as CheckBox;
            if (chkBox.IsChecked.Value)
            {
                //起收刀工艺
                if (HighSpeedMicroJoin_Enable.IsChecked.Value)
                {
                    CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictHighSpeedMicroJoinSlowly", "“高速微连”不能与“起刀工艺”、“收刀工艺”同时使用，请取消“高速微连”后重新选择！"),
                    ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                    chkBox.IsChecked = false;
                }
                //一致性映射，起收刀工艺
                else if (fpmap_enable.IsChecked.Value || ffmap_enable.IsChecked.Value)
                {
                    CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictFPFFMapSlowly", "“速度功率调节”、“速度频率调节”不能与“起刀工艺”、“收刀工艺”同时使用，请取消“速度功率调节”、“速度频率调节”后重新选择！"),
                    ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                    chkBox.IsChecked = false;
                }
            }

        }
        /// <summary>
        /// Mirror of CheckSlowlyLayer from the micro-join side: the box is unchecked again if slow
        /// start or stop, sharp corner or arc corner is already on, tested in that order.
        /// </summary>
        private void HighSpeedMicroJoinClick(object sender, RoutedEventArgs e)
        {
            if (HighSpeedMicroJoin_Enable.IsChecked.Value)
            {
                //起收刀工艺
                if (cbSlowlyStart.IsChecked.Value || cbSlowlyStop.IsChecked.Value)
                {
                    CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictSlowlyHighSpeedMicroJoin", "“起刀工艺”、“收刀工艺”不能与“高速微连”同时使用，请取消“起刀工艺”、“收刀工艺”后重新选择！"),
                    ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                    HighSpeedMicroJoin_Enable.IsChecked = false;
                }
                //尖角工艺
                else if (cbEnableSharpCorner.IsChecked.Value)
                {
                    CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictSharpCornerHighSpeedMicroJoin", "“尖角工艺”不能与“高速微连”同时使用，请取消“尖角工艺”后重新选择！"),
                    ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                    HighSpeedMicroJoin_Enable.IsChecked = false;
                }
                //圆弧工艺
                else if (cbEnableArcCorner.IsChecked.Value)
                {
                    CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictArcCornerHighSpeedMicroJoin", "“圆弧工艺”不能与“高速微连”同时使用，请取消“圆弧工艺”后重新选择！"),
                    ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                    HighSpeedMicroJoin_Enable.IsChecked = false;
                }
            }

        }
        /// <summary>
        /// Turning sharp corner on is undone when micro-join is on, or else when either speed map
        /// is on.
        /// </summary>
        private void CheckSharpCorner(object sender, RoutedEventArgs e)
        {
            //高速微连
            if (cbEnableSharpCorner.IsChecked.Value)
            {
                if (HighSpeedMicroJoin_Enable.IsChecked.Value)
                {
                    CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictHighSpeedMicroJoinSharpCorner", "“高速微连”不能与“尖角工艺”同时使用，请取消“高速微连”后重新选择！"),
                    ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                    cbEnableSharpCorner.IsChecked = false;
                }
                //一致性映射，起收刀工艺
                else if (fpmap_enable.IsChecked.Value || ffmap_enable.IsChecked.Value)
                {
                    CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictFPFFMapSharpCorner", "“速度功率调节”、“速度频率调节”不能与“尖角工艺”同时使用，请取消“速度功率调节”、“速度频率调节”后重新选择！"),
                    ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                    cbEnableSharpCorner.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// Same rule as CheckSharpCorner for the arc corner box.
        /// </summary>
        private void CheckArcCorner(object sender, RoutedEventArgs e)
        {
            if (cbEnableArcCorner.IsChecked.Value)
            {
                //高速微连
                if (HighSpeedMicroJoin_Enable.IsChecked.Value)
                {
                    CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictHighSpeedMicroJoinArcCorner", "“高速微连”不能与“圆弧工艺”同时使用，请取消“高速微连”后重新选择！"),
                    ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                    cbEnableArcCorner.IsChecked = false;
                }
                //一致性映射，起收刀工艺
                else if (fpmap_enable.IsChecked.Value || ffmap_enable.IsChecked.Value)
                {
                    CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictFPFFMapArcCorner", "“速度功率调节”、“速度频率调节”不能与“圆弧工艺”同时使用，请取消“速度功率调节”、“速度频率调节”后重新选择！"),
                    ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                    cbEnableArcCorner.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Switching no-feel punching on saves the current Punch.Type in NoFeelPunch.LastPunchType
        /// and sets Punch.Type to "0"; switching it off restores the saved type. E.g. type "3"
        /// becomes "0" with "3" saved, and unchecking checks ThirdLevelsButton, writes "3" back and
        /// enables grids one to three. Both keys must exist or nothing happens.
        /// </summary>
        private void NoFeelPunchClick(object sender, RoutedEventArgs e)
        {
            //更新穿孔类型的值
            if (listLayerParamdic[CurLayerIndex].ContainsKey("Punch.Type") && listLayerParamdic[CurLayerIndex].ContainsKey("NoFeelPunch.LastPunchType"))
            {
                if (NoFeelPunch.IsChecked.Value == true)
                {
                    listLayerParamdic[CurLayerIndex]["NoFeelPunch.LastPunchType"].Value = listLayerParamdic[CurLayerIndex]["Punch.Type"].Value;
                    listLayerParamdic[CurLayerIndex]["Punch.Type"].Value = "0";
                    NoPunchButton.IsChecked = true;
                }
                else
                {
                    this.UpdatePunchType(listLayerParamdic[CurLayerIndex]["NoFeelPunch.LastPunchType"].Value);
                    listLayerParamdic[CurLayerIndex]["Punch.Type"].Value = listLayerParamdic[CurLayerIndex]["NoFeelPunch.LastPunchType"].Value;
                    int.TryParse(listLayerParamdic[CurLayerIndex]["NoFeelPunch.LastPunchType"].Value, out int type);
                    this.UpdatePunchTypeState(type);
                }
            }
        }
        /// <summary>
        /// Shared by the two speed map boxes; checking one is undone when slow start or stop, sharp
        /// corner or arc corner is already on, in that order.
        /// </summary>
        private void CheckFPFFMap(object sender, RoutedEventArgs e)
        {
            var chkBox = sender as CheckBox;
            if (chkBox != null)
            {
                if (chkBox.IsChecked.Value)
                {
                    if (cbSlowlyStart.IsChecked.Value || cbSlowlyStop.IsChecked.Value)
                    {
                        CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictSlowlyFPFFMap", "“起刀工艺”、“收刀工艺”不能与“速度功率调节”、“速度频率调节”同时使用，请取消“起刀工艺”、“收刀工艺”后重新选择！"),
                     ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                        chkBox.IsChecked = false;
                    }
                    //尖角工艺
                    else if (cbEnableSharpCorner.IsChecked.Value)
                    {
                        CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictSharpCornerFPFFMap", "“尖角工艺”不能与“速度功率调节”、“速度频率调节”同时使用，请取消“尖角工艺”后重新选择！"),
                        ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                        chkBox.IsChecked = false;
                    }
                    //圆弧工艺
                    else if (cbEnableArcCorner.IsChecked.Value)
                    {
                        CustomMessageBox.ShowOK(Localizer.LS("UI.ConflictArcCornerFPFFMap", "“圆弧工艺”不能与“速度功率调节”、“速度频率调节”同时使用，请取消“圆弧工艺”后重新选择！"),
                        ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Warning");
                        chkBox.IsChecked = false;
                    }
                }
            }
        }
        #region 切割速度映射curve
        /// <summary>
        /// Rebuilds the two per-layer curve samples from the stored point strings and smoothing
        /// types and rebinds the previews to them. All four keys must exist, otherwise the previous
        /// samples stay bound. A smoothing type that Enum.TryParse rejects becomes
        /// default(FitMethod).
        /// </summary>
        private void BindingFitParams(Dictionary<string, LayerParamInfo> layerParams)
        {
            if (!layerParams.ContainsKey("FPMap.FP_Str") || !layerParams.ContainsKey("FFMap.FF_Str")
                || !layerParams.ContainsKey("FPMap.SmoothType") || !layerParams.ContainsKey("FFMap.SmoothType")) return;

            var fpstring = layerParams["FPMap.FP_Str"];
            var ffstring = layerParams["FFMap.FF_Str"];
            Enum.TryParse(layerParams["FPMap.SmoothType"].Value, out FitMethod ptType);
            Enum.TryParse(layerParams["FFMap.SmoothType"].Value, out FitMethod pfType);
            FpSampleData = new SampleData(fpstring.Value, ptType);
            FfSampleData = new SampleData(ffstring.Value, pfType);

            // Source is this control and a new binding is set after each reassignment, so the
            // preview picks up the newly created SampleData object.
            Binding fpbinding = new Binding()
            {
                Path = new PropertyPath("FpSampleData"),
                Mode = BindingMode.TwoWay,
                Source = this,
            };
            this.FitCurveFpPreview.SetBinding(FitCurveCtrl.SampleDataProperty, fpbinding);

            Binding ffbinding = new Binding()
            {
                Path = new PropertyPath("FfSampleData"),
                Mode = BindingMode.TwoWay,
                Source = this,
            };
            this.FitCurveFfPreview.SetBinding(FitCurveCtrl.SampleDataProperty, ffbinding);
        }
        /// <summary>
        /// Same as BindingFitParams for the global dictionary, reading the "GlobalParam."-prefixed
        /// keys into the film samples and film previews.
        /// </summary>
        private void BindingFitFilmParams(Dictionary<string, LayerParamInfo> layerParams)
        {
            if (!layerParams.ContainsKey("GlobalParam.FPMap.FP_Str") || !layerParams.ContainsKey("GlobalParam.FFMap.FF_Str")
                || !layerParams.ContainsKey("GlobalParam.FPMap.SmoothType") || !layerParams.ContainsKey("GlobalParam.FFMap.SmoothType")) return;

            var fpstring = layerParams["GlobalParam.FPMap.FP_Str"];
            var ffstring = layerParams["GlobalParam.FFMap.FF_Str"];
            Enum.TryParse(layerParams["GlobalParam.FPMap.SmoothType"].Value, out FitMethod ptType);
            Enum.TryParse(layerParams["GlobalParam.FFMap.SmoothType"].Value, out FitMethod pfType);
            FpSampleDataFilm = new SampleData(fpstring.Value, ptType);
            FfSampleDataFilm = new SampleData(ffstring.Value, pfType);

            Binding fpbinding = new Binding()
            {
                Path = new PropertyPath("FpSampleDataFilm"),
                Mode = BindingMode.TwoWay,
                Source = this,
            };
            this.FitCurveFpPreviewFilm.SetBinding(FitCurveCtrl.SampleDataProperty, fpbinding);

            Binding ffbinding = new Binding()
            {
                Path = new PropertyPath("FfSampleDataFilm"),
                Mode = BindingMode.TwoWay,
                Source = this,
            };
            this.FitCurveFfPreviewFilm.SetBinding(FitCurveCtrl.SampleDataProperty, ffbinding);
        }
        public SampleData FpSampleData { get; set; }
        public SampleData FfSampleData { get; set; }
        public SampleData FpSampleDataFilm { get; set; }
        public SampleData FfSampleDataFilm { get; set; }
        /// <summary>
        /// Opens the curve editor on the current layer's samples. On OK the point lists and
        /// smoothing types are read back from FpSampleData and FfSampleData, the same objects
        /// handed to the dialog, and stored as strings; on cancel the samples are rebuilt from the
        /// stored strings, which discards anything the dialog changed.
        /// </summary>
        private void FpMapEdit(object sender, RoutedEventArgs e)
        {
            var fpMappingDialog = new FpMappingDialog(this.FpSampleData, this.FfSampleData)
            {
                Owner = Window.GetWindow(this)
            };
            RegisterEvents(fpMappingDialog);
            fpMappingDialog.ShowDialog();
            if (fpMappingDialog.DialogResult == true)
            {
                listLayerParamdic[CurLayerIndex]["FPMap.FP_Str"].Value = FpSampleData.PointList.ToList().ToLuaString();
                // Format "D" writes the enum's integer value, which Enum.TryParse in
                // BindingFitParams accepts when reading it back.
                listLayerParamdic[CurLayerIndex]["FPMap.SmoothType"].Value = FpSampleData.FitMethod.ToString("D");
                listLayerParamdic[CurLayerIndex]["FFMap.FF_Str"].Value = FfSampleData.PointList.ToList().ToLuaString();
                listLayerParamdic[CurLayerIndex]["FFMap.SmoothType"].Value = FfSampleData.FitMethod.ToString("D");
            }
            else
            {
                BindingFitParams(listLayerParamdic[CurLayerIndex]);
            }
            UnRegisterEvents(fpMappingDialog);
        }
        /// <summary>
        /// Same flow as FpMapEdit for the global film curves, writing to the last dictionary on OK
        /// and rebuilding from it on cancel.
        /// </summary>
        private void FfMapEdit(object sender, RoutedEventArgs e)
        {
            var fpMappingDialog = new CutFilmFPMappingPage(this.FpSampleDataFilm, this.FfSampleDataFilm)
            {
                Owner = Window.GetWindow(this)
            };
            RegisterEventsFilm(fpMappingDialog);
            fpMappingDialog.ShowDialog();
            if (fpMappingDialog.DialogResult == true)
            {
                int globalIndex = listLayerParamdic.Count - 1;
                listLayerParamdic[globalIndex]["GlobalParam.FPMap.FP_Str"].Value = FpSampleDataFilm.PointList.ToList().ToLuaString();
                listLayerParamdic[globalIndex]["GlobalParam.FPMap.SmoothType"].Value = FpSampleDataFilm.FitMethod.ToString("D");
                listLayerParamdic[globalIndex]["GlobalParam.FFMap.FF_Str"].Value = FfSampleDataFilm.PointList.ToList().ToLuaString();
                listLayerParamdic[globalIndex]["GlobalParam.FFMap.SmoothType"].Value = FfSampleDataFilm.FitMethod.ToString("D");
            }
            else
            {
                BindingFitFilmParams(listLayerParamdic[listLayerParamdic.Count - 1]);
            }
            UnRegisterEventsFilm(fpMappingDialog);
        }

        /// <summary>
        /// Must remove exactly the handlers RegisterEvents added, so the previews' StrikeRender
        /// methods do not stay attached to the dialog's objects after it closes.
        /// </summary>
        private void UnRegisterEvents(FpMappingDialog fpMappingDialog)
        {
            fpMappingDialog.fitGridFp.SampleData.RepaintCurveHandler -= FitCurveFpPreview.StrikeRender;
            fpMappingDialog.fitGridFf.SampleData.RepaintCurveHandler -= FitCurveFfPreview.StrikeRender;
            fpMappingDialog.fitGridFp.RepaintCurveHandler -= FitCurveFpPreview.StrikeRender;
            fpMappingDialog.FpOperator.RepaintCurveHandler -= FitCurveFpPreview.StrikeRender;
            fpMappingDialog.fitGridFf.RepaintCurveHandler -= FitCurveFfPreview.StrikeRender;
            fpMappingDialog.FfOperator.RepaintCurveHandler -= FitCurveFfPreview.StrikeRender;
        }
        private void UnRegisterEventsFilm(CutFilmFPMappingPage fpMappingDialog)
        {
            fpMappingDialog.fitGridFp.SampleData.RepaintCurveHandler -= FitCurveFpPreviewFilm.StrikeRender;
            fpMappingDialog.fitGridFf.SampleData.RepaintCurveHandler -= FitCurveFfPreviewFilm.StrikeRender;
            fpMappingDialog.fitGridFp.RepaintCurveHandler -= FitCurveFpPreviewFilm.StrikeRender;
            fpMappingDialog.FpOperator.RepaintCurveHandler -= FitCurveFpPreviewFilm.StrikeRender;
            fpMappingDialog.fitGridFf.RepaintCurveHandler -= FitCurveFfPreviewFilm.StrikeRender;
            fpMappingDialog.FfOperator.RepaintCurveHandler -= FitCurveFfPreviewFilm.StrikeRender;
        }
        /// <summary>
        /// While the dialog is open, repaint events from its grids, operators and sample data
        /// redraw the matching preview in this control.
        /// </summary>
        private void RegisterEvents(FpMappingDialog fpMappingDialog)
        {
            fpMappingDialog.fitGridFp.SampleData.RepaintCurveHandler += FitCurveFpPreview.StrikeRender;
            fpMappingDialog.fitGridFf.SampleData.RepaintCurveHandler += FitCurveFfPreview.StrikeRender;
            fpMappingDialog.fitGridFp.RepaintCurveHandler += FitCurveFpPreview.StrikeRender;
            fpMappingDialog.FpOperator.RepaintCurveHandler += FitCurveFpPreview.StrikeRender;
            fpMappingDialog.fitGridFf.RepaintCurveHandler += FitCurveFfPreview.StrikeRender;
            fpMappingDialog.FfOperator.RepaintCurveHandler += FitCurveFfPreview.StrikeRender;
        }
        /// <summary>
        /// Film variant of RegisterEvents; UnRegisterEventsFilm undoes the same six subscriptions.
        /// </summary>
        private void RegisterEventsFilm(CutFilmFPMappingPage fpMappingDialog)
        {
            fpMappingDialog.fitGridFp.SampleData.RepaintCurveHandler += FitCurveFpPreviewFilm.StrikeRender;
            fpMappingDialog.fitGridFf.SampleData.RepaintCurveHandler += FitCurveFfPreviewFilm.StrikeRender;
            fpMappingDialog.fitGridFp.RepaintCurveHandler += FitCurveFpPreviewFilm.StrikeRender;
            fpMappingDialog.FpOperator.RepaintCurveHandler += FitCurveFpPreviewFilm.StrikeRender;
            fpMappingDialog.fitGridFf.RepaintCurveHandler += FitCurveFfPreviewFilm.StrikeRender;
            fpMappingDialog.FfOperator.RepaintCurveHandler += FitCurveFfPreviewFilm.StrikeRender;
        }
        #endregion

        #region 工艺库
        private void ExportLibrary(object sender, RoutedEventArgs e)
        {
            // The whole list, layers and global dictionary, is handed to the save dialog;
            // IsModifiedRemark false distinguishes this from ModifyTechnicRemarks.
            SaveTechnicDialogHigh saveDialog = new SaveTechnicDialogHigh(listLayerParamdic)
            {
                Title = Localizer.LS("UI.ExportToAnother", "另存工艺"),
                Owner = Window.GetWindow(this),
                IsModifiedRemark = false
            };
            saveDialog.TechnicInfoPage.TriggerAction = 3;
            saveDialog.ShowDialog();
        }
        private void ImportLibrary(object sender, RoutedEventArgs e)
        {
            // The dialog receives this control itself; FilterSourceData and LaserPower are set
            // before showing so its library page filters by the configured maximum power.
            SelectTechnicHigh techDialog = new SelectTechnicHigh(this)
            {
                Owner = Window.GetWindow(this),
                Title = Localizer.LS("UI.ImportTechnic", "导入工艺")
            };
            techDialog.TechnicLibraryPage.StartFromTechnicLibrary = false;
            techDialog.TechnicLibraryPage.StartWindow = Window.GetWindow(this);
            //过滤适合于当前图层的工艺
            techDialog.TechnicLibraryPage.FilterSourceData = true;
            techDialog.TechnicLibraryPage.LaserPower = ConfigParam.MaxPower;
            techDialog.ShowDialog();
        }
        #endregion

        #region 导入系统参数
        /// <summary>
        /// Starts in the desktop folder; a cancelled dialog returns null and stops here. The file
        /// is validated by CheckSystemParam before UpdateSystemParam applies it, and RefreshView
        /// then updates the bound UI.
        /// </summary>
        private void ImportSystemParam(object sender, RoutedEventArgs e)
        {
            string initFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string dlgTitle = Localizer.LS("UI.ImportSystemParam", "导入系统参数");
            var filePath = ChooseFilePath(dlgTitle, initFolder);
            if (filePath == null)
            {
                return;
            }
            if (ConfigParam.CheckSystemParam(filePath))
            {
                ConfigParam.UpdateSystemParam(filePath);
                this.ConfigParam.BindingParam.RefreshView();
                MessageBox.Show(Localizer.LS("UI.ImportFinish", "导入成功!"));
            }
            else
            {
                MessageBox.Show(Localizer.LS("UI.WrongFile_Ch0_PE","所选文件内容有误！"));
            }
        }
        #endregion

        #region 工艺备注
        /// <summary>
        /// Field order for GetTechnicRemarks; changing it changes the position of each value in the
        /// joined remark.
        /// </summary>
        internal readonly string[] remarkFields = {
            "TechnicRemarks.Material", "TechnicRemarks.Jet", "TechnicRemarks.JetSize",
            "TechnicRemarks.LaserPower", "TechnicRemarks.Gas", "TechnicRemarks.MaterialThickness",
            "TechnicRemarks.CutType", "TechnicRemarks.UserDefine"};
        /// <summary>
        /// Joins the remark fields with ':' in remarkFields order, using an empty string for a
        /// missing key and nothing for a null value. With only "TechnicRemarks.Material" = "Steel"
        /// present the result is "Steel" followed by seven colons; the final Remove drops the
        /// eighth, which is safe because the array is not empty.
        /// </summary>
        private string GetTechnicRemarks(Dictionary<string, LayerParamInfo> layerParams)
        {
            StringBuilder strRemark = new StringBuilder();
            foreach (var item in remarkFields)
            {
                string value = layerParams.ContainsKey(item) ? layerParams[item]?.Value : string.Empty;
                strRemark.Append(value + ":");
            }
            strRemark.Remove(strRemark.Length - 1, 1);
            return strRemark.ToString();
        }

        /// <summary>
        /// Does nothing when TechnicLibraryMode is 1 and StartAction is 1 or 2; otherwise opens the
        /// remark dialog on the global dictionary only.
        /// </summary>
        private void ModifyTechnicRemarks(object sender, MouseButtonEventArgs e)
        {
            if (ConfigParam.TechnicLibraryMode == 1)
            {
                if (ConfigParam.StartAction == 1 || ConfigParam.StartAction == 2)
                {
                    return;
                }
            }
            SaveTechnicDialogHigh saveDialog = new SaveTechnicDialogHigh(listLayerParamdic[listLayerParamdic.Count - 1])
            {
                Title = Localizer.LS("UI.SetTechnicRemark", "设置工艺备注"),
                IsModifiedRemark = true,
                Owner = Window.GetWindow(this)
            };
            saveDialog.ShowDialog();
        }
        #endregion

        #region 界面状态初始化
        /// <summary>
        /// Applies the non-bound UI state for one dictionary: check box bindings, enabled punch
        /// grids, cut film radio, nozzle text and the checked punch radio. Empty or null input is
        /// ignored.
        /// </summary>
        private void UpdateControlState(Dictionary<string, LayerParamInfo> layerParams)
        {
            if (layerParams == null || !layerParams.Any())
            {
                return;
            }
            CheckBoxBinding(layerParams);
            if (layerParams.ContainsKey("Punch.Type") && layerParams["Punch.Type"] != null)
            {
                int.TryParse(layerParams["Punch.Type"].Value, out int type);
                UpdatePunchTypeState(type);
            }
            if (layerParams.ContainsKey("GlobalParam.CutFilmType") && layerParams["GlobalParam.CutFilmType"] != null)
            {
                UpdateCutFilmType(layerParams["GlobalParam.CutFilmType"].Value);
            }
            //喷嘴直径
            if (layerParams.ContainsKey("Nozzle.Diameter") && layerParams["Nozzle.Diameter"] != null)
            {
                cboJetDiameter.Text = layerParams["Nozzle.Diameter"].Value;
            }
            if (layerParams.ContainsKey("Punch.Type") && layerParams["Punch.Type"] != null)
            {
                UpdatePunchType(layerParams["Punch.Type"].Value);
            }
        }

        /// <summary>
        /// Each check box's Uid is the dictionary key it binds to; a box whose key is absent keeps
        /// its previous binding.
        /// </summary>
        private void CheckBoxBinding(Dictionary<string, LayerParamInfo> layerParams)
        {
            CheckBoxSetBinding(layerParams, cbSlowlyStart);
            CheckBoxSetBinding(layerParams, AccurateAdjust_Enable);
            CheckBoxSetBinding(layerParams, cbSlowlyStop);
            CheckBoxSetBinding(layerParams, StopAccurateAdjust_Enable);
            CheckBoxSetBinding(layerParams, cbEnableSuppress);
            CheckBoxSetBinding(layerParams, cbEnableCptAdjust);
            CheckBoxSetBinding(layerParams, cbEnableSlagOffTechnic);
            CheckBoxSetBinding(layerParams, cbEnableSharpCorner);
            CheckBoxSetBinding(layerParams, cbEnableArcCorner);
        }
        /// <summary>
        /// Type n enables the first n punch grids; 3, for example, enables one to three and
        /// disables four and five. 0, negative values and anything above 5 disable all five.
        /// </summary>
        private void UpdatePunchTypeState(int type)
        {
            switch (type)
            {
                case 1:
                    gridPunchOne.IsEnabled = true;
                    gridPunchSecond.IsEnabled = false;
                    gridPunchThird.IsEnabled = false;
                    gridPunchFourth.IsEnabled = false;
                    gridPunchFive.IsEnabled = false;
                    break;
                case 2:
                    gridPunchOne.IsEnabled = true;
                    gridPunchSecond.IsEnabled = true;
                    gridPunchThird.IsEnabled = false;
                    gridPunchFourth.IsEnabled = false;
                    gridPunchFive.IsEnabled = false;
                    break;
                case 3:
                    gridPunchOne.IsEnabled = true;
                    gridPunchSecond.IsEnabled = true;
                    gridPunchThird.IsEnabled = true;
                    gridPunchFourth.IsEnabled = false;
                    gridPunchFive.IsEnabled = false;
                    break;
                case 4:
                    gridPunchOne.IsEnabled = true;
                    gridPunchSecond.IsEnabled = true;
                    gridPunchThird.IsEnabled = true;
                    gridPunchFourth.IsEnabled = true;
                    gridPunchFive.IsEnabled = false;
                    break;
                case 5:
                    gridPunchOne.IsEnabled = true;
                    gridPunchSecond.IsEnabled = true;
                    gridPunchThird.IsEnabled = true;
                    gridPunchFourth.IsEnabled = true;
                    gridPunchFive.IsEnabled = true;
                    break;
                default:
                    gridPunchOne.IsEnabled = false;
                    gridPunchSecond.IsEnabled = false;
                    gridPunchThird.IsEnabled = false;
                    gridPunchFourth.IsEnabled = false;
                    gridPunchFive.IsEnabled = false;
                    break;
            }
        }
        #endregion

        #region 数据绑定
        /// <summary>
        /// 图层参数绑定到界面显示
        /// </summary>
        /// <param name="layerParams">需要加载的参数</param>
        public void UpdateDataBinding(Dictionary<string, LayerParamInfo> layerParams)
        {
            if (layerParams == null || !layerParams.Any())
            {
                return;
            }
            UpdateControlState(layerParams);
            if (layerParams.ContainsKey(Per_ReMark.Uid))
            {
                // PropertyChanged makes each keystroke in the remark box update Value immediately
                // instead of on focus loss.
                Binding bindingPreRemark = new Binding("Value")
                {
                    Source = layerParams[Per_ReMark.Uid],
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };
                Per_ReMark.SetBinding(TextBox.TextProperty, bindingPreRemark);
            }
            // Binds the controls inside mainLayerGrid to this dictionary, also passing the
            // configured backup gas index.
            mainLayerGrid.SetBinding(layerParams, ConfigParam.BackupGasIndex);
            if (!layerParams.ContainsKey("GlobalParam.CutFilmType"))
            {
                BindingFitParams(layerParams);
            }
            else
            {
                if (layerParams.ContainsKey("GlobalParam.FPMap.FP_Str") && layerParams.ContainsKey("GlobalParam.FFMap.FF_Str"))
                {
                    BindingFitFilmParams(layerParams);
                }
            }
        }

        /// <summary>
        /// 图层单独设置checkbox的绑定
        /// </summary>
        /// <param name="layerParams"></param>
        /// <param name="chkbox"></param>
        private void CheckBoxSetBinding(Dictionary<string, LayerParamInfo> layerParams, CheckBox chkbox)
        {
            if (layerParams != null && layerParams.ContainsKey(chkbox.Uid))
            {
                Binding binding = new Binding("Value")
                {
                    Source = layerParams[chkbox.Uid],
                };
                chkbox.SetBinding(CheckBox.IsCheckedProperty, binding);
            }
        }

        /// <summary>
        /// "2" and "3" select their radio buttons; every other value, including null, selects
        /// one-by-one.
        /// </summary>
        private void UpdateCutFilmType(string type)
        {
            switch (type)
            {
                case "2":
                    rbCutFilmByGroup.IsChecked = true;
                    break;
                case "3":
                    rbCutFilmByGlobal.IsChecked = true;
                    break;
                default:
                    rbCutFilmOneByOne.IsChecked = true;
                    break;
            }
        }
        /// <summary>
        /// "1" to "5" check the matching level button; anything else, including "0", checks
        /// NoPunchButton.
        /// </summary>
        private void UpdatePunchType(string type)
        {
            switch (type)
            {
                case "1":
                    FirstLevelButton.IsChecked = true;
                    break;
                case "2":
                    SecondLevelsButton.IsChecked = true;
                    break;
                case "3":
                    ThirdLevelsButton.IsChecked = true;
                    break;
                case "4":
                    FourthLevelsButton.IsChecked = true;
                    break;
                case "5":
                    FifthLevelsButton.IsChecked = true;
                    break;
                default:
                    NoPunchButton.IsChecked = true;
                    break;
            }
        }
        /// <summary>
        /// Runs the script and reads Params.LayerParams.SingleParams into a flat dictionary, which
        /// after CopyToTemplate becomes the only entry of the list. When that table is missing the
        /// list is left empty.
        /// </summary>
        private void ParseSingleLayerParams(string inputParams)
        {
            lua.DoString(inputParams, "chunk");
            LuaTable singleParams = lua.GetTable("Params.LayerParams.SingleParams");
            if (singleParams != null)
            {
                dicParams = new Dictionary<string, LayerParamInfo>();
                singleParams.ToLayerParam(lua, dicParams, string.Empty);
                if (dicParams != null)
                {
                    listLayerParamdic.Add(dicParams.CopyToTemplate(normalLayerTemplate));
                }
                singleParams.Dispose();
            }
        }
        /// <summary>
        /// Runs the script and reads Params.LayerParams. Layers are read at integer keys 0 to Count
        /// - 2 and the global table at key Count - 1, so with 8 keys layers 0 to 6 are read and key
        /// 7 is the global table; more than seven layers would run past layerNames.
        /// </summary>
        private void ParseAllLayerParams(string inputParams)
        {
            lua.DoString(inputParams, "chunk");
            lua.GetTableDict(lua.GetTable("Params"));
            LuaTable layerParams = lua.GetTable("Params.LayerParams");
            // A missing or empty LayerParams table is replaced by generated defaults, and
            // LayerParams is rewritten as a script wrapping the generated list so later reruns see
            // the same data.
            if (layerParams == null || layerParams.Keys.Count == 0)
            {
                //没有点击过另存为工艺，DefaultLayerParams.lua里没有最后一组图层参数，然后动态生成该图层参数
                ExtendMethods.CreateNewDefaultLayerParamTable(lua, listLayerParamdic, ConfigParam.LayerParamIniFilePath, layerNames, 8);
                LayerParams = "Params={LayerParams={" + listLayerParamdic.ToLuaTableString() + "}}";
            }
            else
            {
                dicParams = new Dictionary<string, LayerParamInfo>();
                LuaTable globalParamTable = (LuaTable)layerParams[layerParams.Keys.Count - 1];
                globalParamTable.ToLayerParam(lua, dicParams, string.Empty);

                // A global table without a "Version" key marks input whose pressures are stored as
                // percentages; LoadPressureConverter then converts the global and every layer
                // dictionary.
                bool bVersion = dicParams.ContainsKey("Version");
                //以前版本没有Version，需要通过比例系数设置GasParams
                if (!bVersion)
                {
                    LoadPressureConverter(dicParams);
                }
                //转换，模板一样
                var temp = dicParams.CopyToTemplate(globalLayerTemplate);
                //图层的全局参数版本修正
                var globalLayerDic = new Dictionary<string, LayerParamInfo>();
                foreach (var item in temp)
                {
                    var key = "GlobalParam." + item.Key;
                    globalLayerDic.Add(key, item.Value);
                }
                //电平迁移标志
                bool bThickMigrate = false;
                for (int i = 0; i < layerParams.Keys.Count - 1; i++)
                {
                    //始终生产一个新的表
                    dicParams = new Dictionary<string, LayerParamInfo>();
                    LuaTable layerParam = (LuaTable)layerParams[i];
                    layerParam.ToLayerParam(lua, dicParams, string.Empty);
                    //以前版本没有Version，需要通过比例系数设置GasParams
                    if (!bVersion)
                    {
                        LoadPressureConverter(dicParams);
                    }

                    //图层厚板参数版本修正（细电平）
                    if (dicParams.ContainsKey("UseThickTechnic") && dicParams["UseThickTechnic"].Value != null && dicParams["UseThickTechnic"].Value.ToUpper() == "TRUE")
                    {
                        dicParams["UseThickTechnic"].Value = "false";
                        bThickMigrate = true;
                    }
                    // A layer loaded with micro-join on has its slow start and slow stop flags
                    // cleared, the same exclusion the check box handlers keep in the UI.
                    if (dicParams.ContainsKey("HighSpeedMicroJoinEnabled") && dicParams["HighSpeedMicroJoinEnabled"].Value != null && dicParams["HighSpeedMicroJoinEnabled"].Value.ToUpper() == "TRUE")
                    {
                        //起刀工艺
                        if (dicParams.ContainsKey("SlowlyStartup.Enabled") && dicParams["SlowlyStartup.Enabled"].Value != null && dicParams["SlowlyStartup.Enabled"].Value.ToUpper() == "TRUE")
                        {
                            dicParams["SlowlyStartup.Enabled"].Value = "false";
                        }
                        if (dicParams.ContainsKey("SlowlyStartup.AccurateAdjustEnabled") && dicParams["SlowlyStartup.AccurateAdjustEnabled"].Value != null && dicParams["SlowlyStartup.AccurateAdjustEnabled"].Value.ToUpper() == "TRUE")
                        {
                            dicParams["SlowlyStartup.AccurateAdjustEnabled"].Value = "false";
                        }
                        //收刀工艺
                        if (dicParams.ContainsKey("SlowlyStop.Enabled") && dicParams["SlowlyStop.Enabled"].Value != null && dicParams["SlowlyStop.Enabled"].Value.ToUpper() == "TRUE")
                        {
                            dicParams["SlowlyStop.Enabled"].Value = "false";
                        }
                        if (dicParams.ContainsKey("SlowlyStop.AccurateAdjustEnabled") && dicParams["SlowlyStop.AccurateAdjustEnabled"].Value != null && dicParams["SlowlyStop.AccurateAdjustEnabled"].Value.ToUpper() == "TRUE")
                        {
                            dicParams["SlowlyStop.AccurateAdjustEnabled"].Value = "false";
                        }
                    }
                    // Remarks are stripped of control characters and "--" before being shown and
                    // saved again.
                    if (dicParams.ContainsKey("Remark") && dicParams["Remark"].Value != null)
                    {
                        dicParams["Remark"].Value = FilterSpecialCharacters(dicParams["Remark"].Value);
                    }
                    if (dicParams.ContainsKey("Punch.Remark") && dicParams["Punch.Remark"].Value != null)
                    {
                        dicParams["Punch.Remark"].Value = FilterSpecialCharacters(dicParams["Punch.Remark"].Value);
                    }

                    if (dicParams.ContainsKey("TechnicRemarks.UserDefine") && dicParams["TechnicRemarks.UserDefine"].Value != null)
                    {
                        dicParams["TechnicRemarks.UserDefine"].Value = FilterSpecialCharacters(dicParams["TechnicRemarks.UserDefine"].Value);
                    }
                    // Index and Name come from the layer's position, not from the script, so layer
                    // i is always named layerNames[i].
                    ExtendMethods.ReplaceValue(dicParams, "Index", i.ToString());
                    ExtendMethods.ReplaceValue(dicParams, "Name", layerNames[i]);
                    listLayerParamdic.Add(dicParams.CopyToTemplate(normalLayerTemplate));
                    layerParam.Dispose();
                }
                // Added after every layer so that Count - 1 is the global entry, although it was
                // parsed first.
                listLayerParamdic.Add(globalLayerDic);

                if (bThickMigrate)
                {
                    if (globalLayerDic.ContainsKey("GlobalParam.ThickTechnic.SuppressEnable"))
                    {
                        globalLayerDic["GlobalParam.ThickTechnic.SuppressEnable"].Value = "true";
                    }
                    if (globalLayerDic.ContainsKey("GlobalParam.ThickTechnic.CptAdjustEnable"))
                    {
                        globalLayerDic["GlobalParam.ThickTechnic.CptAdjustEnable"].Value = "true";
                    }
                }
                globalParamTable.Dispose();
            }
            // Also covers the default branch, where layerParams may be null.
            layerParams?.Dispose();
        }
        #endregion

        #region 初始化穿孔参数模板
        /// <summary>
        /// Loads the template file into the Lua global "ret" and flattens its OneLayerParam and
        /// GlobalParam tables into the two templates. A missing file throws FileNotFoundException
        /// before anything is parsed.
        /// </summary>
        private void InitializeTemplate()
        {
            if (!File.Exists(ConfigParam.LayerParamIniFilePath))
            {
                throw new FileNotFoundException("LayerParamIniFilePath does not exists.");
            }
            // Backslashes are turned into forward slashes because inside a Lua string literal a
            // backslash starts an escape sequence.
            string chunk = "ret=dofile(\"" + ConfigParam.LayerParamIniFilePath.Replace('\\', '/') + "\")";
            lua.DoString(chunk, "chunk");
            LuaTable dicLayerParams = lua.GetTable("ret.OneLayerParam");
            LuaTable dicGlobalParams = lua.GetTable("ret.GlobalParam");
            dicParams = new Dictionary<string, LayerParamInfo>();
            dicLayerParams.ToLayerParam(lua, dicParams, string.Empty);
            normalLayerTemplate = dicParams;
            // normalLayerTemplate refers to the same dictionary, so these ReplaceValue calls
            // change the template itself: IsUsed "true", empty Name, Index "0".
            dicParams.ReplaceValue("IsUsed", "true");
            dicParams.ReplaceValue("Name", string.Empty);
            dicParams.ReplaceValue("Index", "0");
            dicParams = new Dictionary<string, LayerParamInfo>();
            dicGlobalParams.ToLayerParam(lua, dicParams, string.Empty);
            globalLayerTemplate = dicParams;
            dicParams.ReplaceValue("IsUsed", "true");
            dicParams.ReplaceValue("Name", Localizer.LS("LayerName.GlobalParams", "全局参数"));
            dicParams.ReplaceValue("Index", "0");
            dicLayerParams.Dispose();
            dicGlobalParams.Dispose();
        }
        #endregion

        /// <summary>
        /// Converts a percentage to an absolute pressure using the first gas entry whose GasIndex
        /// equals type: value = MaxValue * percent / 100, so MaxValue 25 and 40 percent give 10. In
        /// edit mode 2, with no gas entries, or with no matching entry, the percentage is returned
        /// unchanged.
        /// </summary>
        private double GasPressurePercent2RealValue(int type, double percent)
        {
            if (ConfigParam.EditMode == 2 || ConfigParam.GasParams.Count == 0)
            {
                return percent;
            }

            double value = percent;
            foreach (var item in ConfigParam.GasParams.Values)
            {
                if (item.GasIndex == type)
                {
                    value = item.MaxValue * (percent / 100.0);
                    break;
                }
            }
            return value;
        }
        #region 界面加载
        private void LoadListLayerType()
        {
            // The colour string is split on '-' into one colour per list entry.
            listLayerType.Colors = ConfigParam.Colors.Split('-');
            listLayerType.Source = LayerParams;
        }

        /// <summary>
        /// With a single layer the copy combo is disabled and pinned to it. Otherwise combo item i
        /// is hidden when layer i's IsUsed converts to false; Convert.ToBoolean accepts "true" and
        /// "false" in any case and throws FormatException for other text.
        /// </summary>
        private void LoadCopyLayerItem()
        {
            if (listLayerType.Items.Count == 1)
            {
                cboCopyLayerParam.IsEnabled = false;
                cboCopyLayerParam.SelectedIndex = listLayerType.CurLayerIndex;
            }
            else
            {
                for (int i = 0; i < listLayerParamdic.Count - 1; i++)
                {
                    if (listLayerParamdic[i].ContainsKey("IsUsed") && listLayerParamdic[i]["IsUsed"] != null && !Convert.ToBoolean(listLayerParamdic[i]["IsUsed"].Value))
                    {
                        var item = cboCopyLayerParam.Items[i] as ComboBoxItem;
                        item.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        #endregion
        #region 取得版本信息
        /// <summary>
        /// Compares the edited dictionaries with the tables produced by rerunning the script in
        /// SaveLayerParams, as ordinal string inequality against each Lua value's ToString.
        /// Single-layer mode checks entry 0 against SingleParams; otherwise each entry j is checked
        /// against table j, the last one (when there is more than one) through its "GlobalParam."
        /// keys. Any difference sets bit 0x00000002.
        /// </summary>
        private void GetModifyFlags()
        {
            LuaTable table = lua.GetTable("Params.LayerParams");
            object singleParamsValue = table["SingleParams"];
            if (singleParamsValue != null)
            {
                table = (LuaTable)singleParamsValue;
                if (listLayerParamdic[0]["Enabled"].Value != table["Enabled"].ToString() ||
                    listLayerParamdic[0]["CutFilmEnabled"].Value != table["CutFilmEnabled"].ToString() && listLayerParamdic[0].ContainsKey("CutFilmEnabled") ||
                    listLayerParamdic[0]["Punch.PrePunchEnabled"].Value != table["Punch.PrePunchEnabled"].ToString() && listLayerParamdic[0].ContainsKey("Punch.PrePunchEnabled") ||
                    listLayerParamdic[0]["HighSpeedMicroJoinEnabled"].Value != table["HighSpeedMicroJoinEnabled"].ToString() && listLayerParamdic[0].ContainsKey("HighSpeedMicroJoinEnabled")
                    )
                {
                    ModifyFlags |= 0x00000002;
                }
            }
            else
            {
                for (int j = 0; j < listLayerParamdic.Count; j++)
                {
                    LuaTable layerTable = (LuaTable)table[j];

                    if (j == listLayerParamdic.Count - 1 && listLayerParamdic.Count != 1)
                    {
                        if (listLayerParamdic[j]["GlobalParam.Enabled"].Value != layerTable["Enabled"].ToString() ||
                            listLayerParamdic[j]["GlobalParam.CutFilmType"].Value != layerTable["CutFilmType"].ToString() ||
                            listLayerParamdic[j]["GlobalParam.Punch.PrePunchEnabled"].Value != layerTable["Punch.PrePunchEnabled"].ToString())
                        {
                            ModifyFlags |= 0x00000002;
                        }
                    }
                    else
                    {
                        if (listLayerParamdic[j]["Enabled"].Value != layerTable["Enabled"].ToString() ||
                            listLayerParamdic[j]["CutFilmEnabled"].Value != layerTable["CutFilmEnabled"].ToString() && listLayerParamdic[j].ContainsKey("CutFilmEnabled") ||
                        listLayerParamdic[j]["Punch.PrePunchEnabled"].Value != layerTable["Punch.PrePunchEnabled"].ToString() && listLayerParamdic[j].ContainsKey("Punch.PrePunchEnabled") ||
                        listLayerParamdic[j]["HighSpeedMicroJoinEnabled"].Value != layerTable["HighSpeedMicroJoinEnabled"].ToString() && listLayerParamdic[j].ContainsKey("HighSpeedMicroJoinEnabled")
                        )
                        {
                            ModifyFlags |= 0x00000002;
                        }
                    }
                    layerTable.Dispose();
                }
            }
            table.Dispose();
        }
        #endregion

        #region "私有方法"

        /// <summary>
        /// Keeps characters with codes above 31 except 127, then removes "--" pairs in one
        /// left-to-right pass: "a\tb--c" gives "abc", and "a---b" gives "a-b" because the third
        /// dash has no partner. Callers check for null before calling.
        /// </summary>
        private string FilterSpecialCharacters(string sourceString)
        {
            //过滤特殊字符串
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < sourceString.Length; i++)
            {
                int asc = sourceString[i];
                if (asc > 31 && asc != 127)
                {
                    sb.Append(sourceString[i].ToString());
                }

            }
            return sb.ToString().Replace("--", "");
        }
        /// <summary>
        /// 加载默认的文件
        /// </summary>
        /// <param name="dlgTitle"></param>
        /// <param name="initFolder"></param>
        /// <returns></returns>
        private string ChooseFilePath(string dlgTitle, string initFolder)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = dlgTitle;
            openFileDialog.FileName = "Ch0_PE";
            openFileDialog.Filter = string.Format("{0} File|*.{0}", "pmtz");
            openFileDialog.InitialDirectory = initFolder;
            if (openFileDialog.ShowDialog() == true)
            {
                return openFileDialog.FileName;
            }
            return null;
        }
        #endregion

        #region 解析lua参数
        /// <summary>
        /// Blank input leaves the list empty. ConfigParam.Parse runs first because it resets shared
        /// settings such as Colors, and the templates are built before either parse path because
        /// both pass dictionaries through CopyToTemplate. New dictionaries are appended to
        /// listLayerParamdic, which nothing here clears, so a second call adds to the entries
        /// already there.
        /// </summary>
        public void ParseParams(string inputParams)
        {
            if (string.IsNullOrWhiteSpace(inputParams))
            {
                return;
            }
            this.ConfigParam.Parse(inputParams);
            InitializeTemplate();
            if (ConfigParam.EditSingleLayerParams)
            {
                ParseSingleLayerParams(inputParams);
            }
            else
            {
                ParseAllLayerParams(inputParams);
            }
        }

        #endregion

        /// <summary>
        /// Converts stored percentages to absolute pressures for one dictionary. Punch levels are
        /// found by counting "Punch[n].Pressure" keys and are then visited as Punch[0] up to that
        /// count. Each level's Pressure uses its Gas type and LaserOffGasOnPressure uses its own
        /// type; e.g. Gas "1", Pressure "50" and a gas entry with GasIndex 1 and MaxValue 20 give
        /// "10".
        /// </summary>
        public void LoadPressureConverter(Dictionary<string, LayerParamInfo> layerParams)
        {
            string strGP = "";

            var paramList = layerParams.Keys.Where(t => t.StartsWith(strGP + "Punch[") && t.EndsWith("].Pressure")).ToList();
            int punchCount = paramList.Count();
            string pressurevalue = "";

            for (int i = 0; i < punchCount; i++)
            {
                string strKeyFront = strGP + string.Format("Punch[{0}].", i);

                int nGasValue = 0;

                //穿孔气体类型和气压,穿孔气压根据气体类型来计算
                string KeyPunchGas = strKeyFront + "Gas";
                if (layerParams.ContainsKey(KeyPunchGas))
                {
                    nGasValue = Convert.ToInt32(layerParams[KeyPunchGas].Value);
                    KeyPunchGas = strKeyFront + "Pressure";
                    if (layerParams.ContainsKey(KeyPunchGas))
                    {
                        pressurevalue = layerParams[KeyPunchGas].Value;
                        layerParams[KeyPunchGas].Value = Convert.ToString(GasPressurePercent2RealValue(nGasValue, Convert.ToDouble(pressurevalue)));
                    }

                    //穿孔激光吹气类型和气压
                    string strLaserOffGasOnType = strKeyFront + "LaserOffGasOnType";
                    string strLaserOffGasOnPressure = strKeyFront + "LaserOffGasOnPressure";
                    if (layerParams.ContainsKey(strLaserOffGasOnType) && layerParams.ContainsKey(strLaserOffGasOnPressure))
                    {
                        int laserOffGasOnType = Convert.ToInt32(layerParams[strLaserOffGasOnType].Value);
                        pressurevalue = layerParams[strLaserOffGasOnPressure].Value;
                        layerParams[strLaserOffGasOnPressure].Value = Convert.ToString(GasPressurePercent2RealValue(laserOffGasOnType, Convert.ToDouble(pressurevalue)));
                    }
                }
            }


            pressurevalue = "";
            int nGasType = 0;
            string keyCutGas;

            //气体类型和切割气压
            keyCutGas = strGP + "Cut.Gas";
            // Without a "Cut.Gas" key the cut and arris pressures are left as they are; punch
            // levels above have already been converted.
            if (!layerParams.ContainsKey(keyCutGas))
                return;
            nGasType = Convert.ToInt32(layerParams[keyCutGas].Value);

            keyCutGas = strGP + "Cut.Pressure";
            if (layerParams.ContainsKey(keyCutGas))
            {
                pressurevalue = layerParams[keyCutGas].Value;
                layerParams[keyCutGas].Value = Convert.ToString(GasPressurePercent2RealValue(nGasType, Convert.ToDouble(pressurevalue)));
            }

            keyCutGas = strGP + "Arris.Pressure";
            if (layerParams.ContainsKey(keyCutGas))
            {
                pressurevalue = layerParams[keyCutGas].Value;
                layerParams[keyCutGas].Value = Convert.ToString(GasPressurePercent2RealValue(nGasType, Convert.ToDouble(pressurevalue)));
            }
        }
        /// <summary>
        /// 获取默认穿孔参数，双图层结构数据
        /// </summary>
        /// <returns></returns>
        public string GetDefaultParam()
        {
            return listLayerParamdic.ToLuaTableString();
        }
    }
}
