/*
 * Code-behind for an editable table of curve interpolation points. A SampleData dependency
 * property supplies the observable point list that the DataGrid shows, and the add, delete, clear
 * and cell-edit handlers change that list in place. Each change also updates
 * SampleData.SelectedPoint and raises RepaintCurveHandler so a listener can redraw the curve. The
 * first and last points act as endpoints that the handlers never remove, and validated edits keep
 * coordinates as integers from 0 to 100 with X strictly increasing along the list. SlaveHeaderName
 * only relabels one grid column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LayerParamPlane;
using Bravevia.Laser.CommonControlsPlane;

namespace LaserControls
{
    public partial class FitGrid
    {
        /// <summary>
        /// 加入委托事件,通知DoublePointSplineControl重绘曲线
        /// </summary>
        public event Action RepaintCurveHandler;
        public static readonly DependencyProperty SampleDataProperty = DependencyProperty.Register("SampleData", typeof(SampleData), typeof(FitGrid));

        public static readonly DependencyProperty SlaveHeaderNameProperty = DependencyProperty.Register("SlaveHeaderName", typeof(String), typeof(FitGrid), new PropertyMetadata(null, SlaveHeaderNameChanged));

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only SampleData changes rebind the grid; a null new value leaves the previous
            // ItemsSource and DataContext in place.
            if (e.Property == SampleDataProperty)
            {
                var sampleData = e.NewValue as SampleData;

                if (sampleData != null)
                {
                    FpGrid.ItemsSource = sampleData.PointList;
                    FpGrid.DataContext = sampleData;
                }
            }
        }

        public SampleData SampleData
        {
            get { return (SampleData)GetValue(SampleDataProperty); }
            set { SetValue(SampleDataProperty, value); }
        }

        public string SlaveHeaderName
        {
            get { return (string)GetValue(SlaveHeaderNameProperty); }
            set { SetValue(SlaveHeaderNameProperty, value); }
        }

        private static void SlaveHeaderNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pc = d as FitGrid;
            if (pc != null)
            {
                // A value that is not a string sets the header to null.
                pc.SlaveColumn.Header = e.NewValue as string;
            }
        }

        public FitGrid()
        {
            InitializeComponent();
        }

        private void AddPoint(object sender, RoutedEventArgs e)
        {
            // At least two points are needed because the new point is derived from the last pair.
            if (SampleData?.PointList == null || SampleData.PointList.Count < 2)
            {
                return;
            }

            //选择最后一个插值点和它的前一个插值点，作为增加的新插值点的参考
            int iCount = SampleData.PointList.Count;
            // The new point is the midpoint of the last two, truncated to int: with X 80 and 100
            // it lands at X 90; with X 99 and 100 it gives 99, which the duplicate-X check below
            // then rejects.
            int iNextX = (int)((SampleData.PointList[iCount - 2].X + SampleData.PointList[iCount - 1].X) / 2);
            int iNextY = (int)((SampleData.PointList[iCount - 2].Y + SampleData.PointList[iCount - 1].Y) / 2);
            //增加了插值点重复性检查
            if (SampleData.PointList.Any(t => Math.Abs(t.X - iNextX) < 1.0E-6))
            {
                return;
            }
            Point newPoint = new Point(iNextX, iNextY);
            if (!SampleData.PointList.Contains(newPoint))
            {
                // Inserting at iCount - 1 places it just before the last endpoint, so the list
                // stays ordered by X.
                SampleData.PointList.Insert(iCount - 1, newPoint);
                SampleData.SelectedPoint = newPoint;
                //通知DoublePointSplineControl重绘曲线
                RepaintCurveHandler?.Invoke();
            }
        }

        private void DeletePoint(object sender, RoutedEventArgs e)
        {
            var selectedIndex = FpGrid.SelectedIndex;
            if (selectedIndex == -1)
            {
                return;
            }
            else if (selectedIndex == 0 || selectedIndex == (SampleData.PointList.Count - 1))
            {
                // The first and last rows are the endpoints, so deleting them is refused with an
                // error box.
                CustomMessageBox.ShowOK(Localizer.LS("UI.NotAllowDeletePoint", "不允许删除端点！"), ExtendMethods.GetAppName(),
                    Localizer.LS("UI.Controls.OK", "确定"), "Error");
                return;
            }
            //选择要删除的插值点的前一个插值点
            SampleData.SelectedPoint = SampleData.PointList[selectedIndex - 1];
            // Selection moves to the preceding point, which always exists because index 0 was
            // excluded above.
            SampleData.PointList.RemoveAt(selectedIndex);
            //通知DoublePointSplineControl重绘曲线
            RepaintCurveHandler?.Invoke();
        }

        private void ClearPoint(object sender, RoutedEventArgs e)
        {
            // With only the two endpoints left there is nothing to clear.
            if (SampleData.PointList.Count == 2)
            {
                return;  
            }
            //记录第一个点和最后一个点；
            Point first = SampleData.PointList[0];
            Point last = SampleData.PointList[SampleData.PointList.Count - 1];
            //保留第一个点和最后一个点
            SampleData.PointList.Clear();
            SampleData.PointList.Add(first);
            SampleData.PointList.Add(last);
            //如果选中的点原本是第一个点或者最后一个点，保留；如果原本是第一个点和最后一个点之间的点，清除；
            if (!SampleData.SelectedPoint.Equals(first))
            {
                if (!SampleData.SelectedPoint.Equals(last))
                {
                    // (-1, -1) is the value this control uses for no selected point, as in the
                    // selection handler.
                    SampleData.SelectedPoint = new Point(-1, -1);
                }
            }
            //通知DoublePointSplineControl重绘曲线
            RepaintCurveHandler?.Invoke();
        }

        private void ShowCheckMsgBox()
        {
            // Shared error for an edit that breaks the ordering against the neighbouring rows.
            CustomMessageBox.ShowOK(
                           Localizer.LS("UI.CheckData", "数据非单调递增，请检查数据的合法性！"),
                           ExtendMethods.GetAppName(),
                           Localizer.LS("UI.Controls.OK", "确定"), "Error");
        }

        /// <summary>
        /// 检验插值数据表中数据的合法性
        /// </summary>
        private void FpGrid_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            //如果传入的数据，范围不正确，则恢复为原先的值。
            //此EventArg.Row="System.Windows.Controls.DataGridRow"
            //EventArg.Row.DataContext="System.Windows.Point"
            //按Esc取消编辑时，不写回插值点
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                // Esc leaves the point untouched.
                return;
            }
            int nValue;
            var row = e.Row.DataContext;
            if (row == null)
            {
                return;
            }

            //row是DataGridRow的DataContext，即插值点坐标点
            Point dataItem = (Point)row;
            //e.Column是插值点的X 或Y 列（DataGridTextColumn）  
            int iDispIndex = e.Column.DisplayIndex;
            //e.EditingElement是表格对应单元的编辑框。
            var textbox = e.EditingElement as TextBox;
            if (textbox == null)
            {
                return;
            }

            //如果手工编辑的X或Y超出了范围，则恢复原样,然后消息弹出报警！
            if (!int.TryParse(textbox.Text, out nValue) || nValue < 0 || nValue > 100)
            {
                // An unparsable or out-of-range entry restores the cell text from the bound point:
                // display index 0 is the X column, any other index is Y.
                textbox.Text = iDispIndex != 0 ? dataItem.Y.ToString("F0") : dataItem.X.ToString("F0");
                CustomMessageBox.ShowOK(
                            Localizer.LS("UI.InvalidData", "无效数据，请检查数据的合法性！"),
                            ExtendMethods.GetAppName(),
                            Localizer.LS("UI.Controls.OK", "确定"), "Error");
                return;
            }
            //端点的X为默认值，不允许修改，重置为原先旧的值
            if (iDispIndex == 0)
            {
                // Rows whose X is 0 or 100 are the endpoints, and their X stays fixed.
                if (Math.Abs(dataItem.X) < 1.0E-6 || Math.Abs(dataItem.X - 100.0) < 1.0E-6)
                {
                    textbox.Text = dataItem.X.ToString("F0");
                    CustomMessageBox.ShowOK(
                           Localizer.LS("UI.DefaultData", "默认值不允许修改！"),
                           ExtendMethods.GetAppName(),
                           Localizer.LS("UI.Controls.OK", "确定"), "Error");
                    return;
                }
            }
            //增加了插值点重复性检查
            if (iDispIndex == 0 && Math.Abs(nValue - dataItem.X) < 1.0E-6)
            {
                // Re-entering the same X changes nothing; returning here also keeps the duplicate
                // check below from matching the row against itself.
                textbox.Text = dataItem.X.ToString("F0");
                return;
            }
            if (iDispIndex == 0 && SampleData.PointList.Any(t => Math.Abs(t.X - nValue) < 1.0E-6))
            {
                CustomMessageBox.ShowOK(
                        Localizer.LS("UI.InvalidData", "无效数据，请检查数据的合法性！"),
                        ExtendMethods.GetAppName(),
                        Localizer.LS("UI.Controls.OK", "确定"), "Error");
                textbox.Text = dataItem.X.ToString("F0");
                return;
            }
            // Work on a copy so the observable collection is only rebuilt once validation has
            // passed.
            List<Point> lstPoints = SampleData.PointList.ToList();
            int index = e.Row.GetIndex();
            Point newP;
            if (iDispIndex == 0)
            {
                newP = new Point { Y = dataItem.Y };

                var size = FpGrid.Items.Count;
                // Bounds come from the neighbouring rows, or 0 and 100 at the ends; X must lie
                // strictly between them, so with neighbours at 20 and 50 a value of 50 is refused.
                double xMin = index == 0 ? 0 : lstPoints[index - 1].X;
                double xMax = index == (size - 1) ? 100 : lstPoints[index + 1].X;
                if (nValue <= xMin || nValue >= xMax)
                {
                    //赋旧值，并弹出警示框！
                    newP.X = dataItem.X;
                    ShowCheckMsgBox();
                    textbox.Text = dataItem.X.ToString("F0");
                    return;
                }
                newP.X = nValue;
                lstPoints.Add(newP);
            }
            else
            {
                newP = new Point { X = dataItem.X };

                var size = FpGrid.Items.Count;

                // Y may equal a neighbour's Y, so the curve may be flat between points but never
                // decreases.
                double yMin = index == 0 ? 0 : lstPoints[index - 1].Y;
                double yMax = index == (size - 1) ? 100 : lstPoints[index + 1].Y;
                if (nValue < yMin || nValue > yMax)
                {
                    //赋旧值，并弹出警示框！
                    newP.Y = dataItem.Y;
                    ShowCheckMsgBox();
                    textbox.Text = dataItem.Y.ToString("F0");
                    return;
                }
                newP.Y = nValue;
                lstPoints.Add(newP);
            }
            //从List（） re-》ObserableCollection 
            SampleData.PointList.Clear();
            // Remove drops the first Point equal to the old one; newP was appended at the end, so
            // even when it equals the old value the original entry is the one removed.
            lstPoints.Remove(dataItem);
            // Sorting by X puts a moved point back in row order before the collection is refilled.
            lstPoints.Sort((x, y) => x.X.CompareTo(y.X));
            lstPoints.ForEach(t => SampleData.PointList.Add(t));

            //更新控制点
            SampleData.SelectedPoint = newP;
            //通知DoublePointSplineControl重绘曲线
            RepaintCurveHandler?.Invoke();
        }

        /// <summary>
        /// 插值点表格单击选择项改变时，控制画布选中插值点
        /// </summary>
        private void FpGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = FpGrid.SelectedIndex;

            // Maps the grid selection onto the canvas; index -1 means no row is selected.
            SampleData.SelectedPoint = index == -1 ? new Point(-1, -1) : SampleData.PointList[index];
            //通知DoublePointSplineControl重绘曲线
            RepaintCurveHandler?.Invoke();
        }

        //双击进入编辑模式
        private void FpGrid_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            // Double-click puts the current cell into edit mode, and committing that edit then
            // runs the CellEditEnding validation.
            dataGrid?.BeginEdit();
        }

        
    }
}
