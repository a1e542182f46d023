using System;

namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// The input values of a service call; each service formats the ones it sends into its query.
    /// </summary>
    public class Parameters
    {
        public string Symbols { get; set; }

        /// <summary>Gets or sets the symbol type: "S" for a stock, "I" for an index.</summary>
        public string SymbolTypes { get; set; }

        public string ChartTypes { get; set; }

        public string ChartSeriesType { get; set; }

        /// <summary>Gets or sets the series values, ";" between them: the target prices, or the cone percentages.</summary>
        public string ChartSeriesValues { get; set; }

        /// <summary>Gets or sets the change of volatility as a fraction (0.1 for +10 %).</summary>
        public double VolatilityChange { get; set; }

        /// <summary>Gets or sets a custom volatility, or an empty text for the historical one.</summary>
        public string Volatility { get; set; }

        public string HvPeriod { get; set; }

        public int Days { get; set; }

        public int DaysIncrement { get; set; }

        public DateTime DaysStart { get; set; }

        public bool IsOptionable { get; set; }

        public string QuantityForAnalytics { get; set; }

        public string InvestedForAnalytics { get; set; }

        public string CalcTypeForAnalytics { get; set; }

        public string EvalDateForAnalytics { get; set; }

        public string UlPricesForAnalytics { get; set; }

        public string VolatilitiesForAnalytics { get; set; }
    }
}
