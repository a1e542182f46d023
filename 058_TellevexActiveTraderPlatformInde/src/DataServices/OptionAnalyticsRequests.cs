/*
 * Holds the requests of the option analytics data. OptionStatisticsRequest names the symbol whose
 * statistics are streamed. OptionAnalyticsProbabilityBarRequest turns an underlying security, an
 * optional volatility and period, up to two target prices and a start date into the argument
 * dictionary of a price-probability chart. ChartValueRequest carries series ids with an x value,
 * and ProbBarValueRequest carries price targets with an evaluation date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class OptionStatisticsRequest
    {
        public string Symbol { get; set; }        
    }


    public class OptionAnalyticsProbabilityBarRequest
    {
        private const string CHART_TYPE_PARAM = "CHTTYPE";
        private const string SYMBOL_PARAM = "SYM";
        private const string SYMBOL_TYPE_PARAM = "SYMTYPE";
        private const string OPTIONAL_PARAM = "OPTIONAL";
        private const string STOCK_TYPE = "S";
        private const string INDEX_TYPE = "I";
        public Security UnderlyingSecurity { get; set; }
        public double? Volatility { get; set; }
        public string VolatilityPeriod { get; set; }
        public double? Price1 { get; set; }
        public double? Price2 { get; set; }
        public DateTime ChartDate { get; set; }

        /// <summary>
        /// Sets the chart type, symbol and symbol type, and then one OPTIONAL query-string
        /// fragment. UnderlyingSecurity must be set, because its Symbol and Type are read.
        /// </summary>
        public Dictionary<string, object> GetArguments()
        {
            var parameters = new Dictionary<string, object>();
            var optionals = new System.Text.StringBuilder();

            parameters[CHART_TYPE_PARAM] = "PriceProbability,PriceProbability";
            parameters[SYMBOL_PARAM] = UnderlyingSecurity.Symbol;
            // Only SecurityType.Stock maps to "S"; any other type is sent as "I", not only an
            // index.
            parameters[SYMBOL_TYPE_PARAM] = UnderlyingSecurity.Type == SecurityType.Stock ? STOCK_TYPE : INDEX_TYPE;

            // The six fixed probability levels come first, and the target prices follow the comma.
            // For example, Price1 101.5 and Price2 110 give "...;99.73,101.5;110".
            optionals.Append(String.Format("&chartSeriesValues=-99.73;-95.45;-68.27;68.27;95.45;99.73,{0}", GetPrices()));
            optionals.Append("&chartSeriesType=Probability,Price");
            optionals.Append("&days=&daysIncrement=");
            // The year pattern "yyy" prints at least three digits, so a four-digit year comes out
            // whole.
            optionals.Append(String.Format("&daysStart={0}", ChartDate.ToString("MM/dd/yyy", System.Globalization.CultureInfo.InvariantCulture)));
            if (Volatility.HasValue)
            {
                // The volatility uses the invariant culture, so its decimal point is always '.'.
                optionals.Append(String.Format(System.Globalization.CultureInfo.InvariantCulture, "&volatility={0}", Volatility));
            }
            if (!String.IsNullOrEmpty(VolatilityPeriod))
            {
                optionals.Append(String.Format("&volatilityPeriod={0}", VolatilityPeriod));
            }
            optionals.Append("&extRsp=true");

            if (optionals.Length > 0)
            {
                parameters[OPTIONAL_PARAM] = optionals.ToString();
            }
            return parameters;
        }

        /// <summary>
        /// Joins whichever target prices are set with ';', in the invariant culture. With neither
        /// price set it sends "0.0".
        /// </summary>
        private String GetPrices()
        {
            if (Price1.HasValue && Price2.HasValue)
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0};{1}", Price1.Value, Price2.Value);
            }
            else if (Price1.HasValue)
            {
                return Price1.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (Price2.HasValue)
            {
                return Price2.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                return "0.0";
            }
        }
    }

    public class ChartValueRequest
    {
        public List<int> SeriesIds { get; set; }
        public double XValue { get; set; }
    }

    public class ProbBarValueRequest
    {
        public List<double> PriceTargets { get; set; }
        public DateTime EvalDate { get; set; }
    }
}
