/*
 * Manages two sample-data sets, Fp and Ff, for this dialog, each shared by its own fit grid, curve
 * and operator control. Edits raised by the data, the grid or the operator all call that set's
 * curve StrikeRender, so the curve redraws. Switching tabs makes one set current, loads its fit
 * method into the combo box and relabels the copy button. The copy button overwrites the other
 * set's points and fit method after a yes/no prompt. Confirm closes the dialog with a true
 * DialogResult.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LaserControls;
using Bravevia.Laser.CommonControlsPlane;

namespace LayerParamPlane
{
	/// <summary>
	/// CutFilmFPMappingPage.xaml 的交互逻辑
	/// </summary>
	public partial class CutFilmFPMappingPage
	{
	    public CutFilmFPMappingPage(SampleData fpSampleData, SampleData ffSampleData)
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
            // Each curve has three redraw sources: its SampleData, its operator and its fit grid.
            FpCurve.SampleData.RepaintCurveHandler += FpCurve.StrikeRender;
            FfCurve.SampleData.RepaintCurveHandler += FfCurve.StrikeRender;
            FpOperator.RepaintCurveHandler += FpCurve.StrikeRender;
            fitGridFp.RepaintCurveHandler += FpCurve.StrikeRender;
            FfOperator.RepaintCurveHandler += FfCurve.StrikeRender;
            fitGridFf.RepaintCurveHandler += FfCurve.StrikeRender;
		}


        protected override void OnClosing(CancelEventArgs e)
	    {
            BtnCopy.Focus();
	        base.OnClosing(e);
	    }

        public SampleData FpSampleData { get; set; }
	    public SampleData FfSampleData { get; set; }
	    /// <summary>
	    /// Stays null until the tab selection handler first runs, so fit-method changes before then
	    /// are ignored.
	    /// </summary>
	    public SampleData CurSampleData { get; set; }


	    private void ConfirmClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void CFitMethod_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		    if (CurSampleData == null)
		    {
		        return;
		    }
		    // Index 0 selects Quadratic; any other index, or a sender that is not a ComboBox,
		    // selects Linear.
		    CurSampleData.FitMethod = sender is ComboBox && ((ComboBox) sender).SelectedIndex == 0
		                                  ? FitMethod.Quadratic
		                                  : FitMethod.Linear;
		}

		private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		    if (!(sender is TabControl))
		    {
		        return;
		    }
		    if (((TabControl) sender).SelectedIndex == 0)
		    {
		        CurSampleData = FpSampleData;
                BtnCopy.Content = Localizer.LS("UI.CopyToFF", "复制到频率");
		    }
		    else
		    {
		        CurSampleData = FfSampleData;
                BtnCopy.Content = Localizer.LS("UI.CopyToFP", "复制到功率");
		    }
		    // Mirrors the mapping in CFitMethod_OnSelectionChanged: Linear maps to 1, and every
		    // other method maps to 0.
		    CmbFitMethod.SelectedIndex = CurSampleData.FitMethod == FitMethod.Linear ? 1 : 0;
		    // Called directly because WPF does not raise SelectionChanged when SelectedIndex keeps
		    // its value. For example, a set whose method is neither Linear nor Quadratic shows
		    // index 0 and is then stored as Quadratic.
		    CFitMethod_OnSelectionChanged(CmbFitMethod, null);
		}

	    private void BtnCopyClick(object sender, RoutedEventArgs e)
	    {
            // Index 0 is the Fp tab, so its points are copied to Ff; any other tab copies Ff to
            // Fp.
            if(tab.SelectedIndex == 0)
            {
                if(CustomMessageBox.ShowYesNo(Localizer.LS("UI.IsCopyToFF","是否复制到频率？"), 
                    ExtendMethods.GetAppName(), Localizer.LS("Prog.Yes","是"), Localizer.LS("Prog.No","否"), "Question") != MessageBoxResult.Yes)
                {
                    return;
                }
                // The target list is cleared first, so the copy replaces its points instead of
                // appending to them.
                FfSampleData.PointList.Clear();
                FpSampleData.PointList.ToList().ForEach(t => FfSampleData.PointList.Add(t));
                // The fit method goes with the points, so both sets end up with the same method.
                FfSampleData.FitMethod = FpSampleData.FitMethod;
            }
            else
            {
                if(CustomMessageBox.ShowYesNo(Localizer.LS("UI.IsCopyToFP","是否复制到功率？"), 
                    ExtendMethods.GetAppName(), Localizer.LS("Prog.Yes","是"), Localizer.LS("Prog.No","否"), "Question") != MessageBoxResult.Yes)
                {
                    return;
                }
                FpSampleData.PointList.Clear();
                FfSampleData.PointList.ToList().ForEach(t => FpSampleData.PointList.Add(t));
                FpSampleData.FitMethod = FfSampleData.FitMethod;
            }
	    }
	}
}
