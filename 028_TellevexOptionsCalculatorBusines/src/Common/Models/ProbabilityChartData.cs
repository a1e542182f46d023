using System;
using System.Collections.Generic;

namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// The data of the probability chart: the price history, the cones of one, two and three
    /// standard deviations (68.27, 95.45 and 99.73 %) above and below, the date and price ranges
    /// and the volatility the cones were computed with.
    /// </summary>
    public class ProbabilityChartData
    {
        public List<Ohlc> DataPointSeriesHistory { get; set; }

        public List<DataPoint> DataPointSeriesMaxPositiveProbability { get; set; }

        public List<DataPoint> DataPointSeriesMidPositiveProbability { get; set; }

        public List<DataPoint> DataPointSeriesMinPositiveProbability { get; set; }

        public List<DataPoint> DataPointSeriesMaxNegativeProbability { get; set; }

        public List<DataPoint> DataPointSeriesMidNegativeProbability { get; set; }

        public List<DataPoint> DataPointSeriesMinNegativeProbability { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

        /// <summary>Gets or sets the last trade price of the underlying.</summary>
        public double Current { get; set; }

        public double MaxPrice { get; set; }

        public double MinPrice { get; set; }

        public double Volatility { get; set; }

        public double BaseVolatility { get; set; }

        public double PercentageChangeInVolatility { get; set; }

        /// <summary>Gets or sets the historical volatility period, in days.</summary>
        public uint VolatilityPeriod { get; set; }
    }
}
