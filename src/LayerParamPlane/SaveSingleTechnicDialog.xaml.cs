/*
 * Dialog that splits a saved technic description into separate fields and filters what can be
 * typed into its material and remark boxes. A caller sets TechnicRemarks after construction.
 * Window_Loaded parses it, fills the controls and attaches the key and focus handlers.
 * Window_Unloaded detaches the same handlers, and the cancel button closes the dialog with a false
 * DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bravevia.Laser.CommonControlsPlane;

namespace LayerParamPlane
{
    /// <summary>
    /// SaveSingleTechnicDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SaveSingleTechnicDialog : Window
    {
        #region 构造函数

        private readonly LayerParamUserControl layerParamUserControl;
        public string TechnicRemarks { get; set; } = string.Empty;
        private readonly Dictionary<string, LayerParamInfo> curLayerParams;
        private readonly bool isModifiedRemark;

        public SaveSingleTechnicDialog()
        {
            InitializeComponent();

        }

        public SaveSingleTechnicDialog(Dictionary<string, LayerParamInfo> curLayerParams, LayerParamUserControl layerParamUserControl, bool isModifiedRemark) : this()
        {
            this.curLayerParams = curLayerParams;
            this.layerParamUserControl = layerParamUserControl;
            this.isModifiedRemark = isModifiedRemark;
        }
        #endregion

        #region 加载控件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // An empty TechnicRemarks leaves every control at its XAML default and also skips
            // attaching the input filters below.
            if (string.IsNullOrEmpty(TechnicRemarks))
            {
                return;
            }

            // The text is colon-separated and must have at least eight fields, because indexes up
            // to 7 are read. For example, "Steel:1:1.5:800::3:2:note" gives material Steel, jet
            // index 1, nozzle 1.5 mm, power 800 W, thickness 3 mm, process index 2 and remark
            // note. Thickness and nozzle are converted from mm by UnitService.MetricToSLU. Empty
            // fields fall back to 500, 10 mm, 1 mm and index 0, but material and remark have no
            // fallback.
            string[] remarks = TechnicRemarks.Split(':');

            //激光功率，激光具体的power(单位：W)

            TbLaserPower.Text = remarks[3] == "" ? "500" : remarks[3];

            //材质厚度--remark[5]
            TbMaterialThick.Text = UnitService.MetricToSLU(Convert.ToDouble(remarks[5] == "" ? "10.000" : remarks[5]), "mm").ToString();

            //喷嘴直径--remark[2]
            Radius.Text = UnitService.MetricToSLU(Convert.ToDouble(remarks[2] == "" ? "1" : remarks[2]), "mm").ToString();
            //加工材料
            TbMaterial.Text = remarks[0];
            TbMaterial.SelectionStart = TbMaterial.Text.Length;
            TbMaterial.Focus();

            //切割工艺--remark[6]
            CmbProcessType.SelectedIndex = remarks[6] == "" ? 0 : Convert.ToInt32(remarks[6]);

            //出光模式
            CmbJetType.SelectedIndex = remarks[1] == "" ? 0 : Convert.ToInt32(remarks[1]);

            //TechnicRemark是用户描述的备注
            TbRemark.Text = remarks[7];

            //添加输入框中按键的监听事件
            TbMaterial.PreviewKeyDown += new KeyEventHandler(Tb_PreviewKeyDown);
            TbMaterial.LostFocus += new RoutedEventHandler(Tb_LostFocus);
            TbRemark.PreviewKeyDown += new KeyEventHandler(Tb_PreviewKeyDown);
            TbRemark.LostFocus += new RoutedEventHandler(Tb_LostFocus);

        }
        #endregion

        #region 失去焦点的时候检测材料内容里面是否有减号，如果有提示用户
        private void Tb_LostFocus(object sender, RoutedEventArgs e)
        {
            string senderStr = e.Source.ToString();
            // ToString on a WPF TextBox gives its type name followed by its text, so this tests
            // the typed text for '-', '[' and ']'. It only warns and leaves the text unchanged,
            // which also covers characters that arrive by pasting.
            if (senderStr.IndexOf('-') > -1 || senderStr.IndexOf('[') > -1 || senderStr.IndexOf(']') > -1)
            {
                CustomMessageBox.ShowOK(Localizer.LS("Lua.InvalidCharactersDected", "存在非法字符‘-’,'[',']'，请修改文本！"), "Error", Localizer.LS("UI.Yes", "是"));
            }
        }

        private void Tb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //屏蔽掉’-‘键盘输入
            if (e.Key.ToString() == "Subtract" || e.Key.ToString() == "OemMinus" || e.Key.ToString() == "OemOpenBrackets" || e.Key.ToString() == "Oem6")
            {
                // Subtract and OemMinus are the two minus keys, OemOpenBrackets is '[' and Oem6 is
                // the ']' key on a US layout. Marking the event handled keeps these characters out
                // of the box.
                e.Handled = true;
            }
        }
        #endregion

        #region 当窗口退出的时候，把添加的事件清除
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate for the same instance method compares equal to the one added in
            // Window_Loaded, so these removals detach the original handlers.
            TbMaterial.PreviewKeyDown -= new KeyEventHandler(Tb_PreviewKeyDown);
            TbMaterial.LostFocus -= new RoutedEventHandler(Tb_LostFocus);
            TbRemark.PreviewKeyDown -= new KeyEventHandler(Tb_PreviewKeyDown);
            TbRemark.LostFocus -= new RoutedEventHandler(Tb_LostFocus);
        }
        #endregion

        #region 保存和取消事件的处理

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        #endregion

    }
}
