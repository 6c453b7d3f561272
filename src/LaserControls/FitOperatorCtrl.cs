/*
 * Two buttons nudge the selected point of the host-supplied SampleData by one Y unit. An accepted
 * step replaces the point and raises RepaintCurveHandler so the host can redraw; a rejected step
 * changes nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LaserControls
{
    /// <summary>
    /// 插值点微调控件：选中插值点的 Y 值加 1 或减 1
    /// </summary>
    public class FitOperatorCtrl : UserControl
    {
        /// <summary>
        /// 通知重绘曲线
        /// </summary>
        public event Action RepaintCurveHandler;

        public FitOperatorCtrl()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var upButton = new Button { Content = "上调", Margin = new Thickness(2) };
            upButton.Click += (sender, e) => MoveSelectedPoint(1);
            var downButton = new Button { Content = "下调", Margin = new Thickness(2) };
            downButton.Click += (sender, e) => MoveSelectedPoint(-1);
            panel.Children.Add(upButton);
            panel.Children.Add(downButton);
            Content = panel;
        }

        public SampleData SampleData { get; set; }

        /// <summary>
        /// Moves the selected point's Y by step, kept within 0-100 and between its neighbours' Y,
        /// the rule FitGrid applies to Y edits.
        /// </summary>
        private void MoveSelectedPoint(int step)
        {
            if (SampleData == null)
            {
                return;
            }
            // IndexOf finds the first point equal by value to SelectedPoint; -1 (no selection or
            // no match) makes both buttons do nothing.
            int index = SampleData.PointList.IndexOf(SampleData.SelectedPoint);
            if (index < 0)
            {
                return;
            }
            Point point = SampleData.PointList[index];
            // For example, a point at Y 30 between neighbours at 30 and 31 may step up to 31, but
            // stepping down to 29 is rejected.
            double yMin = index == 0 ? 0 : SampleData.PointList[index - 1].Y;
            double yMax = index == SampleData.PointList.Count - 1 ? 100 : SampleData.PointList[index + 1].Y;
            double y = point.Y + step;
            if (y < yMin || y > yMax)
            {
                return;
            }
            var newPoint = new Point(point.X, y);
            // Point is a struct, so a new value replaces the list entry, raising
            // CollectionChanged. SelectedPoint is moved to that value so the selection still
            // matches.
            SampleData.PointList[index] = newPoint;
            SampleData.SelectedPoint = newPoint;
            RepaintCurveHandler?.Invoke();
        }
    }
}
