/*
 * Holds one historical time-and-sales record with last-trade, bid and ask prices, sizes and
 * exchanges, plus type, condition, sequence number and timestamp. Each numeric field has an
 * IsValid flag that treats double.MinValue as missing, and each string flag treats null, empty or
 * whitespace text as missing.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class HistoricalTimeAndSales
    {
        public string RecordType { get; set; }
        public DateTime DateTime { get; set; }
        public double LastPrice { get; set; }
        public bool IsValidLastPrice
        {
            // A newly built record has LastPrice 0, which reads as valid; only an exact
            // double.MinValue makes this false.
            get { return LastPrice != double.MinValue; }
        }
        public double LastSize { get; set; }
        public bool IsValidLastSize
        {
            get { return LastSize != double.MinValue; }
        }
        public string LastExchange { get; set; }
        public bool IsValidLastExchange
        {
            // Null, "" and "   " all read as invalid, so a blank exchange is treated the same as
            // an absent one.
            get { return !string.IsNullOrWhiteSpace(LastExchange); }
        }
        public string Tick { get; set; }
        public string Condition { get; set; }
        public bool IsValidCondition
        {
            get { return !string.IsNullOrWhiteSpace(Condition); }
        }
        public double BidPrice { get; set; }
        public bool IsValidBidPrice
        {
            get { return BidPrice != double.MinValue; }
        }
        public double BidSize { get; set; }
        public bool IsValidBidSize
        {
            get { return BidSize != double.MinValue; }
        }
        public string BidExchange { get; set; }
        public bool IsValidBidExchange
        {
            get { return !string.IsNullOrWhiteSpace(BidExchange); }
        }
        public double AskPrice { get; set; }
        public bool IsValidAskPrice
        {
            get { return AskPrice != double.MinValue; }
        }
        public double AskSize { get; set; }
        public bool IsValidAskSize
        {
            get { return AskSize != double.MinValue; }
        }
        public string AskExchange { get; set; }
        public bool IsValidAskExchange
        {
            get { return !string.IsNullOrWhiteSpace(AskExchange); }
        }
        /// <summary>
        /// Unlike the price and size fields, SequenceNo and TimeStamp have no validity check, so a
        /// default 0 cannot be told apart from a real value.
        /// </summary>
        public long SequenceNo { get; set; }
        public string ExchangeCode { get; set; }
        public bool IsValidExchangeCode
        {
            get { return !string.IsNullOrWhiteSpace(ExchangeCode); }
        }
        public long TimeStamp { get; set; }
    }
}
