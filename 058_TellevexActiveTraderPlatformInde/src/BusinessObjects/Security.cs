using System;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The instrument a quote is for: its symbols and identifiers, its security type and SC code
    /// from the feed, the option terms of an option, and the locate data of a shortable equity. A
    /// change of the type is announced, since the type can arrive after the quote.
    /// </summary>
    public class Security : ObservableObject
    {
        private SecurityType _type;
        private string _tradingSymbol;

        public string Symbol { get; set; }

        /// <summary>
        /// The symbol an order is sent under; without one of its own (no field 5233, or a
        /// security built from a trade reply) it is the symbol.
        /// </summary>
        public string TradingSymbol
        {
            get { return !String.IsNullOrEmpty(_tradingSymbol) ? _tradingSymbol : Symbol; }
            set { _tradingSymbol = value; }
        }

        public string Description { get; set; }

        public SecurityType Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    RaisePropertyChanged("Type");
                }
            }
        }

        public string SCCode { get; set; }

        public string FliNumber { get; set; }

        public string Cusip { get; set; }

        public string ISIN { get; set; }

        public string SEDOL { get; set; }

        public string InstrumentType { get; set; }

        /// <summary>
        /// The option symbol of an order's option leg.
        /// </summary>
        public string OptionContractSymbol { get; set; }

        public bool IsETF { get; set; }

        public bool IsQuoteable { get; set; }

        public bool IsTradable { get; set; }

        /// <summary>
        /// "C" or "P" for an option.
        /// </summary>
        public string CallPutIndicator { get; set; }

        public DateTime? OptionExpirationDate { get; set; }

        public ExpirationType OptionExpirationType { get; set; }

        public double OptionStrikePrice { get; set; }

        public HardToBorrow HardToBorrow { get; set; }

        public string ErrorCode { get; set; }

        public string ErrorDescription { get; set; }
    }
}
