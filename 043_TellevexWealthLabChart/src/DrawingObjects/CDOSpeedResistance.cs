/*
 * Draws speed resistance lines: three lines from the left handle to the X of the last visible bar.
 * One line passes through the right handle. The other two pass through the right handle's bar at
 * one third and two thirds of the price span above the lower handle value. Update recomputes them
 * when the later handle's bar is valid and not past EndBar.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    using Tellevex.WealthLab.Chart.Models;
    using Tellevex.WealthLab.Chart.UserControls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;

    public class CDOSpeedResistance : CdoLineBased
    {
        private System.Windows.Shapes.Line lowerLine;
        private System.Windows.Shapes.Line mainLine;
        private System.Windows.Shapes.Line middleLine;

        public CDOSpeedResistance(ChartPane pane, DateTime startPointTime, double startPointValue, DateTime endPointTime, double endPointValue) : base(pane, startPointTime, startPointValue, endPointTime, endPointValue)
        {
        }

        /// <summary>
        /// Each extra line copies the main line's stroke, is 1 px thick and sits at Z index 1000.
        /// </summary>
        private System.Windows.Shapes.Line AddLineToPane()
        {
            System.Windows.Shapes.Line element = new System.Windows.Shapes.Line {
                Stroke = base.Line.Stroke,
                StrokeThickness = 1.0
            };
            Panel.SetZIndex(element, 0x3e8);
            base.Pane.AddElement(element);
            return element;
        }

        protected override void RenderDrawingObject(int startBar, int endBar, ChartPane pane)
        {
            // The main line is created and styled first because AddLineToPane copies its Stroke.
            // Update runs after the three speed lines exist but before base.Line is added to the
            // pane.
            this.Line = new System.Windows.Shapes.Line();
            base.ApplyLineStyle(this.Line);
            this.mainLine = this.AddLineToPane();
            this.middleLine = this.AddLineToPane();
            this.lowerLine = this.AddLineToPane();
            base.ApplyLineStyle(this.Line);
            this.Update();
            Panel.SetZIndex(this.Line, 0x3e8);
            pane.AddElement(this.Line);
        }

        /// <summary>
        /// No second X is taken: every line ends at EndBar's X. A NaN y2 leaves the line unchanged.
        /// </summary>
        private void SetLinePoints(System.Windows.Shapes.Line ln, double x1, double y1, double y2)
        {
            if (!double.IsNaN(y2))
            {
                ln.X1 = x1;
                ln.Y1 = y1;
                // X2 is the EndBar converted to a screen X with ConvertBarToX.
                ln.X2 = this.ChartHost.ConvertBarToX(this.ChartHost.EndBar);
                ln.Y2 = y2;
            }
        }

        public override void Update()
        {
            base.Update();
            int bar = (this.BaseHandle.Date > this.EndHandle.Date) ? this.BaseHandle.Bar : this.EndHandle.Bar;
            if (bar != -1)
            {
                if (this.ChartHost.EndBar >= bar)
                {
                    this.UpdateSpeedResistElements(bar);
                }
            }
        }

        protected void UpdateSpeedResistElements(int endBar)
        {
            double priceSpan = Math.Abs(this.BaseHandle.Value - this.EndHandle.Value);
            // Skipped when the two handles' prices are equal or NaN, so a zero level step is never
            // drawn.
            if ((priceSpan != 0.0) && !double.IsNaN(priceSpan))
            {
                double x1 = this.LeftHandle.X;
                double y1 = this.LeftHandle.Y;
                double x2 = this.RightHandle.X;
                double y2 = this.RightHandle.Y;
                // Extends the handle-to-handle line to EndBar's X to form the main line.
                y2 = this.CalculateYIntercept(x1, y1, x2, y2, this.ChartHost.ConvertBarToX(this.ChartHost.EndBar));
                this.SetLinePoints(this.mainLine, x1, y1, y2);
                double rightValue = this.RightHandle.Value;
                double leftValue = this.LeftHandle.Value;
                // Levels count up from the lower of the two handle values, whatever the line's
                // direction. Example: values 120 and 90 give a step of 10 and levels at 100 and
                // 110.
                double levelValue = (leftValue > rightValue) ? rightValue : leftValue;
                double levelStep = Math.Abs(rightValue - leftValue) / 3.0;
                levelValue += levelStep;
                y2 = base.Pane.ConvertValueToY(levelValue);
                // Each level is turned into a Y at the right handle's X, then extended from the
                // left handle to EndBar's X.
                y2 = this.CalculateYIntercept(x1, y1, x2, y2, this.ChartHost.ConvertBarToX(this.ChartHost.EndBar));
                this.SetLinePoints(this.middleLine, x1, y1, y2);
                levelValue += levelStep;
                y2 = base.Pane.ConvertValueToY(levelValue);
                y2 = this.CalculateYIntercept(x1, y1, x2, y2, this.ChartHost.ConvertBarToX(this.ChartHost.EndBar));
                this.SetLinePoints(this.lowerLine, x1, y1, y2);
            }
        }
    }
}
