/*
 * Turns a price series into annualised historical volatility. It first fills a private series of
 * one-bar log returns, then takes the sample standard deviation of a rolling period of those
 * returns. That result is scaled by the square root of barsPerYear and by 100. Series puts both
 * period and barsPerYear in the cache key; only the period is kept as a property.
 */
using System;

namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Historical volatility in percent: the sample standard deviation of the log returns
    /// ln(source[bar] / source[bar - 1]) over the period, annualised by sqrt(barsPerYear).
    /// </summary>
    public class HV : SourceIndicator
    {
        public HV(DataSeries source, int period, int barsPerYear, string description)
            : base(source, description)
        {
            // A sample standard deviation divides by period - 1, so a period of 1 would leave
            // nothing to divide by.
            if (period < 2)
            {
                throw new ArgumentOutOfRangeException("period", period, "Historical volatility needs a period of at least 2.");
            }
            IndicatorMath.CheckPeriod(barsPerYear, "barsPerYear");
            this.Period = period;
            var returns = new DataSeries(source, string.Empty);
            for (int bar = source.FirstValidBar + 1; bar < source.Count; bar++)
            {
                // If the price on either side is not positive, the log is undefined, so that
                // return is taken as 0.0.
                returns[bar] = source[bar] > 0.0 && source[bar - 1] > 0.0 ? Math.Log(source[bar] / source[bar - 1]) : 0.0;
            }
            returns.FirstValidBar = source.FirstValidBar + 1;
            // If the source is valid from bar 0 and period is 20, returns start at bar 1 and the
            // first volatility value is at bar 20.
            FirstValidBar = returns.FirstValidBar + period - 1;
            // With 252 bars per year this is about 15.87 * 100 = 1587.45.
            double annualise = Math.Sqrt(barsPerYear) * 100.0;
            for (int bar = FirstValidBar; bar < source.Count; bar++)
            {
                this[bar] = StdDev.Calculate(returns, bar, period, StdDevCalculationType.Sample) * annualise;
            }
        }

        public int Period { get; private set; }

        public static HV Series(DataSeries source, int period, int barsPerYear)
        {
            IndicatorMath.CheckSource(source, "source");
            string description = "HV(" + source.Description + "," + period + "," + barsPerYear + ")";
            return IndicatorMath.Cached(source.Bars, description, "HV" + IndicatorMath.Id(source) + "," + period + "," + barsPerYear,
                                        () => new HV(source, period, barsPerYear, description));
        }
    }
}
