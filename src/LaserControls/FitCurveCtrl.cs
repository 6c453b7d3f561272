/*
 * Draws a mapping curve inside a framed 0-100 box, with screen Y flipped. Straight segments join
 * the X-sorted points when FitMethod is Linear. Any other method uses the least-squares quadratic
 * from QuadraticFit, falling back to segments when that fit is undetermined. The points are drawn
 * over the curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LaserControls
{
    /// <summary>
    /// 映射曲线显示控件：0-100 的坐标框、插值点（选中点标红）和拟合曲线
    /// </summary>
    public class FitCurveCtrl : FrameworkElement
    {
        public static readonly DependencyProperty SampleDataProperty = DependencyProperty.Register("SampleData", typeof(SampleData), typeof(FitCurveCtrl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public FitCurveCtrl()
        {
            MinWidth = 150;
            MinHeight = 150;
        }

        public SampleData SampleData
        {
            get { return (SampleData)GetValue(SampleDataProperty); }
            set { SetValue(SampleDataProperty, value); }
        }

        /// <summary>
        /// 重绘曲线
        /// </summary>
        public void StrikeRender()
        {
            // Needed after in-place edits to the same SampleData, because AffectsRender only
            // reacts when a different object is assigned.
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double width = ActualWidth;
            double height = ActualHeight;
            drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.Gray, 1), new Rect(0, 0, width, height));
            // With no data or no points, only the white frame is drawn.
            if (SampleData == null || SampleData.PointList.Count == 0)
            {
                return;
            }
            // Example: on a 200x100 control, (50, 30) maps to (100, 70), because screen Y grows
            // downward.
            Point ToScreen(double x, double y) => new Point(x / 100 * width, height - y / 100 * height);
            var points = SampleData.PointList.OrderBy(p => p.X).ToList();
            var curvePen = new Pen(Brushes.Blue, 1.5);
            double[] coefficients = SampleData.FitMethod == FitMethod.Linear ? null : QuadraticFit(points);
            if (coefficients == null)
            {
                for (int i = 1; i < points.Count; i++)
                {
                    drawingContext.DrawLine(curvePen, ToScreen(points[i - 1].X, points[i - 1].Y), ToScreen(points[i].X, points[i].Y));
                }
            }
            else
            {
                //二次拟合：y = a + b*x + c*x^2，在首末点之间逐点绘制
                double Fit(double x) => coefficients[0] + coefficients[1] * x + coefficients[2] * x * x;
                double first = points[0].X;
                double last = points[points.Count - 1].X;
                // Steps one X unit at a time, and Math.Min clips the last step onto the final
                // point. For example, first 0.5 and last 3 give the segments 0.5-1.5, 1.5-2.5 and
                // 2.5-3.
                for (double x = first; x < last; x += 1)
                {
                    double next = Math.Min(x + 1, last);
                    drawingContext.DrawLine(curvePen, ToScreen(x, Fit(x)), ToScreen(next, Fit(next)));
                }
            }
            foreach (var point in points)
            {
                // The selection is matched by coordinate equality, so any point with the same X
                // and Y as SelectedPoint is drawn red.
                drawingContext.DrawEllipse(point == SampleData.SelectedPoint ? Brushes.Red : Brushes.Blue, null, ToScreen(point.X, point.Y), 3, 3);
            }
        }

        /// <summary>
        /// Least-squares quadratic through the points, as {a, b, c}; null when fewer than three
        /// distinct X values leave it undetermined.
        /// </summary>
        private static double[] QuadraticFit(List<Point> points)
        {
            // Fewer than three distinct X values make the normal-equation matrix singular, so the
            // caller draws straight segments instead.
            if (points.Select(p => p.X).Distinct().Count() < 3)
            {
                return null;
            }
            // Normal equations: sums of x^k (k = 0..4) and of y*x^k (k = 0..2).
            var sx = new double[5];
            var sy = new double[3];
            foreach (var p in points)
            {
                double power = 1;
                // power runs through 1, x, x², x³, x⁴. For the point (2, 5) it adds 1, 2, 4, 8, 16
                // to sx and 5, 10, 20 to sy.
                for (int k = 0; k < 5; k++)
                {
                    sx[k] += power;
                    if (k < 3)
                    {
                        sy[k] += p.Y * power;
                    }
                    power *= p.X;
                }
            }
            double[,] m = { { sx[0], sx[1], sx[2] }, { sx[1], sx[2], sx[3] }, { sx[2], sx[3], sx[4] } };
            double det = Determinant(m);
            var result = new double[3];
            // Cramer's rule: replacing column j of a clone of m with sy and dividing by det gives
            // a, b, then c, while m stays intact.
            for (int column = 0; column < 3; column++)
            {
                var replaced = (double[,])m.Clone();
                for (int row = 0; row < 3; row++)
                {
                    replaced[row, column] = sy[row];
                }
                result[column] = Determinant(replaced) / det;
            }
            return result;
        }

        private static double Determinant(double[,] m)
        {
            return m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                 - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                 + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        }
    }
}
