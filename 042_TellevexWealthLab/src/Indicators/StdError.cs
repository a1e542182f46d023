/*
 * At each bar, measures how far the last period values lie from the straight line that
 * LinearReg.Fit fits to them. The result is the root of the summed squared residuals divided by
 * period - 2.
 */
using System;

namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Standard error of the linear regression over the last period values:
    /// sqrt(sum of squared residuals / (period - 2)).
    /// </summary>
    public class StdError : SourceIndicator
    {
        public StdError(DataSeries source, int period, string description)
            : base(source, description)
        {
            // Period is checked here rather than with CheckPeriod, because the divisor period - 2
            // needs a period of at least 3 to stay positive.
            if (period < 3)
            {
                throw new ArgumentOutOfRangeException("period", period, "The standard error needs a period of at least 3.");
            }
            this.Period = period;
            FirstValidBar = source.FirstValidBar + period - 1;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                double slope, intercept;
                LinearReg.Fit(source, bar, period, out slope, out intercept);
                double squares = 0.0;
                // x runs from 0 to period - 1. x = 0 is the oldest bar of the window (bar - period
                // + 1), x = period - 1 is the current bar, and the fitted value at x is intercept
                // + slope * x.
                for (int x = 0; x < period; x++)
                {
                    double residual = source[bar - period + 1 + x] - (intercept + slope * x);
                    squares += residual * residual;
                }
                this[bar] = Math.Sqrt(squares / (period - 2));
            }
        }

        public int Period { get; private set; }

        public static StdError Series(DataSeries source, int period)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "StdError(" + source.Description + "," + period + ")";
            return IndicatorMath.Cached(source.Bars, description, "StdError" + IndicatorMath.Id(source) + "," + period,
                                        () => new StdError(source, period, description));
        }
    }
}
