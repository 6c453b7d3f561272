/*
 * Holds a curve's editable points and fit method, parsed from Lua-style text and written back with
 * ToLuaString. Any PointList change, through CollectionChanged, and any FitMethod assignment raise
 * RepaintCurveHandler, so views sharing one SampleData can redraw together. Changing SelectedPoint
 * raises nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace LaserControls
{
    /// <summary>
    /// 曲线拟合方式，以数值（ToString("D")）保存
    /// </summary>
    public enum FitMethod
    {
        Linear,
        Quadratic,
        Nonlinear
    }

    /// <summary>
    /// 映射曲线的插值点和拟合方式；X、Y 均为 0-100 的百分比
    /// </summary>
    public class SampleData
    {
        /// <summary>
        /// Each match captures the two numbers of one {x,y} pair. The loose character class also
        /// admits text like "1.2.3", which TryParse rejects, so that pair is skipped.
        /// </summary>
        private static readonly Regex PointPattern = new Regex(@"\{\s*([-+0-9.eE]+)\s*,\s*([-+0-9.eE]+)\s*\}");
        private FitMethod fitMethod;

        /// <summary>
        /// Reads the points from text such as "{{0,0},{50,30},{100,100}}"; text with no readable
        /// point gives the end points (0,0) and (100,100).
        /// </summary>
        public SampleData(string text, FitMethod fitMethod)
        {
            var points = new List<Point>();
            // Null text reads as empty and yields the two default points. The invariant culture
            // keeps '.' as the decimal point under any system locale.
            foreach (Match match in PointPattern.Matches(text ?? string.Empty))
            {
                double x, y;
                if (double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    && double.TryParse(match.Groups[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    points.Add(new Point(x, y));
                }
            }
            if (points.Count == 0)
            {
                points.Add(new Point(0, 0));
                points.Add(new Point(100, 100));
            }
            // Building the collection from the list raises no event, so construction triggers no
            // repaint.
            PointList = new ObservableCollection<Point>(points);
            PointList.CollectionChanged += (sender, e) => RepaintCurveHandler?.Invoke();
            this.fitMethod = fitMethod;
        }

        /// <summary>
        /// 插值点，按 X 升序
        /// </summary>
        public ObservableCollection<Point> PointList { get; }

        /// <summary>
        /// 选中的插值点；(-1,-1) 表示未选中
        /// </summary>
        public Point SelectedPoint { get; set; } = new Point(-1, -1);

        public FitMethod FitMethod
        {
            get { return fitMethod; }
            set
            {
                fitMethod = value;
                RepaintCurveHandler?.Invoke();
            }
        }

        /// <summary>
        /// 插值点或拟合方式改变时通知重绘曲线
        /// </summary>
        public event Action RepaintCurveHandler;
    }

    public static class SampleDataExtensions
    {
        /// <summary>
        /// 插值点转成 Lua 表格式的文本，如 "{{0,0},{50,30},{100,100}}"
        /// </summary>
        public static string ToLuaString(this List<Point> points)
        {
            // Doubled braces are literal, so (50, 30.5) becomes {50,30.5}. The invariant culture
            // keeps the text readable by the SampleData constructor.
            return "{" + string.Join(",", points.Select(p => string.Format(CultureInfo.InvariantCulture, "{{{0},{1}}}", p.X, p.Y))) + "}";
        }
    }
}
