/*
 * Represents one side, call or put, of an option chain row for a multi-leg strategy, and derives
 * from its legs a combined symbol, net bid and ask spreads, a validity flag and a ratio string.
 * UpdateLegQuotes matches incoming quotes to legs by contract with the exchange code removed. It
 * then subscribes to each matched quote and its security, recomputes the spreads and stores the
 * strategy that the event handlers use later. Bid or ask changes on a leg quote, or on the
 * underlying quote under buy-write, rerun LegQuotesUpdated. Handlers are detached only by
 * UnsubscribeFromLegQuoteUpdates.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.PAL;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class OptionChainItemSideData : ObservableObject, IDisposable
    {
        #region Private members

        private const string _priceFormatString = "#,0.00";
        private const string _symbolDelimiter = " / ";
        private const string _quoteBidPricePropertyName = "BidPrice";
        private const string _quoteAskPricePropertyName = "AskPrice";
        private const string _quoteIsValidPropertyName = "IsValidQuote";
        private const string _securityTypePropertyName = "Type";
        /// <summary>
        /// Leg order decides the order of contracts in Symbol and of ratios in GetBuyRatio.
        /// </summary>
        private List<OptionLeg> _legs;
        /// <summary>
        /// Holds the default enum value until the first UpdateLegQuotes call, and is read by the
        /// event handlers and GetBuyRatio.
        /// </summary>
        private OptionStrategy _currentStrategy;
        private Quote _underlyingQuote;

        #endregion

        #region Constructor

        public OptionChainItemSideData(bool isCallSide, Quote underlyingQuote)
        {
            _legs = new List<OptionLeg>();
            _underlyingQuote = underlyingQuote;
            _underlyingQuote.PropertyChanged += OnUnderlyingQuotePropertyChanged;
            IsCallSide = isCallSide;
        }
        #endregion

        #region Public members

        public List<OptionLeg> Legs
        {
            get { return _legs; }
            // Symbol is raised too because it is built from the legs; the spreads keep their old
            // values until the next quote update.
            set
            {
                _legs = value;
                RaisePropertyChanged("Legs");
                RaisePropertyChanged("Symbol");
            }
        }

        public string Symbol
        {
            get
            {
                // With legs "A" and "B" this builds "A / B / ", and the trailing delimiter is then
                // stripped to give "A / B".
                var builder = new StringBuilder();
                foreach (var leg in _legs)
                {
                    builder.Append(leg.Contract);
                    builder.Append(_symbolDelimiter);
                }

                return builder.ToString().RemoveTrailingDelimiter(_symbolDelimiter);
            }
        }

        /// <summary>
        /// Set only in LegQuotesUpdated, so it stays 0 while the strategy is single-leg.
        /// </summary>
        public double NetBidSpread { get; private set; }

        public string DisplayNetBid
        {
            // With "#,0.00", 1234.5 formats as "1,234.50", using the current culture's separators.
            get { return NetBidSpread.ToString(_priceFormatString); }
        }

        public double NetAskSpread { get; private set; }

        public string DisplayNetAsk
        {
            get { return NetAskSpread.ToString(_priceFormatString); }
        }

        public bool IsCallSide { get; set; }

        /// <summary>
        /// True for an empty leg list, and false as soon as any leg has no quote or an invalid one.
        /// </summary>
        public bool IsValid
        {
            get
            {
                var validity = true;
                foreach (var leg in Legs)
                    validity = validity && (leg.OptionQuote != null) && leg.OptionQuote.IsValidQuote;

                return validity;
            }
        }

        public void UpdateLegQuotes(List<Quote> quotes, OptionStrategy strategy)
        {
            // Null quotes are dropped, and quotes sharing a symbol without its exchange code are
            // collapsed to the first one, so duplicates cannot make ToDictionary throw.
            // leg.Contract is looked up as is, so it must already be in the stripped form.
            var quotesSet = quotes.Where(qItem => qItem != null).
                GroupBy(qItem => qItem.Security.Symbol.RemoveExchangeCode()).
                ToDictionary(g => g.Key.RemoveExchangeCode(), g => g.First());

            var updated = false;
            for (int index = 0; index < Legs.Count; ++index)
            {
                var leg = Legs[index];

                Quote quote;
                if (quotesSet.TryGetValue(leg.Contract, out quote))
                {
                    // Detaching from the old quote first keeps an updated leg from firing handlers
                    // twice, from both its old and its new quote.
                    if (leg.OptionQuote != null)
                    {
                        // Remove handlers from previous quote
                        leg.OptionQuote.PropertyChanged -= OnOptionQuotePropertyChanged;
                        leg.OptionQuote.Security.PropertyChanged -= OnSecurityPropertyChanged;
                    }    

                    leg.OptionQuote = quote;
                    leg.OptionQuote.PropertyChanged += OnOptionQuotePropertyChanged;
                    // Need to add a handler here to the quote's security,
                    // because the proxy will set the quote security during the
                    // first session validation response,
                    // so by the time the quote property changed event is thrown the option quote's security will be null.
                    leg.OptionQuote.Security.PropertyChanged += OnSecurityPropertyChanged;
                    updated = true;
                }
            }

            if (updated)
            {
                // Handles case where the quote updated before quote property changed event was raised
                LegQuotesUpdated(strategy);
            }

            // The strategy is stored even when no leg matched, and it is assigned after the
            // recompute, which has already been given the strategy explicitly.
            _currentStrategy = strategy;
        }

        public void LegQuotesUpdated(OptionStrategy strategy)
        {
            // Single-leg strategies leave the spreads untouched and raise no notifications.
            if (strategy.IsSingleLegOptionStrategy())
                return;

            // For the net bid, long legs are priced at their bid and short legs at their ask times
            // their negative ratio. For example, ratio 1 at bid 2.00 plus ratio -1 at ask 0.50
            // gives 1.50. A leg without a quote contributes 0.
            NetBidSpread = CalculateNetSpread(leg => leg.OptionQuote == null ? 0 : leg.OptionQuote.BidPrice,
                                              leg => leg.OptionQuote == null ? 0 : leg.OptionQuote.AskPrice,
                                              quote => quote.BidPrice,
                                              strategy);

            NetAskSpread = CalculateNetSpread(leg => leg.OptionQuote == null ? 0 : leg.OptionQuote.AskPrice,
                                              leg => leg.OptionQuote == null ? 0 : leg.OptionQuote.BidPrice,
                                              quote => quote.AskPrice,
                                              strategy);

            RaisePropertyChanged("NetBidSpread");
            RaisePropertyChanged("DisplayNetBid");
            RaisePropertyChanged("NetAskSpread");
            RaisePropertyChanged("DisplayNetAsk");
        }

        public void UnsubscribeFromLegQuoteUpdates()
        {
            // Must run before this object is dropped, because the subscribed quotes hold
            // references to it through their event handlers.
            _underlyingQuote.PropertyChanged -= OnUnderlyingQuotePropertyChanged;

            foreach (var leg in Legs)
            {
                if (leg.OptionQuote != null)
                {
                    leg.OptionQuote.PropertyChanged -= OnOptionQuotePropertyChanged;
                    leg.OptionQuote.Security.PropertyChanged -= OnSecurityPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Returns the comma-separated leg ratios, with signs flipped for the bid side. For
        /// example, ratios 1 and -2 give "-1,2" for the bid and "1,-2" for the ask. Buy-write
        /// returns a fixed pair regardless of the legs.
        /// </summary>
        public string GetBuyRatio(bool isBid)
        {
            var builder = new StringBuilder();
            var ratioDelimiter = ",";
            double inverseRatioFactor = isBid ? -1 : 1;

            if (_currentStrategy == OptionStrategy.BuyWrite)
            {
                return !isBid ? "100" + ratioDelimiter + "-1"
                              : "-100" + ratioDelimiter + "1";
            }

            foreach (var leg in _legs)
            {
                builder.AppendFormat("{0}{1}", (leg.BuyRatio * inverseRatioFactor), ratioDelimiter);
            }

            return builder.ToString().RemoveTrailingDelimiter(ratioDelimiter);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Senders that are not Quote instances are ignored, and only the bid, ask and validity
        /// properties trigger work.
        /// </summary>
        private void OnOptionQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var quote = sender as Quote;

            if (quote == null)
                return;

            switch (e.PropertyName)
            {
                case _quoteBidPricePropertyName:
                case _quoteAskPricePropertyName:
                    {
                        // Uses the stored strategy, which is the default value until
                        // UpdateLegQuotes has run once.
                        LegQuotesUpdated(_currentStrategy);
                        break;
                    }

                case _quoteIsValidPropertyName:
                    {
                        RaisePropertyChanged("IsValid");
                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// A change to the security type can change validity, so it is forwarded as an IsValid
        /// notification.
        /// </summary>
        private void OnSecurityPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case _securityTypePropertyName:
                    {
                        RaisePropertyChanged("IsValid");
                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// Legs with a zero ratio are skipped. Under buy-write, each short leg also adds the
        /// underlying price once, unscaled by the ratio. For example, for the net bid an underlying
        /// bid of 50 and a short call at ask 1.20 with ratio -1 give 50 - 1.20 = 48.80.
        /// </summary>
        private double CalculateNetSpread(Func<OptionLeg, double> posRatioMultiplierSelector,
                                          Func<OptionLeg, double> negRatioMultiplierSelector,
                                          Func<Quote, double> negRatioMultiplierBuyWriteSelector,
                                          OptionStrategy strategy)
        {
            var spread = 0.0;
            foreach (var leg in Legs)
            {
                if (leg.BuyRatio > 0)
                {
                    spread += posRatioMultiplierSelector(leg) * leg.BuyRatio;
                }
                else if (leg.BuyRatio < 0)
                {
                    if (strategy.Equals(OptionStrategy.BuyWrite))
                    {
                        spread += negRatioMultiplierBuyWriteSelector(_underlyingQuote);
                    }

                    spread += negRatioMultiplierSelector(leg) * leg.BuyRatio;
                }
            }

            return spread;
        }

        private void OnUnderlyingQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only buy-write includes the underlying price in the spread, so underlying changes
            // are ignored for every other strategy.
            if (_currentStrategy != OptionStrategy.BuyWrite)
                return;

            if (e.PropertyName.Equals(_quoteBidPricePropertyName) ||
                e.PropertyName.Equals(_quoteAskPricePropertyName))
            {
                LegQuotesUpdated(_currentStrategy);
            }
        }
        #endregion

        #region Region: IDisposable
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets the flag; event handlers remain attached until UnsubscribeFromLegQuoteUpdates
        /// is called.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {

            }

            _disposed = true;
        }
        #endregion
    }
}
