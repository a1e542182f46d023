/*
 * Draws a linear regression line over closing prices between the two handles. Update feeds each
 * bar's close in that range to LinearRegression and moves both handles onto the predicted values
 * at the ends. It then draws the line between them, extended left to X 0 and right to the last
 * visible bar when those options are set.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    using Tellevex.WealthLab.Chart.Models;
    using Tellevex.WealthLab.Chart.UserControls;
    using System;
    using System.Windows.Shapes;

    public class CDOLinearRegression : CdoLineBased
    {
        private LinearRegression _linearReg;

        public CDOLinearRegression(ChartPane pane, DateTime startPointTime, double startPointValue, DateTime endPointTime, double endPointValue) : base(pane, startPointTime, startPointValue, endPointTime, endPointValue)
        {
            this._linearReg = new LinearRegression();
        }

        public override void Update()
        {
            // Uses the bar of whichever handle has the later date. Nothing is drawn if that bar is
            // -1 or lies past ChartHost.EndBar.
            int bar = (this.BaseHandle.Date > this.EndHandle.Date) ? this.BaseHandle.Bar : this.EndHandle.Bar;
            if (bar != -1)
            {
                if (this.ChartHost.EndBar >= bar)
                {
                    // Calls Init, then one Add per bar from LeftHandle.Bar to RightHandle.Bar
                    // inclusive, then Complete, before PredictY is used.
                    this._linearReg.Init();
                    int leftBar = this.LeftHandle.Bar;
                    int rightBar = this.RightHandle.Bar;
                    for (int i = leftBar; i <= rightBar; i++)
                    {
                        this._linearReg.Add((double) i, this.Bars.Close[i]);
                    }
                    this._linearReg.Complete();
                    double leftValue = this._linearReg.PredictY((double) leftBar);
                    double rightValue = this._linearReg.PredictY((double) rightBar);
                    // A NaN prediction leaves the handle at its previous value.
                    if (!double.IsNaN(leftValue))
                    {
                        this.LeftHandle.Value = leftValue;
                    }
                    if (!double.IsNaN(rightValue))
                    {
                        this.RightHandle.Value = rightValue;
                    }
                    double x1 = this.LeftHandle.X;
                    double y1 = this.LeftHandle.Y;
                    double x2 = this.RightHandle.X;
                    double y2 = this.RightHandle.Y;
                    this.ExtendLines(ref x1, ref y1, ref x2, ref y2);
                    this.SetLinePoints(base.Line, x1, y1, x2, y2);
                    if (base.HoverEffectVisible)
                    {
                        base.CreateHoverLine();
                    }
                    base.UpdateHoverLine();
                }
            }
        }

        /// <summary>
        /// The left extension runs first, so the right extension starts from the already extended
        /// left point. If either resulting Y equals -2147483648, both points fall back to the
        /// unextended handle coordinates.
        /// </summary>
        private void ExtendLines(ref double x1, ref double y1, ref double x2, ref double y2)
        {
            if (base.ExtendLeft)
            {
                y1 = this.CalculateYIntercept(x1, y1, x2, y2, 0.0);
                x1 = 0.0;
            }
            if (base.ExtendRight)
            {
                double endX = this.ChartHost.ConvertBarToX(this.ChartHost.EndBar);
                y2 = this.CalculateYIntercept(x1, y1, x2, y2, endX);
                x2 = endX;
            }
            if ((y1 == -2.147483648E+09) || (y2 == -2.147483648E+09))
            {
                x1 = this.LeftHandle.X;
                y1 = this.LeftHandle.Y;
                x2 = this.RightHandle.X;
                y2 = this.RightHandle.Y;
            }
        }

        /// <summary>
        /// A NaN y2 leaves the line at its previous position.
        /// </summary>
        private void SetLinePoints(System.Windows.Shapes.Line ln, double x1, double y1, double x2, double y2)
        {
            if (!double.IsNaN(y2))
            {
                ln.X1 = x1;
                ln.Y1 = y1;
                ln.X2 = x2;
                ln.Y2 = y2;
            }
        }
    }
}
