/*
 * View model for one market bar entry. It checks and upper-cases the symbol the user enters, holds
 * the QuoteItem assigned for it, and exposes market breadth figures chosen by
 * MarketBreadthIndicator. Setting RequestedSymbol first drops the current quote, then sets or
 * clears the RequestedSymbol error from the symbol's format and keeps the prior symbol as
 * UnsubscribeSymbol. Setting QuoteItem moves the event subscriptions from the old quote to the new
 * one and sets the same error from the quote's validity. If the quote is not there yet, it waits
 * for QuoteItem to report Quote. Quote field changes are mapped to the combined breadth property
 * names so bindings refresh, and CleanUp removes both subscriptions.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class MarketBarItem : ValidatingObservableObject
    {
        /// <summary>
        /// Stored under the RequestedSymbol error key. The quote-based paths in QuoteItem and
        /// OnQuoteItemPropertyChanged set their own literal texts instead.
        /// </summary>
        private static string UnknownSymbolError = "Unknown symbol";
        private static string CurrenciesError = "Currencies not supported";
        /// <summary>
        /// Holds the symbol that was current before the latest RequestedSymbol set. Example: set
        /// "ibm" then "msft", and RequestedSymbol is "MSFT" while UnsubscribeSymbol is "IBM". It
        /// stays null until the second set.
        /// </summary>
        private string _lastSymbol;
        private string _requestedSymbol;
        private QuoteItem _quoteItem;
        private bool _isMarketBreadth;
        private MarketBreadthIndicator _marketBreadthIndicator;
        /// <summary>
        /// These visibility fields start as Visibility.Visible, the enum's zero value, until
        /// MarketBreadthIndicator is assigned one of its three handled cases.
        /// </summary>
        private Visibility _isIssuesVisible;
        private Visibility _isHighLowVisible;
        private Visibility _isVolumeVisible;
        private Visibility _isDisplayUnchanged;
        private Visibility _isDisplayTotal;

        public MarketBarItem()
        {
            // The RequestedSymbol setter also switches this back on if something turned it off in
            // between.
            UseExplicitValidation = true;
        }

        public string UnsubscribeSymbol
        {
            get { return _lastSymbol; }
        }
        public string RequestedSymbol
        {
            get {
                return _requestedSymbol; }
            set
            {
                if (UseExplicitValidation == false)
                {
                    UseExplicitValidation = true;
                }

                // Null is stored as an empty string. Empty or whitespace input skips every check
                // below, so blank input ends with no error on RequestedSymbol.
                if (value == null)
                {
                    value = String.Empty;
                }

                // Only the stored value is upper-cased. The checks below use the original text,
                // which gives the same result because every pattern accepts both letter cases.
                var upperCased = value.ToUpper();

                // Setting QuoteItem to null calls ClearError, so the quote is cleared before the
                // symbol is validated and an error set below stays.
                QuoteItem = null;

                // set the error message when symbol is not valid.
                if (!String.IsNullOrWhiteSpace(value))
                {
                    // Examples: "AB" fits the plain-symbol pattern and ".AB" the index pattern, so
                    // both clear the error, while "AB!" fits no pattern and gets
                    // UnknownSymbolError.
                    if (IsInvalidSymbol(value))
                    {
                        if (IsCurrency(value))
                        {
                            SetError("RequestedSymbol", CurrenciesError);
                        }
                        else
                        {
                            SetError("RequestedSymbol", UnknownSymbolError);
                        }
                    }
                    else if (value.ToUpper() == "ERR")
                    {
                        SetError("RequestedSymbol", "This is not a valid symbol");
                    }
                    else
                    {
                        ClearError("RequestedSymbol");
                    }
                }
                // Previous symbol is kept before overwrite.
                _lastSymbol = _requestedSymbol;
                _requestedSymbol = upperCased;
                // Raised after the error state is updated, so a binding that refreshes on this
                // change reads the new error.
                RaisePropertyChanged("RequestedSymbol");
            }
        } 


        public QuoteItem QuoteItem
        {
            get { return _quoteItem; }
            set
            {
                // The old item's handlers are removed first, so a replaced item's later changes no
                // longer raise breadth notifications on this object.
                if (_quoteItem != null)
                {
                    if (_quoteItem.Quote != null)
                    {
                        _quoteItem.Quote.PropertyChanged -= OnQuotePropertyChanged;
                    }
                    _quoteItem.PropertyChanged -= OnQuoteItemPropertyChanged;
                }

                _quoteItem = value;

                // There are three outcomes. A present and valid quote clears the error and is
                // watched directly. A present but invalid quote sets an error and is not watched.
                // A missing quote means the item itself is watched until its Quote property is
                // reported.
                if (_quoteItem != null)
                {
                    if (_quoteItem.Quote != null)
                    {
                        if (_quoteItem.Quote.IsValidQuote)
                        {
                            ClearError("RequestedSymbol");
                            _quoteItem.Quote.PropertyChanged += OnQuotePropertyChanged;
                        }
                        else
                        {
                            SetError("RequestedSymbol", "Unknown Symbol");
                        }
                    }
                    else
                    {
                        _quoteItem.PropertyChanged += OnQuoteItemPropertyChanged;
                    }
                }
                else
                {
                    ClearError("RequestedSymbol");
                }
                // Raised for every assignment, including null, so all derived breadth values
                // reread the new quote, or fall back to zero and empty.
                RaisePropertyChangedForMarketBreadth();
                RaisePropertyChanged("QuoteItem");
            }
        }

        public bool IsMarketBreadth
        {
            get
            {
                return _isMarketBreadth;
            }
            set
            {
                _isMarketBreadth = value;
                RaisePropertyChanged("IsMarketBreadth");
            }
        }

        public MarketBreadthIndicator MarketBreadthIndicator
        {
            get { return _marketBreadthIndicator; }
            set
            {
                _marketBreadthIndicator = value;
                // Issues shows the issues and unchanged values. HighsLows shows only highs and
                // lows. Volume shows the volume, unchanged and total values. Any other value
                // leaves all five visibilities as they were.
                switch (_marketBreadthIndicator)
                {
                    case MarketBreadthIndicator.Issues:
                        _isIssuesVisible = Visibility.Visible;
                        _isHighLowVisible = Visibility.Collapsed;
                        _isVolumeVisible = Visibility.Collapsed;
                        _isDisplayUnchanged = Visibility.Visible;
                        _isDisplayTotal = Visibility.Collapsed;
                        break;
                    case MarketBreadthIndicator.HighsLows:
                        _isIssuesVisible = Visibility.Collapsed;
                        _isHighLowVisible = Visibility.Visible;
                        _isVolumeVisible = Visibility.Collapsed;
                        _isDisplayUnchanged = Visibility.Collapsed;
                        _isDisplayTotal = Visibility.Collapsed;
                        break;
                    case MarketBreadthIndicator.Volume:
                        _isIssuesVisible = Visibility.Collapsed;
                        _isHighLowVisible = Visibility.Collapsed;
                        _isVolumeVisible = Visibility.Visible;
                        _isDisplayUnchanged = Visibility.Visible;
                        _isDisplayTotal = Visibility.Visible;
                        break;
                }
                RaisePropertyChangedForMarketBreadth();
                RaisePropertyChanged("IsIssuesVisible");
                RaisePropertyChanged("IsHighLowVisible");
                RaisePropertyChanged("IsVolumeVisible");
                // These names must match the property names exactly; IsDisplayUnchangedValue and
                // IsDisplayTotalValue differ from their field names.
                RaisePropertyChanged("IsDisplayUnchangedValue");
                RaisePropertyChanged("IsDisplayTotalValue");
            }
        }

        /// <summary>
        /// Like the other breadth getters below, this returns a neutral value (0 or an empty
        /// string) when there is no quote. Otherwise it picks the quote field for the current
        /// indicator, and an indicator with no case also gets the neutral value.
        /// </summary>
        public double AdvancingPercentage
        {
            get
            {
                double returnValue = 0.0;
                if (_quoteItem == null || _quoteItem.Quote == null)
                {
                    return returnValue;
                }
                switch (_marketBreadthIndicator)
                {
                    case MarketBreadthIndicator.Issues:
                        returnValue = _quoteItem.Quote.IssuesAdvancingPercentage;
                        break;
                    case MarketBreadthIndicator.HighsLows:
                        returnValue = _quoteItem.Quote.HighsLowsAdvancingPercentage;
                        break;
                    case MarketBreadthIndicator.Volume:
                        returnValue = _quoteItem.Quote.VolumeAdvancingPercentage;
                        break;
                }
                return returnValue;
            }
        }

        public double DecliningPercentage
        {
            get
            {
                double returnValue = 0.0;
                if (_quoteItem == null || _quoteItem.Quote == null)
                {
                    return returnValue;
                }
                switch (_marketBreadthIndicator)
                {
                    case MarketBreadthIndicator.Issues:
                        returnValue = _quoteItem.Quote.IssuesDecliningPercentage;
                        break;
                    case MarketBreadthIndicator.HighsLows:
                        returnValue = _quoteItem.Quote.HighsLowsDecliningPercentage;
                        break;
                    case MarketBreadthIndicator.Volume:
                        returnValue = _quoteItem.Quote.VolumeDecliningPercentage;
                        break;
                }
                return returnValue;
            }
        }

        public string AdvancingQuantity
        {
            get
            {
                string returnValue = string.Empty;
                if (_quoteItem == null || _quoteItem.Quote == null)
                {
                    return returnValue;
                }
                switch (_marketBreadthIndicator)
                {
                    case MarketBreadthIndicator.Issues:
                        returnValue = _quoteItem.Quote.IssuesAdvancingQuantity;
                        break;
                    case MarketBreadthIndicator.HighsLows:
                        returnValue = _quoteItem.Quote.HighsLowsAdvancingQuantity;
                        break;
                    case MarketBreadthIndicator.Volume:
                        returnValue = _quoteItem.Quote.VolumeAdvancingQuantity;
                        break;
                }

                return returnValue;
            }
        }

        public string DecliningQuantity
        {
            get
            {
                string returnValue = string.Empty;
                if (_quoteItem == null || _quoteItem.Quote == null)
                {
                    return returnValue;
                }
                switch (_marketBreadthIndicator)
                {
                    case MarketBreadthIndicator.Issues:
                        returnValue = _quoteItem.Quote.IssuesDecliningQuantity;
                        break;
                    case MarketBreadthIndicator.HighsLows:
                        returnValue = _quoteItem.Quote.HighsLowsDecliningQuantity;
                        break;
                    case MarketBreadthIndicator.Volume:
                        returnValue = _quoteItem.Quote.VolumeDecliningQuantity;
                        break;
                }
                
                return returnValue;
            }
        }

        public long ToolTipsAdvancing
        {
            get
            {
                long returnValue = 0;
                if (_quoteItem == null || _quoteItem.Quote == null)
                {
                    return returnValue;
                }
                switch (_marketBreadthIndicator)
                {
                    case MarketBreadthIndicator.Issues:
                        returnValue = _quoteItem.Quote.AdvancingIssues;
                        break;
                    case MarketBreadthIndicator.HighsLows:
                        returnValue = _quoteItem.Quote.NewHighs;
                        break;
                    case MarketBreadthIndicator.Volume:
                        returnValue = _quoteItem.Quote.VolumeAdvancing;
                        break;
                }

                return returnValue;
            }
        }

        public long ToolTipsDeclining
        {
            get
            {
                long returnValue = 0;
                if (_quoteItem == null || _quoteItem.Quote == null)
                {
                    return returnValue;
                }
                switch (_marketBreadthIndicator)
                {
                    case MarketBreadthIndicator.Issues:
                        returnValue = _quoteItem.Quote.DecliningIssues;
                        break;
                    case MarketBreadthIndicator.HighsLows:
                        returnValue = _quoteItem.Quote.NewLows;
                        break;
                    case MarketBreadthIndicator.Volume:
                        returnValue = _quoteItem.Quote.VolumeDeclining;
                        break;
                }

                return returnValue;
            }
        }

        /// <summary>
        /// There is no HighsLows case, so in that mode this stays 0, matching the collapsed
        /// unchanged value.
        /// </summary>
        public long ToolTipsUnchanged
        {
            get
            {
                long returnValue = 0;
                if (_quoteItem == null || _quoteItem.Quote == null)
                {
                    return returnValue;
                }
                switch (_marketBreadthIndicator)
                {
                    case MarketBreadthIndicator.Issues:
                        returnValue = _quoteItem.Quote.UnchangedIssues;
                        break;
                    case MarketBreadthIndicator.Volume:
                        returnValue = _quoteItem.Quote.VolumeUnchanged;
                        break;
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Non-zero only in Volume mode; the other modes have no total.
        /// </summary>
        public long ToolTipsTotal
        {
            get
            {
                long returnValue = 0;
                if (_quoteItem == null || _quoteItem.Quote == null)
                {
                    return returnValue;
                }
                if (_marketBreadthIndicator == MarketBreadthIndicator.Volume)
                {
                    returnValue = _quoteItem.Quote.TotalVolume;
                }
                
                return returnValue;
            }
        }

        /// <summary>
        /// Without a quote this returns new DateTime(), which is DateTime.MinValue, not null. Null
        /// can come only from the quote's own value.
        /// </summary>
        public DateTime? ActivityDateTimeLast {
            get
            {
                if (_quoteItem == null || _quoteItem.Quote == null)
                {
                    return new DateTime();
                }
                return _quoteItem.Quote.ActivityDateTimeLast;
            }
        }

        public bool HasValidQuote
        {
            // Computed on each read from the current quote, so it needs no stored state.
            get { return QuoteItem != null && QuoteItem.Quote != null && QuoteItem.Quote.IsValidQuote; }
        }

        public Visibility IsIssuesVisible
        {
            get { return _isIssuesVisible; }
        }

        public Visibility IsHighLowVisible
        {
            get { return _isHighLowVisible; }
        }

        public Visibility IsVolumeVisible
        {
            get { return _isVolumeVisible; }
        }

        public Visibility IsDisplayUnchangedValue
        {
            get { return _isDisplayUnchanged; }
        }

        public Visibility IsDisplayTotalValue
        {
            get { return _isDisplayTotal; }
        }

        /// <summary>
        /// Only a non-null Quote change matters here. The subscription to the item stays either
        /// way, so a quote that arrives invalid and is later replaced is checked again.
        /// </summary>
        private void OnQuoteItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Quote")
            {
                if (_quoteItem.Quote != null)
                {
                    RaisePropertyChangedForMarketBreadth();
                    if (_quoteItem.Quote.IsValidQuote)
                    {
                        ClearError("RequestedSymbol");
                        // Removing before adding keeps exactly one subscription on this quote,
                        // even when Quote is reported several times for the same object.
                        _quoteItem.Quote.PropertyChanged -= OnQuotePropertyChanged;
                        _quoteItem.Quote.PropertyChanged += OnQuotePropertyChanged;
                    }
                    else
                    {
                        SetError("RequestedSymbol", "Unknown symbol");
                    }
                }
            }
        }

        /// <summary>
        /// Each group lists the matching field for each indicator and raises the one combined
        /// property, whose getter rereads the field for the current indicator. Example: a NewHighs
        /// change raises ToolTipsAdvancing. Names not listed are ignored.
        /// </summary>
        private void OnQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IssuesAdvancingPercentage":
                case "HighsLowsAdvancingPercentage":
                case "VolumeAdvancingPercentage":
                    RaisePropertyChanged("AdvancingPercentage");
                    break;
                case "IssuesDecliningPercentage":
                case "HighsLowsDecliningPercentage":
                case "VolumeDecliningPercentage":
                    RaisePropertyChanged("DecliningPercentage");
                    break;
                case "IssuesAdvancingQuantity":
                case "HighsLowsAdvancingQuantity":
                case "VolumeAdvancingQuantity":
                    RaisePropertyChanged("AdvancingQuantity");
                    break;
                case "IssuesDecliningQuantity":
                case "HighsLowsDecliningQuantity":
                case "VolumeDecliningQuantity":
                    RaisePropertyChanged("DecliningQuantity");
                    break;
                case "AdvancingIssues":
                case "NewHighs":
                case "VolumeAdvancing":
                    RaisePropertyChanged("ToolTipsAdvancing");
                    break;
                case "DecliningIssues":
                case "NewLows":
                case "VolumeDeclining":
                    RaisePropertyChanged("ToolTipsDeclining");
                    break;
                case "UnchangedIssues":
                case "VolumeUnchanged":
                    RaisePropertyChanged("ToolTipsUnchanged");
                    break;
                case "TotalVolume":
                    RaisePropertyChanged("ToolTipsTotal");
                    break;
                case "ActivityDateTimeLast":
                    RaisePropertyChanged("ActivityDateTimeLast");
                    break;
            }
        }

        /// <summary>
        /// Every derived breadth property depends on both the quote and the indicator, so this is
        /// raised whenever either of them changes.
        /// </summary>
        private void RaisePropertyChangedForMarketBreadth()
        {
            RaisePropertyChanged("MarketBreadthIndicator");
            RaisePropertyChanged("AdvancingPercentage");
            RaisePropertyChanged("DecliningPercentage");
            RaisePropertyChanged("AdvancingQuantity");
            RaisePropertyChanged("DecliningQuantity");
            RaisePropertyChanged("ToolTipsAdvancing");
            RaisePropertyChanged("ToolTipsDeclining");
            RaisePropertyChanged("ToolTipsUnchanged");
            RaisePropertyChanged("ToolTipsTotal");
            RaisePropertyChanged("ActivityDateTimeLast");
        }

        public static bool IsCurrency(string symbol)
        {
            // FX symbols typically include <SYMBOL>= e.g. EUR=, this checks for those
            return !string.IsNullOrEmpty(symbol) && Regex.Match(symbol, @"^[a-zA-Z]+=\s*$").Success;
        }

        /// <summary>
        /// Returns true when the value is empty, longer than 32 characters, or fits none of four
        /// shapes. The shapes are: letters then "="; a dot then letters (".AB"); an optional
        /// leading "-" or "." then word characters, a colon and letters or digits ("AB:C1"); or
        /// only letters, digits, "-", "." and "/" ("AB/C"). The last two allow trailing whitespace.
        /// Example: "AB!" fits none, so it is invalid.
        /// </summary>
        protected static bool IsInvalidSymbol(string value)
        {
            bool isCurrency = Regex.Match(value, @"^[a-zA-Z]+=\s*$").Success; // FX symbols typically include <SYMBOL>= e.g. EUR=, this checks for those
            bool isIndex = Regex.Match(value, @"^[.][a-zA-Z]+$").Success;
            bool isRic = Regex.Match(value, @"^[-.]?[0-9a-zA-Z_]+:[0-9a-zA-Z]+\s*$").Success;
            bool isSymbol = Regex.Match(value, @"^[-./0-9a-zA-Z]+?\s*$").Success;
            return string.IsNullOrEmpty(value) || value.Length > 32 || !isSymbol && !isRic && !isIndex && !isCurrency;
        }

        /// <summary>
        /// Removes both handlers but keeps _quoteItem, so the getters still return the last quote's
        /// values afterwards.
        /// </summary>
        public void CleanUp()
        {
            if (_quoteItem != null)
            {
                if (_quoteItem.Quote != null)
                {
                    _quoteItem.Quote.PropertyChanged -= OnQuotePropertyChanged;
                }
                _quoteItem.PropertyChanged -= OnQuoteItemPropertyChanged;
            }
            
        }
    }

}
