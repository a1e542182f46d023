/*
 * Draws a full-width horizontal line at the base handle's price, with a margin label showing that
 * price. IsMouseOver does hit testing and hover, and Update redraws the line and refreshes the
 * label and the Y-axis labels.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    using Tellevex.WealthLab.Chart.Models;
    using Tellevex.WealthLab.Chart.UserControls;
    using System;
    using System.Windows.Media;

    public class CDOHorizontalLine : CdoLineBased
    {
        private MarginLabel _ml;

        public CDOHorizontalLine(ChartPane pane, DateTime startPointTime, double value) : base(pane, startPointTime, value)
        {
            this.BaseHandle.HandleType = Tellevex.WealthLab.Chart.Enums.HandleType.Mover;
        }

        public override string Persist()
        {
            return HelperBase.Tokenize(new object[] { base.Color, base.LineWidth, base.LineStyle, this.BaseHandle.Date, this.BaseHandle.BaseValue });
        }

        public override bool IsMouseOver(double x, double y, int bar)
        {
            // The hit band is shifted by 4 px: with the handle at Y 100, a mouse Y from 100 to 108
            // counts as over.
            y -= 4.0;
            bool isOver = Math.Abs(y - this.BaseHandle.Y) <= 4.0;
            if (isOver)
            {
                DateTime time = this.ChartHost.XAxis.ConvertToDateTime(x);
                // Moves the handle along the line to the mouse's time so it shows under the
                // cursor. This is skipped when the axis returns DateTime.MinValue.
                if (time > DateTime.MinValue)
                {
                    this.BaseHandle.Date = time;
                    this.BaseHandle.IsVisible = true;
                    this.BaseHandle.Reposition();
                }
                base.CreateHoverLine();
                return isOver;
            }
            base.DestroyHoverLine();
            return isOver;
        }

        protected override void RenderDrawingObject(int startBar, int endBar, ChartPane pane)
        {
            base.RenderDrawingObject(startBar, endBar, pane);
            this._ml = pane.AddMarginLabel(this.BaseHandle.Value, new SolidColorBrush(base.Color));
        }

        public override void Update()
        {
            double x1 = 0.0;
            // The line spans from X 0 to the X-axis width, so it covers the whole plot whatever
            // its date.
            double width = base.Pane.Chart.XAxis.Width;
            double y = base.Pane.ConvertValueToY(this.BaseHandle.Value);
            base.Line.X1 = x1;
            base.Line.Y1 = y;
            base.Line.X2 = width;
            base.Line.Y2 = y;
            if (base.HoverEffectVisible)
            {
                base.CreateHoverLine();
            }
            base.UpdateHoverLine();
            // The label exists only after RenderDrawingObject. The grid lines and axis labels are
            // replotted after its value changes.
            if (this._ml != null)
            {
                this._ml.Value = this.BaseHandle.Value;
                base.Pane.PlotHorizontalGridLinesAndYAxisLabels();
            }
        }
    }
}
