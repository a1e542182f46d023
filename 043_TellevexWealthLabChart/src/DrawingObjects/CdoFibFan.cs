/*
 * Draws a Fibonacci fan. For each retracement level it draws a line from the left handle through
 * the right handle's bar at that fraction of the price span, extended and clipped to the last
 * visible bar. A percentage label is placed at the right handle.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    using Tellevex.WealthLab.Chart.UserControls;
    using System;
    using System.Windows.Controls;
    using System.Windows.Shapes;

    public class CdoFibFan : CdoFibRetracement
    {
        public CdoFibFan(ChartPane pane, DateTime startPointTime, double startPointValue, DateTime endPointTime, double endPointValue) : base(pane, startPointTime, startPointValue, endPointTime, endPointValue)
        {
            this.IsDisplayValue = true;
        }

        protected override void UpdateFibonacciElements(int endBar)
        {
            double intercept = 0.0;
            // Levels are measured back from the right handle toward the left: downward when the
            // right handle is higher, upward otherwise. Example: a right handle at 150 above the
            // left, with a span of 50 and a level of 38.2, gives 150 − 50 × 0.382 = 130.9.
            bool rightIsHigher = this.RightHandle.Value > this.LeftHandle.Value;
            double priceSpan = Math.Abs(this.BaseHandle.Value - this.EndHandle.Value);
            if ((priceSpan != 0.0) && !double.IsNaN(priceSpan))
            {
                for (int i = 0; i < base.RetracementLevels.Count; i++)
                {
                    double levelFraction = base.RetracementLevels[i] / 100.0;
                    if (rightIsHigher)
                    {
                        intercept = this.RightHandle.Value - (priceSpan * levelFraction);
                    }
                    else
                    {
                        intercept = (priceSpan * levelFraction) + this.RightHandle.Value;
                    }
                    double levelValue = intercept;
                    // Replaces the level price with CalculateYIntercept's result at EndBar; the
                    // level price itself is kept in levelValue for the label.
                    intercept = this.CalculateYIntercept(this.LeftHandle.Bar, this.LeftHandle.Value, this.RightHandle.Bar, intercept, this.ChartHost.EndBar);
                    // A NaN result stops the loop, leaving the remaining lines and labels as they
                    // were.
                    if (double.IsNaN(intercept))
                    {
                        break;
                    }
                    int startBar = this.LeftHandle.Bar;
                    double startValue = this.LeftHandle.Value;
                    int endpointBar = this.ChartHost.EndBar;
                    base.ClipLinePoints(ref startBar, ref startValue, ref endpointBar, ref intercept);
                    // RetracementElements entries are cast to Line, so they must be Lines for this
                    // fan.
                    Line line = (Line) base.RetracementElements[i];
                    line.X1 = this.ChartHost.ConvertBarToX(startBar);
                    line.Y1 = base.Pane.ConvertValueToY(startValue);
                    line.X2 = this.ChartHost.ConvertBarToX(endpointBar);
                    line.Y2 = base.Pane.ConvertValueToY(intercept);
                    double x = this.RightHandle.X;
                    // Labels go at the right handle's X and the level's price, formatted with one
                    // decimal, e.g. "61.8%". They are blanked while that X is negative.
                    if (x >= 0.0)
                    {
                        Canvas.SetLeft(base.RetracementLabels[i], x);
                        Canvas.SetTop(base.RetracementLabels[i], base.Pane.ConvertValueToY(levelValue));
                        base.RetracementLabels[i].Text = base.RetracementLevels[i].ToString("N1") + "%";
                    }
                    else
                    {
                        base.RetracementLabels[i].Text = string.Empty;
                    }
                }
            }
        }
    }
}
