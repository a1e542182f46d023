/*
 * Wraps a quote for one requested symbol so that bound views get change notifications, and derives
 * a financial-status flag and text from the quote's FinancialStat code. Replacing the Quote
 * reference raises change events for Quote, IsFSIVisible and FSIDescription together, because both
 * derived properties read from it. CopyFrom merges another item in place when a quote already
 * exists; otherwise it takes that item's quote reference.
 */
using Tellevex.Kali.Common.PAL;
using System.Collections.Generic;
using System.ComponentModel;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class QuoteItem : ObservableObject
    {
        private static readonly System.ComponentModel.PropertyChangedEventArgs QuoteChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("Quote");
        private static readonly System.ComponentModel.PropertyChangedEventArgs IsFSIVisibleChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("IsFSIVisible");
        private static readonly System.ComponentModel.PropertyChangedEventArgs FSIDescriptionChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("FSIDescription");
        /// <summary>
        /// One shared array lets a single RaisePropertyChanged call announce the quote and both
        /// properties derived from it.
        /// </summary>
        private static System.ComponentModel.PropertyChangedEventArgs[] eventArgs = new System.ComponentModel.PropertyChangedEventArgs[] { QuoteChangedEventArgs, IsFSIVisibleChangedEventArgs, FSIDescriptionChangedEventArgs };

        BusinessObjects.Quote _quote;

        public QuoteItem()
        {
        }

        public QuoteItem(string symbol)
        {
            Symbol = symbol;
        }


        /// <summary>
        /// This is the requested symbol.
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// The place of this quote in a numbered (chunked) request.
        /// </summary>
        public int Seq { get; set; }

        /// <summary>
        /// The ledger code a request marks the quotes at the ends of its batch with.
        /// </summary>
        public string LecLedger { get; set; }

        /// <summary>
        /// Notifies only when a different instance is assigned; changes made inside the same Quote
        /// object do not pass through this setter.
        /// </summary>
        public BusinessObjects.Quote Quote //used for quotes
        {
            get
            {
                return _quote;
            }
            set
            {
                if (!object.ReferenceEquals(_quote, value))
                {
                    _quote = value;
                    RaisePropertyChanged(QuoteItem.eventArgs);
                }
            }
        }

        /// <summary>
        /// A null argument is ignored. When this item already has a quote, Quote.CopyFrom updates
        /// its contents and the reference stays the same, so the Quote setter raises nothing.
        /// Otherwise the incoming quote is shared by reference and the setter notifies. The symbol
        /// is taken from the source in both cases.
        /// </summary>
        public void CopyFrom(QuoteItem quoteItem)
        {
            if (quoteItem == null) return;
            if (Quote != null)
            {
                Quote.CopyFrom(quoteItem.Quote);
            }
            else
            {
                Quote = quoteItem.Quote;
            }
            Symbol = quoteItem.Symbol;
        }

        /// <summary>
        /// True for any non-empty code other than "N" and "0", such as "Q" or "4". A null quote
        /// gives false.
        /// </summary>
        public bool IsFSIVisible
        {
            get
            {
                return Quote != null && !string.IsNullOrEmpty(Quote.FinancialStat) && Quote.FinancialStat != "N" && Quote.FinancialStat != "0";
            }
        }

        /// <summary>
        /// Empty when there is no quote or no code. For code "Q" the result is the security
        /// description, then ": Q", then " - " and the mapped text. For a code not in the map,
        /// TryGetValue leaves statusText null, the suffix is skipped, and the result ends at ": "
        /// plus the code.
        /// </summary>
        public string FSIDescription
        {
            get
            {
                string statusText = string.Empty;
                if (Quote != null && !string.IsNullOrEmpty(Quote.FinancialStat))
                {
                    _fsiDescriptionMap.TryGetValue(Quote.FinancialStat, out statusText);
                    if (!string.IsNullOrWhiteSpace(statusText))
                    {
                        statusText = " - " + statusText;
                    }

                    statusText = string.Format("{0}: {1}{2}", Quote.Security.Description, Quote.FinancialStat, statusText);
                }
                return statusText;
            }
        }

        private static Dictionary<string, string> _fsiDescriptionMap = new Dictionary<string,string>(){
                    {"D", "Deficient:  Issuer failed to meet NASDAQ continued listing requirements."},
                    {"E", "Delinquent:  Issuer missed regulatory filing deadline."},
                    {"Q", "Bankrupt:  Issuer has filed for bankruptcy."},
                    {"N", "Normal (Default):  Issuer is not currently deficient, delinquent, or bankrupt."},
                    {"G", "Deficient and bankrupt."},
                    {"H", "Deficient and delinquent."},
                    {"J", "Delinquent and bankrupt."},
                    {"K", "Deficient, delinquent, and bankrupt."},
                    {"S", "Suspended pending delisting."},
                    {"0", "Not bankrupt, not below continued listing standards, and not late filing. (No icon, tool tip)"},
                    {"1", "Bankrupt."},
                    {"2", "Below continuing listing standards."},
                    {"3", "Bankrupt and below continuing listing standards."},
                    {"4", "Late filing."},
                    {"5", "Bankrupt and late filing."},
                    {"6", "Below continuing listing standards and late filing."},
                    {"7", "Bankrupt, below continuing listing standards, and late filing."}
                                };
    }
}
