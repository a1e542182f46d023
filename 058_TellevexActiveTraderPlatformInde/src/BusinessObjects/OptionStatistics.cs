/*
 * A plain settable container for one underlying's option statistics, plus a static helper that
 * turns two numbers into a display ratio.
 */
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The option statistics of one underlying from the LiveVol reply (OptionStatisticsParser):
    /// implied and historical volatilities, call and put volumes, open interest and premiums, the
    /// day's biggest trades and the named volume ratios.
    /// </summary>
    public class OptionStatistics
    {
        /// <summary>
        /// Anyone can set this. Nothing here ties the figures below to this symbol or checks their
        /// ranges.
        /// </summary>
        public string UnderlyingSymbol { get; set; }

        public double IV30 { get; set; }

        public double IV60 { get; set; }

        public double IV90 { get; set; }

        public double YearLowIV30 { get; set; }

        public double YearHighIV30 { get; set; }

        public double IV30Percentile { get; set; }

        public double HV10 { get; set; }

        public double HV20 { get; set; }

        public double HV30 { get; set; }

        public double HV60 { get; set; }

        public double YearLowHV30 { get; set; }

        public double YearHighHV30 { get; set; }

        public double HV30Percentile { get; set; }

        public int CallVolume { get; set; }

        public int PutVolume { get; set; }

        public int CallsOnBid { get; set; }

        public int CallsOnAsk { get; set; }

        public int PutsOnBid { get; set; }

        public int PutsOnAsk { get; set; }

        public int OtmCallsOnBid { get; set; }

        public int OtmCallsOnAsk { get; set; }

        public int OtmPutsOnBid { get; set; }

        public int OtmPutsOnAsk { get; set; }

        public double CallDelta { get; set; }

        public double PutDelta { get; set; }

        public double CallPremium { get; set; }

        public double PutPremium { get; set; }

        public int CallOpenInterest { get; set; }

        public int PutOpenInterest { get; set; }

        public double AvgCallVolume { get; set; }

        public double AvgPutVolume { get; set; }

        public double AvgCallOpenInterest { get; set; }

        public double AvgPutOpenInterest { get; set; }

        /// <summary>
        /// The combined call/put figures are stored as given. None of them is computed here from
        /// the separate call and put fields.
        /// </summary>
        public int CallPutVolume { get; set; }

        public int CallsPutsOnBid { get; set; }

        public int CallsPutsOnAsk { get; set; }

        public double CallsOnBidPercentage { get; set; }

        public double PutsOnBidPercentage { get; set; }

        public double CallsPutsOnBidPercentage { get; set; }

        public double OtmCallsOnBidPercentage { get; set; }

        public double OtmPutsOnBidPercentage { get; set; }

        public double OtmCallsPutsOnBidPercentage { get; set; }

        public double CallsOnAskPercentage { get; set; }

        public double PutsOnAskPercentage { get; set; }

        public double CallsPutsOnAskPercentage { get; set; }

        public double OtmCallsOnAskPercentage { get; set; }

        public double OtmPutsOnAskPercentage { get; set; }

        public double OtmCallsPutsOnAskPercentage { get; set; }

        public double CallPutDelta { get; set; }

        public double CallPutPremium { get; set; }

        public double CallPutOpenInterest { get; set; }

        public double CallPutAvgVolume { get; set; }

        public double CallPutAvgOpenInterest { get; set; }

        /// <summary>
        /// This list is not initialised here, so it stays null until a caller assigns one.
        /// </summary>
        public IList<OptionTrade> TodaysBiggestTrades { get; set; }

        /// <summary>
        /// Like TodaysBiggestTrades, this stays null until assigned.
        /// </summary>
        public IList<VolumeRatio> Ratios { get; set; }

        /// <summary>
        /// numerator / denominator as text with two decimals, or "N/A" when the denominator is 0.
        /// </summary>
        public static string CalculateRatio(double numerator, double denominator)
        {
            // The comparison with 0 is exact. CalculateRatio(3, 2) gives "1.50", (1, 3) gives
            // "0.33", and (5, 0) gives "N/A". A negative zero also gives "N/A", because -0.0 == 0.
            // A tiny nonzero denominator still divides. ToString uses the current culture, so the
            // decimal separator may be a comma.
            return denominator == 0 ? "N/A" : (numerator / denominator).ToString("0.00");
        }
    }
}
