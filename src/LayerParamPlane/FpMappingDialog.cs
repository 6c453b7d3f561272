/*
 * Edits two SampleData sets, Fp and Ff, in tabs, each with its own fit grid, curve and operator
 * control. The constructor points all three controls of a set at the same SampleData and
 * subscribes that set's curve StrikeRender to every repaint event, so edits from the grid, the
 * operator or the data redraw the matching curve. Switching tabs makes CurSampleData follow the
 * visible set and syncs the fit-method combo box with it. The copy button overwrites the other set
 * with the visible one.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Bravevia.Laser.CommonControlsPlane;

using LayerParamPlane;

using LaserControls;

namespace LayerParamPlane
{
    /// <summary>
    /// 交互逻辑
    /// </summary>
    public partial class FpMappingDialog
    {
        /// <summary>
        /// 功率采样列
        /// </summary>
        public SampleData FpSampleData { get; set; }

        /// <summary>
        /// 频率采样列
        /// </summary>
        public SampleData FfSampleData { get; set; }

        /// <summary>
        /// 当前采样列
        /// </summary>
        public SampleData CurSampleData { get; set; }

        public FpMappingDialog(SampleData fpSampleData, SampleData ffSampleData)
        {
            InitializeComponent();

            Icon = Application.Current.MainWindow.Icon;

            FpSampleData = fpSampleData;
            FfSampleData = ffSampleData;

            fitGridFp.SampleData = FpSampleData;
            fitGridFf.SampleData = FfSampleData;

            FpCurve.SampleData = FpSampleData;
            FfCurve.SampleData = FfSampleData;

            FpOperator.SampleData = FpSampleData;
            FfOperator.SampleData = FfSampleData;

            // The data object's own RepaintCurveHandler is hooked as well, so changes raised by
            // SampleData itself redraw the curve without passing through the grid or operator.
            FpCurve.SampleData.RepaintCurveHandler += FpCurve.StrikeRender;
            FfCurve.SampleData.RepaintCurveHandler += FfCurve.StrikeRender;

            FpOperator.RepaintCurveHandler += FpCurve.StrikeRender;
            fitGridFp.RepaintCurveHandler += FpCurve.StrikeRender;

            FfOperator.RepaintCurveHandler += FfCurve.StrikeRender;
            fitGridFf.RepaintCurveHandler += FfCurve.StrikeRender;
        }

        /// <summary>
        /// Focus moves to BtnCopy before the base closing logic runs, so whichever control held
        /// focus loses it while the window and its data are still alive.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            //使BtnCopy获取焦点
            BtnCopy.Focus();

            base.OnClosing(e);
        }

        private void ConfirmClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CFitMethod_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // CurSampleData stays null until the first tab selection, so combo changes before that
            // are ignored.
            if (CurSampleData == null)
                return;

            // Index 0 maps to Nonlinear and any other index to Linear; if sender is not a
            // ComboBox, the null-conditional comparison is false and Linear is chosen.
            CurSampleData.FitMethod = ((sender as ComboBox)?.SelectedIndex == 0 ? FitMethod.Nonlinear : FitMethod.Linear);
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is TabControl)) return;

            if (((TabControl)sender).SelectedIndex == 0)
            {
                CurSampleData = FpSampleData;
                BtnCopy.Content = Localizer.LS("UI.CopyToFF", "复制到频率");
            }
            else
            {
                CurSampleData = FfSampleData;
                BtnCopy.Content = Localizer.LS("UI.CopyToFP", "复制到功率");
            }

            // This is the inverse of the mapping in CFitMethod_OnSelectionChanged. Setting an
            // unchanged SelectedIndex raises no SelectionChanged, so the explicit call below makes
            // the handler run anyway; its null event args are never read.
            CmbFitMethod.SelectedIndex = (CurSampleData.FitMethod == FitMethod.Linear ? 1 : 0);

            //解决工艺库比例尺显示两套数据bug
            CFitMethod_OnSelectionChanged(CmbFitMethod, null);
        }

        private void BtnCopyClick(object sender, RoutedEventArgs e)
        {
            if (tab.SelectedIndex == 0)
            {
                if (CustomMessageBox.ShowYesNo(Localizer.LS("UI.IsCopyToFF", "是否复制到频率？"), ExtendMethods.GetAppName(), Localizer.LS("Prog.Yes", "是"), Localizer.LS("Prog.No", "否"), "Question") != MessageBoxResult.Yes)
                    return;

                FfSampleData.PointList.Clear();
                // ToList snapshots the source points before they are appended one by one. The
                // target list is cleared first, so afterwards it holds exactly the source's points
                // in the same order.
                FpSampleData.PointList.ToList().ForEach(t => FfSampleData.PointList.Add(t));
                FfSampleData.FitMethod = FpSampleData.FitMethod;
            }
            else
            {
                if (CustomMessageBox.ShowYesNo(Localizer.LS("UI.IsCopyToFP", "是否复制到功率？"), ExtendMethods.GetAppName(), Localizer.LS("Prog.Yes", "是"), Localizer.LS("Prog.No", "否"), "Question") != MessageBoxResult.Yes) return;

                FpSampleData.PointList.Clear();
                FfSampleData.PointList.ToList().ForEach(t => FpSampleData.PointList.Add(t));
                FpSampleData.FitMethod = FfSampleData.FitMethod;
            }
        }
    }
}
