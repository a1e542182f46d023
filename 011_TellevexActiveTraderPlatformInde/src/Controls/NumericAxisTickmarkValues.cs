using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Infragistics.Controls.Charts;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Class that calculates ticks for the xamDataChart's <see cref="NumericYAxis">Ticks</see>
    /// </summary>
    public sealed class NumericAxisTickmarkValues : TickmarkValues
    {
        private const int PrecisionExtendedWindowWidth = 800;
        private double _first;
        private double _last;
        private Rect _viewport;

        /// <summary>
        /// Initialize the provider for rendering.
        /// </summary>
        /// <param name="initializationParameters">The initialization parameters</param>
        public override void Initialize(TickmarkValuesInitializationParameters initializationParameters)
        {
            base.Initialize(initializationParameters);
            this._first = initializationParameters.VisibleMinimum;
            this._last = initializationParameters.VisibleMaximum;
            this._viewport = initializationParameters.Viewport;
        }

        /// <summary>
        /// The physical orientation of the axis. As a result, this also 
        /// gives the orientation of the ticks that will be generated (direction of subdivision).
        /// </summary>
        public AxisOrientation Orientation { get; set; }

        private double _desiredLineInterval;

        /// <summary>
        /// The distance (in pixels) between tick marks that the axis would like to 
        /// have as the chart is rendered. 
        /// </summary>
        public double DesiredLineInterval
        {
            get { return this._desiredLineInterval; }

            set
            {
                // The check looks at the stored value, not the new one, so a negative value can be
                // stored once the old value is zero or more.
                if (this._desiredLineInterval < 0)
                {
                    throw new ArgumentException("value cannot be less than 0");
                }
                this._desiredLineInterval = value;
            }
        }

        /// <summary>
        /// Return the values of the major tickmarks.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<double> MajorValues()
        {
            var viewportLength = this.Orientation == AxisOrientation.Horizontal ? this._viewport.Width : this._viewport.Height;
            var increment = CalculateIncrement(this._first, this._last, viewportLength);
            var precision = 2;
            if (increment < 0.01)
            {
                precision = 3;
                // The extra digit of precision depends on the viewport width even when the axis is
                // vertical.
                if (this._viewport.Width > PrecisionExtendedWindowWidth && increment < 0.001)
                {
                    precision += 1;
                    var sb = new StringBuilder(increment.ToString());
                    // Index 4 of the increment's default string must exist; a short text such as
                    // "1E-05" has it, but a shorter one would throw.
                    if (sb[4] == '0')
                    {
                        increment += 0.0001;
                    }
                }
            }
            // A zero increment, from an empty range or viewport, yields no ticks at all.
            if (increment > double.Epsilon)
            {
                // Ticks start one increment above the floor multiple of the first visible value
                // and stop strictly below the last, so neither edge gets a tick even when it is an
                // exact multiple.
                var firstMultiple = (Math.Floor(this._first / increment) + 0) * increment;
                var tick = firstMultiple + increment;
                while (tick < this._last)
                {
                    var val = Math.Round(tick, precision);
                    yield return val;
                    tick += increment;
                }
            }
        }

        /// <summary>
        /// Return the values of the minor tickmarks.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<double> MinorValues()
        {
            return MajorValues();
        }

        /// <summary>
        /// Based on desired line interval this method calculate what increment between ticks should be.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="viewportLength"></param>
        /// <returns></returns>
        public double CalculateIncrement(double min, double max, double viewportLength)
        {
            double[] intervals = { 2, 2.5, 5, 10 };
            Func<double, double> getExponent = num => Math.Floor(Math.Log10(Math.Abs(num)));
            Func<double, double, double> getCoeff = (num, exp) => num / Math.Pow(10, exp);

            max = Math.Max(min, max);
            var height = Math.Abs(max - min);
            if (double.IsInfinity(height) || viewportLength < double.Epsilon || height < double.Epsilon)
            {
                return 0;
            }

            // Example: range 10 over 400 pixels with DesiredLineInterval 50 gives 1.25; exponent
            // 0, coefficient 1.25, the first step not below it is 2, so the increment is 2.
            var approx = height * DesiredLineInterval / viewportLength;
            var expo = getExponent(approx);
            var coefficient = getCoeff(approx, expo);
            // The coefficient always lies in [1, 10), so some step of 2, 2.5, 5 or 10 always
            // matches; a coefficient up to 2 still rounds up to 2, never down to 1.
            var result = intervals.FirstOrDefault(x => x >= coefficient) * Math.Pow(10, expo);
            return result;
        }
    }
}
