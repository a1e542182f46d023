/*
 * Draws a Gann fan: a vertical line at the base handle plus, for each time/price ratio, one line
 * rising and one falling from the base point to the last visible bar. The constructor seeds the
 * ratio list, and RenderDrawingObject creates two WPF lines per ratio. Update positions those
 * lines through PositionFanLine whenever the base bar is on screen. UpFan and DownFan hide either
 * half, and TimePriceRatio scales every price step. SaveParameters and RestoreParameters snapshot
 * the two fan flags alongside the base settings.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    using Tellevex.WealthLab.Chart.Models;
    using Tellevex.WealthLab.Chart.UserControls;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Shapes;

    public class CDOGannFan : CDOVerticalLine
    {
        /// <summary>
        /// Holds all the up lines first, then all the down lines: with nine ratios, indices 0 to 8
        /// are up lines and 9 to 17 are down lines.
        /// </summary>
        private readonly List<Line> _fanLines = new List<Line>();
        private readonly TimePriceRatios _ratios = new TimePriceRatios();
        private bool _downFan = true;
        private double _timePriceRatio = 1.0;
        private bool _upFan = true;

        public CDOGannFan(ChartPane pane, DateTime currentPointTime, double currentPointValue) : base(pane, currentPointTime, currentPointValue)
        {
            // The default ratios run from 8:1 down to 1:8, and each ratio gets one up line and one
            // down line.
            this._ratios.Add(new TimePriceRatio(8, 1));
            this._ratios.Add(new TimePriceRatio(4, 1));
            this._ratios.Add(new TimePriceRatio(3, 1));
            this._ratios.Add(new TimePriceRatio(2, 1));
            this._ratios.Add(new TimePriceRatio(1, 1));
            this._ratios.Add(new TimePriceRatio(1, 2));
            this._ratios.Add(new TimePriceRatio(1, 3));
            this._ratios.Add(new TimePriceRatio(1, 4));
            this._ratios.Add(new TimePriceRatio(1, 8));
        }

        private bool SavedDownFan { get; set; }

        private bool SavedUpFan { get; set; }

        public bool DownFan
        {
            get => 
                this._downFan;
            set => 
                this._downFan = value;
        }

        public TimePriceRatios Ratios
        {
            get => 
                this._ratios;
            set
            {
                // Replaces the contents rather than the list reference, so the readonly field
                // keeps pointing at the same list.
                this._ratios.Clear();
                this._ratios.AddRange(value);
            }
        }

        public double TimePriceRatio
        {
            get => 
                this._timePriceRatio;
            set => 
                this._timePriceRatio = value;
        }

        public bool UpFan
        {
            get => 
                this._upFan;
            set => 
                this._upFan = value;
        }

        /// <summary>
        /// Token order is line style first, then the base point, the snap flag, the ratios' own
        /// serialized form, both fan flags and finally the time/price ratio.
        /// </summary>
        public override string Persist() => 
            HelperBase.Tokenize(new object[] { base.Color, base.LineWidth, base.LineStyle, this.BaseHandle.Date, this.BaseHandle.BaseValue, this.SnapToPrice, this.Ratios.Persist(), this.UpFan, this.DownFan, this.TimePriceRatio });

        /// <summary>
        /// Positions up line n and its mirror down line at n plus the ratio count. Both start at
        /// the base handle and end at the X of EndBar. The end Y comes from CalculateYIntercept,
        /// given the base point, a step point `time` bars later and `price` × TimePriceRatio higher
        /// (or lower for the down line), and EndBar. Example: a base at bar 100 and value 50, with
        /// Time 2, Price 1 and TimePriceRatio 1, gives step points (102, 51) up and (102, 49) down.
        /// Each line is added to the canvas only if it is not already there.
        /// </summary>
        private void PositionFanLine(int n, int time, int price)
        {
            double priceStep = price * this.TimePriceRatio;
            Line upLine = this._fanLines[n];
            upLine.Visibility = this.UpFan ? Visibility.Visible : Visibility.Collapsed;
            upLine.X1 = this.ChartHost.ConvertBarToX(this.BaseHandle.Bar);
            upLine.X2 = this.ChartHost.ConvertBarToX(this.ChartHost.EndBar);
            upLine.Y1 = this.BaseHandle.Y;
            double endBar = this.BaseHandle.Bar + time;
            double endPointValue = this.BaseHandle.Value + priceStep;
            double endBarValue = this.CalculateYIntercept((double) this.BaseHandle.Bar, this.BaseHandle.Value, endBar, endPointValue, (double) this.ChartHost.EndBar);
            upLine.Y2 = base.Pane.ConvertValueToY(endBarValue);
            if (!base.Pane.mainCanvas.Children.Contains(upLine))
            {
                base.Pane.mainCanvas.Children.Add(upLine);
            }
            Line downLine = this._fanLines[n + this._ratios.Count];
            downLine.Visibility = this.DownFan ? Visibility.Visible : Visibility.Collapsed;
            downLine.X1 = upLine.X1;
            downLine.Y1 = upLine.Y1;
            downLine.X2 = upLine.X2;
            endPointValue = this.BaseHandle.Value - priceStep;
            endBarValue = this.CalculateYIntercept((double) this.BaseHandle.Bar, this.BaseHandle.Value, endBar, endPointValue, (double) this.ChartHost.EndBar);
            downLine.Y2 = base.Pane.ConvertValueToY(endBarValue);
            if (!base.Pane.mainCanvas.Children.Contains(downLine))
            {
                base.Pane.mainCanvas.Children.Add(downLine);
            }
        }

        protected internal override void RestoreParameters()
        {
            base.RestoreParameters();
            this.UpFan = this.SavedUpFan;
            this.DownFan = this.SavedDownFan;
        }

        protected internal override void SaveParameters()
        {
            base.SaveParameters();
            this.SavedUpFan = this.UpFan;
            this.SavedDownFan = this.DownFan;
        }

        protected override void RenderDrawingObject(int startBar, int endBar, ChartPane pane)
        {
            // Creates one up line and one down line per ratio, each styled like the vertical line.
            base.RenderDrawingObject(startBar, endBar, pane);
            for (int i = 0; i < (this._ratios.Count * 2); i++)
            {
                Line fanLine = new Line();
                base.ApplyLineStyle(fanLine);
                pane.AddElement(fanLine);
                this._fanLines.Add(fanLine);
            }
        }

        public override void Update()
        {
            base.Update();
            // Nothing is positioned until RenderDrawingObject has created the lines. While the
            // base bar is outside StartBar..EndBar, the fan lines stay where they were.
            if (this._fanLines.Count != 0)
            {
                if ((this.BaseHandle.Bar >= this.ChartHost.StartBar) && (this.BaseHandle.Bar <= this.ChartHost.EndBar))
                {
                    int lineIndex = 0;
                    foreach (TimePriceRatio ratio in this._ratios)
                    {
                        this.PositionFanLine(lineIndex++, ratio.Time, ratio.Price);
                    }
                }
            }
        }
    }
}
