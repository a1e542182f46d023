using System;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// One option of an option chain: its contract ("-ROOTyyMMddCstrike"), expiration, strike, call
    /// or put, root terms and quote. A new quote is announced, as the chain rows follow it.
    /// </summary>
    public class OptionLeg : ObservableObject
    {
        private Quote _optionQuote;

        public string Contract { get; set; }

        public string ContractRoot { get; set; }

        public OptionRoot Root { get; set; }

        public DateTime ExpirationDate { get; set; }

        public double Strike { get; set; }

        /// <summary>
        /// "Call" or "Put".
        /// </summary>
        public string SubType { get; set; }

        public bool IsAdjustedOption { get; set; }

        public double BuyRatio { get; set; }

        /// <summary>
        /// Part of a chain row's key beside the expiration, strike and adjusted flag.
        /// </summary>
        public int AdjustedIndex { get; set; }

        public Quote OptionQuote
        {
            get { return _optionQuote; }
            set
            {
                _optionQuote = value;
                RaisePropertyChanged("OptionQuote");
            }
        }
    }
}
