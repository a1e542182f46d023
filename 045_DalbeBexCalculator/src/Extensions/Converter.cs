/*
 * Turns the text of XML attributes into the model's enums, numbers, dates and types, always under
 * a fixed US culture held in Globals so that parsing does not depend on the machine's locale. The
 * string-to-enum methods lower-case their input and fall back to Unknown for any unmatched code.
 * The number and date parsers fall back to 0, null or DateTime's default on missing or bad text.
 * ToValue lets a missing attribute flow through these chains as null, so
 * Attribute(...).ToValue().ToUSDouble() yields 0 instead of throwing. Dates can also be packed
 * into doubles as ticks, so they share numeric fields and points with plain numbers.
 */
using DalbeBex.Calculator.Model;
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace DalbeBex.Calculator.Extensions
{
    /// <summary>
    /// Holds the culture that every parser in Converter uses. The property is settable, so
    /// replacing it changes how every later number and date is read.
    /// </summary>
    public class Globals
    {
        static Globals()
        {
            USCulture = new CultureInfo("en-US");
        }
        public static CultureInfo USCulture { get; set; }
    }
    public static class Converter
    {
        /// <summary>
        /// Matches the lower-cased name, so "Delta" and "DELTA" both give Delta, and any other text
        /// gives Unknown. The input must not be null, since ToLower is called on it directly.
        /// </summary>
        public static eChartType ToChartType(this string type)
        {
            switch (type.ToLower())
            {
                case "theopl":
                    return eChartType.TheoPL;
                case "delta":
                    return eChartType.Delta;
                case "gamma":
                    return eChartType.Gamma;
                case "theta":
                    return eChartType.Theta;
                case "vega":
                    return eChartType.Vega;
                case "rho":
                    return eChartType.Rho;
                case "speed":
                    return eChartType.Speed;
                case "color":
                    return eChartType.Color;
                case "percentdelta":
                    return eChartType.PercentDelta;
                case "percentgamma":
                    return eChartType.PercentGamma;
                case "percenttheta":
                    return eChartType.PercentTheta;
                case "percentvega":
                    return eChartType.PercentVega;
                case "percentrho":
                    return eChartType.PercentRho;
                case "priceprobability":
                    return eChartType.PriceProbability;
                case "strategy":
                    return eChartType.Strategy;
                default:
                    return eChartType.Unknown;
            }
        }
        /// <summary>
        /// Maps one-letter codes: "o" to option, "s" to stock and "i" to index, with anything else
        /// giving Unknown. Null input is not checked before ToLower.
        /// </summary>
        internal static eSymbolType ToSymbolType(this string type)
        {
            switch (type.ToLower())
            {
                case "o":
                    return eSymbolType.Option;
                case "s":
                    return eSymbolType.Stock;
                case "i":
                    return eSymbolType.Index;
                default:
                    return eSymbolType.Unknown;
            }
        }
        /// <summary>
        /// "p" gives Put and "c" gives Call, in any casing, and every other code gives Unknown. The
        /// input must be non-null.
        /// </summary>
        internal static eContractType ToContractType(this string type)
        {
            switch (type.ToLower())
            {
                case "p":
                    return eContractType.Put;
                case "c":
                    return eContractType.Call;
                default:
                    return eContractType.Unknown;
            }
        }
        /// <summary>
        /// Maps one-letter codes to periods. Here "s" means SemiAnnual, unlike in ToSymbolType
        /// where it means stock.
        /// </summary>
        internal static eFrequencyType ToFrequencyType(this string type)
        {
            switch (type.ToLower())
            {
                case "d":
                    return eFrequencyType.Daily;
                case "w":
                    return eFrequencyType.Weekly;
                case "m":
                    return eFrequencyType.Monthly;
                case "q":
                    return eFrequencyType.Quarterly;
                case "s":
                    return eFrequencyType.SemiAnnual;
                case "a":
                    return eFrequencyType.Annual;
                default:
                    return eFrequencyType.Unknown;
            }
        }
        /// <summary>
        /// Unlike the other string-to-enum parsers, this one checks for null first and returns
        /// Unknown. It covers the chart names plus price, probability and date, which exist only as
        /// series types.
        /// </summary>
        internal static eSeriesType ToSeriesType(this string val)
        {
            if (val == null)
                return eSeriesType.Unknown;
            switch (val.ToLower())
            {
                case "theopl":
                    return eSeriesType.TheoPL;
                case "delta":
                    return eSeriesType.Delta;
                case "gamma":
                    return eSeriesType.Gamma;
                case "theta":
                    return eSeriesType.Theta;
                case "vega":
                    return eSeriesType.Vega;
                case "rho":
                    return eSeriesType.Rho;
                case "speed":
                    return eSeriesType.Speed;
                case "color":
                    return eSeriesType.Color;
                case "percentdelta":
                    return eSeriesType.PercentDelta;
                case "percentgamma":
                    return eSeriesType.PercentGamma;
                case "percenttheta":
                    return eSeriesType.PercentTheta;
                case "percentvega":
                    return eSeriesType.PercentVega;
                case "percentrho":
                    return eSeriesType.PercentRho;
                case "price":
                    return eSeriesType.Price;
                case "probability":
                    return eSeriesType.Probability;
                case "date":
                    return eSeriesType.Date;
                default:
                    return eSeriesType.Unknown;
            }
        }
        /// <summary>
        /// Expresses a period as a fraction of one year: daily is 1/365 ≈ 0.00274, weekly is 7/365
        /// ≈ 0.0192, monthly is 1/12, quarterly 0.25, semiannual 0.5 and annual 1.0, while Unknown
        /// gives 0.
        /// </summary>
        internal static double ToTime(this eFrequencyType type)
        {
            switch (type)
            {
                case eFrequencyType.Unknown:
                    return 0;
                case eFrequencyType.Daily:
                    return 1.0 / 365;
                case eFrequencyType.Weekly:
                    return 7.0 / 365;
                case eFrequencyType.Monthly:
                    return 1.0 / 12;
                case eFrequencyType.Quarterly:
                    return 3.0 / 12;
                case eFrequencyType.SemiAnnual:
                    return 6.0 / 12;
                case eFrequencyType.Annual:
                    return 12.0 / 12;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Returns 0 for null and for any text TryParse rejects, since TryParse sets its output to
        /// 0 on failure. NumberStyles.Any accepts group separators, signs and currency symbols, so
        /// "1,234.5" gives 1234.5.
        /// </summary>
        public static double ToUSDouble(this string val)
        {
            double value = 0;
            if (val != null)
            {
                double.TryParse(val, NumberStyles.Any, Globals.USCulture, out value);
            }
            return value;
        }
        /// <summary>
        /// Keeps a missing or unparsable value apart from a real 0 by returning null; TryParse
        /// returns false for null input.
        /// </summary>
        internal static double? ToUSNullableDouble(this string val)
        {
            double value;
            if (double.TryParse(val, NumberStyles.Any, Globals.USCulture, out value))
            {
                return value;
            }
            return null;
        }
        /// <summary>
        /// Only "date", in any casing, selects DateTime; null and every other value select double.
        /// </summary>
        internal static Type ToType(this string val)
        {
            if (val == null)
                return typeof(double);
            switch (val.ToLower())
            {
                case "date":
                    return typeof(DateTime);
                default:
                    return typeof(double);
            }
        }
        /// <summary>
        /// Acts as the null-safe bridge used before every parser here: a missing attribute gives
        /// null rather than a NullReferenceException.
        /// </summary>
        public static string ToValue(this XAttribute theAttribute)
        {
            if (theAttribute == null)
                return null;
            return theAttribute.Value;
        }
        /// <summary>
        /// Returns DateTime's default value, MinValue, when the text is null or is not a date in
        /// the US culture, because TryParse's result is ignored.
        /// </summary>
        public static DateTime ToUSDate(this string date)
        {
            DateTime value;
            DateTime.TryParse(date, Globals.USCulture, DateTimeStyles.None, out value);
            return value;
        }
        /// <summary>
        /// Maps by member name, not by numeric value. The two enums list PercentVega and
        /// PercentTheta in opposite order, so a plain cast would swap them. Probability, Price and
        /// Date have no chart of their own and give Unknown.
        /// </summary>
        internal static eChartType ToChartType(this eSeriesType seriesType)
        {
            switch (seriesType)
            {
                case eSeriesType.Unknown:
                    return eChartType.Unknown;
                case eSeriesType.TheoPL:
                    return eChartType.TheoPL;
                case eSeriesType.Delta:
                    return eChartType.Delta;
                case eSeriesType.Gamma:
                    return eChartType.Gamma;
                case eSeriesType.Theta:
                    return eChartType.Theta;
                case eSeriesType.Vega:
                    return eChartType.Vega;
                case eSeriesType.Rho:
                    return eChartType.Rho;
                case eSeriesType.Speed:
                    return eChartType.Speed;
                case eSeriesType.Color:
                    return eChartType.Color;
                case eSeriesType.Charm:
                    return eChartType.Charm;
                case eSeriesType.PercentDelta:
                    return eChartType.PercentDelta;
                case eSeriesType.PercentGamma:
                    return eChartType.PercentGamma;
                case eSeriesType.PercentVega:
                    return eChartType.PercentVega;
                case eSeriesType.PercentTheta:
                    return eChartType.PercentTheta;
                case eSeriesType.PercentRho:
                    return eChartType.PercentRho;
                case eSeriesType.Probability:
                    return eChartType.Unknown;
                case eSeriesType.Price:
                    return eChartType.Unknown;
                case eSeriesType.Date:
                    return eChartType.Unknown;
                default:
                    return eChartType.Unknown;
            }
        }
        /// <summary>
        /// Stores the date as its tick count so that it can sit in a double field next to plain
        /// numbers. FromDoubleDate reverses this by truncating back to long ticks.
        /// </summary>
        public static double ToDoubleDate(this DateTime date)
        {
            return date.Ticks;
        }
        public static DateTime FromDoubleDate(this double date)
        {
            return new DateTime((long)date);
        }
        /// <summary>
        /// Drops the time part and formats the result with the current culture's default pattern,
        /// so the string still includes a midnight time.
        /// </summary>
        internal static string ToShortDateString(this DateTime date)
        {
            return date.Date.ToString();
        }
    }
}
