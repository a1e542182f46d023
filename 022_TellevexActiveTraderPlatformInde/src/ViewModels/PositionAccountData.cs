/*
 * Represents an account, with an optional position, as one row and values it from a live quote.
 * Setting QuoteData subscribes to the quote's change events, so a LastPrice update re-notifies
 * RecentMarketValue. Dispose clears the quote to detach. Equality and hashing use the account
 * number, plus the account type and currency code when a position is present.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.PAL;
using System;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public class PositionAccountData : ObservableObject, IDisposable
    {
        private Quote _quoteData;
        /// <summary>
        /// One event-args instance is shared by all rows and reused for every RecentMarketValue
        /// notification, so none is allocated per price change.
        /// </summary>
        private static PropertyChangedEventArgs RecentMarketValueArgs = new PropertyChangedEventArgs("RecentMarketValue");

        public PositionAccountData()
        {
        }

        public Account AccountData { get; set; }
        public Position PositionData { get; set; }

        public decimal? RecentMarketValue
        {
            get
            {
                // Without both a position and a quote there is nothing to price, so the result is
                // null.
                if (PositionData != null && QuoteData != null)
                {
                    // For example, an equity with Quantity 100 and BidPrice 10.5 gives 1050, and
                    // Quantity -50 with AskPrice 20 gives -1000. A zero bid or ask falls back to
                    // LastPrice.
                    decimal? marketValue;

                    // A null IsFixedIncome counts as not fixed income. Fixed-income positions take
                    // the position's own MarketValue and ignore quote prices.
                    if (PositionData.IsFixedIncome != null && PositionData.IsFixedIncome.Value)
                    {
                        marketValue = PositionData.MarketValue;
                    }
                    else if (QuoteData.Security.Type == SecurityType.Index)
                    {
                        // Index quotes use the position's MostRecentValue instead of quantity
                        // times price.
                        marketValue = PositionData.MostRecentValue;
                    }
                    else if (QuoteData.Security.Type == SecurityType.Equity)
                    {
                        // If quantity is >= 0 && BidPrice > 0, Long position, calculate P&L on BidPrice,
                        // If quantity is < 0 && AskPrice > 0, Short position, calculate P&L on AskPrice.
                        if (PositionData.Quantity >= 0 && QuoteData.BidPrice > 0)
                            marketValue = PositionData.Quantity * Convert.ToDecimal(QuoteData.BidPrice);
                        else if (PositionData.Quantity < 0 && QuoteData.AskPrice > 0)
                            marketValue = PositionData.Quantity * Convert.ToDecimal(QuoteData.AskPrice);
                        else
                            marketValue = PositionData.Quantity * Convert.ToDecimal(QuoteData.LastPrice);

                    }
                    else
                    {
                        // Any other security type is valued at quantity times LastPrice.
                        marketValue = PositionData.Quantity * Convert.ToDecimal(QuoteData.LastPrice);
                    }

                    return marketValue;
                }

                return null;
            }
        }

        public Quote QuoteData
        {
            get
            {
                return _quoteData;
            }
            set
            {
                // Detaching from the previous quote first stops it from notifying this row and
                // from keeping this row referenced through its event.
                if (_quoteData != null)
                {
                    _quoteData.PropertyChanged -= new PropertyChangedEventHandler(_quoteData_PropertyChanged);
                }

                _quoteData = value;

                if (_quoteData != null)
                {
                    _quoteData.PropertyChanged += new PropertyChangedEventHandler(_quoteData_PropertyChanged);
                }
            }
        }

        private void _quoteData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a LastPrice change re-notifies RecentMarketValue; other quote property names
            // are ignored.
            if (e.PropertyName == "LastPrice")
            {
                RaisePropertyChanged(RecentMarketValueArgs);
            }
        }

        public override bool Equals(Object obj)
        {
            if (obj is PositionAccountData)
            {
                PositionAccountData positionObj = obj as PositionAccountData;
                // For positions we want to compare the unique items: AccountNumber, AccountType and CurrencyCode
                if (PositionData != null && positionObj.PositionData != null)
                {
                    // When both rows have positions, they are equal only if the account number,
                    // account type and currency code all match.
                    return AccountData.Number.Equals(positionObj.AccountData.Number) && PositionData.AccountType.Equals(positionObj.PositionData.AccountType) &&
                           PositionData.CurrencyCode.Equals(positionObj.PositionData.CurrencyCode);
                }
                else if (PositionData != null && positionObj.PositionData == null)
                {
                    return false;
                }
                else
                {
                    // Reached when this row has no position, whether or not the other has one, so
                    // only account numbers are compared.
                    return AccountData.Number.Equals(positionObj.AccountData.Number);
                }
            }
            // Objects that aren't PositionAccountData are asked to compare themselves against this
            // row.
            return obj.Equals(this);
        }

        public override int GetHashCode()
        {
            if (PositionData != null)
            {
                // The hash string joins the same three fields that Equals compares when positions
                // exist, so equal rows hash alike.
                return (AccountData.Number + PositionData.AccountType + PositionData.CurrencyCode).GetHashCode();
            }
            else
            {
                return AccountData.Number.GetHashCode();
            }
        }

        public void Dispose()
        {
            // Clearing the quote through the setter unsubscribes from the quote's events.
            QuoteData = null;
        }
    }
}
