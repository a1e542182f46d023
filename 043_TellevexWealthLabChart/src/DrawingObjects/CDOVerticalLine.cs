/*
 * Draws a vertical line through the full pane height at the base handle's bar. Hovering within 4
 * px moves the handle to the mouse's price and shows a hover line.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    using Tellevex.WealthLab.Chart.Models;
    using Tellevex.WealthLab.Chart.UserControls;
    using System;

    public class CDOVerticalLine : CdoLineBased
    {
        public CDOVerticalLine(ChartPane pane, DateTime currentPointTime, double value) : base(pane, currentPointTime, value)
        {
            this.BaseHandle.HandleType = Tellevex.WealthLab.Chart.Enums.HandleType.Mover;
        }

        public override string Persist()
        {
            return HelperBase.Tokenize(new object[] { base.Color, base.LineWidth, base.LineStyle, this.BaseHandle.Date, this.BaseHandle.BaseValue });
        }

        public override bool IsMouseOver(double x, double y, int bar)
        {
            // Example: a handle at X 200 catches a mouse X anywhere from 196 to 204.
            bool isOver = Math.Abs(x - this.BaseHandle.X) <= 4.0;
            if (isOver)
            {
                y = base.Pane.ConvertYToValue(y, false);
                // The handle moves only when the mouse is over a bar, that is, bar 0 or above.
                if (bar >= 0)
                {
                    this.BaseHandle.Value = y;
                    this.BaseHandle.IsVisible = true;
                    this.BaseHandle.Reposition();
                }
                base.CreateHoverLine();
                return isOver;
            }
            base.DestroyHoverLine();
            return isOver;
        }

        public override void Update()
        {
            double x1 = this.BaseHandle.X;
            double y = 0.0;
            // The line runs from Y 0 to the pane's ActualHeight, so it covers the pane whatever
            // the price scale.
            double actualHeight = base.Pane.ActualHeight;
            base.Line.X1 = x1;
            base.Line.Y1 = y;
            base.Line.X2 = x1;
            base.Line.Y2 = actualHeight;
            if (base.HoverEffectVisible)
            {
                base.CreateHoverLine();
            }
            base.UpdateHoverLine();
        }
    }
}
