/*
 * Tests SampleData, which holds a curve's points and fit method. It parses the "{{x,y},...}" text
 * that ToLuaString writes, falls back to the end points (0,0) and (100,100) when the text is
 * empty, and raises RepaintCurveHandler whenever a point is inserted or the fit method changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LaserControls;
using Xunit;

namespace LayerParamPlane.Tests
{
    public class SampleDataTests
    {
        [Fact]
        public void CurveTextAndFitMethodSurviveTheRoundTrip()
        {
            var points = new List<Point> { new Point(0, 0), new Point(12.5, 30), new Point(100, 100) };
            string text = points.ToLuaString();
            FitMethod fitMethod;
            // The fit method makes a round trip through its numeric "D" string, which
            // Enum.TryParse accepts.
            Assert.True(Enum.TryParse(FitMethod.Quadratic.ToString("D"), out fitMethod));

            var sampleData = new SampleData(text, fitMethod);

            // The text has no spaces, and 12.5 is written with a dot.
            Assert.Equal("{{0,0},{12.5,30},{100,100}}", text);
            Assert.Equal(points, sampleData.PointList.ToList());
            Assert.Equal(FitMethod.Quadratic, sampleData.FitMethod);
        }

        [Fact]
        public void EmptyTextGivesTheEndPointsAndNoSelection()
        {
            var sampleData = new SampleData("", FitMethod.Linear);

            Assert.Equal(new[] { new Point(0, 0), new Point(100, 100) }, sampleData.PointList);
            // (-1,-1) stands for no selected point.
            Assert.Equal(new Point(-1, -1), sampleData.SelectedPoint);
        }

        [Fact]
        public void PointAndFitMethodChangesAskForARepaint()
        {
            var sampleData = new SampleData("{{0,0},{100,100}}", FitMethod.Linear);
            int repaints = 0;
            sampleData.RepaintCurveHandler += () => repaints++;

            // Inserting into PointList fires exactly one repaint, and setting FitMethod fires
            // another.
            sampleData.PointList.Insert(1, new Point(50, 30));
            Assert.Equal(1, repaints);
            sampleData.FitMethod = FitMethod.Nonlinear;
            Assert.Equal(2, repaints);
        }
    }
}
