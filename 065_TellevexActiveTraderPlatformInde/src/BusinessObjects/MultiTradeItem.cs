/*
 * Presents one row of a multi-trade ticket as a view model built on TradeViewModel. It watches the
 * trade item and the current quote, and turns their changes into change notifications for derived
 * display properties such as Value, TradeDescription and the validity flags. When the quote
 * changes, OnQuoteChanged moves its one quote subscription to the new quote, flags unsupported
 * security types, sets the trade category and quantity type, and refreshes the dependent bindings.
 * GetOrderValue computes the estimated order value, and PerformValidation and
 * ValidateTradeCanBePlaced check the trade before it is placed. Dispose detaches both handlers and
 * disposes the trade item.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Tellevex.Kali.Common;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.Common.Util;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
    using Telerik.Windows.Controls.Navigation;

    /// <summary>
    /// A trade row that adds order-value estimation, tax-lot checks and cloning to the shared trade
    /// view model behaviour.
    /// </summary>
    public class MultiTradeItem : TradeViewModel, IDisposable, ITaxLotsViewModel
    {
        public const string TradeDescriptionPropertyName = "TradeDescription";
        public const string SelectedAccountPropertyName = "SelectedAccount";
        public const string IsAccountSelectedPropertyName = "IsAccountSelected";
        public const string IsTIFSelectedPropertyName = "IsTIFSelected";
        public const string IsValidQuotePropertyName = "IsValidQuote";
        public const string IsValueValidPropertyName = "IsValueValid";
        public const string ValuePropertyName = "Value";
        public const string ShowMultiTradeTicketPropertyName = "ShowMultiTradeTicket";
        public const string IsDisplaySymbolValidPropertyName = "IsDisplaySymbolValid";
        public const string SharesLabelPropertyName = "SharesLabel";
        public const string IncrementValuePropertyName = "IncrementValue";
        public const string OwnedSharesPropertyName = "OwnedShares";
        public const string SymbolPropertyName = "Symbol";
        /// <summary>
        /// Error text put on the Symbol property when the quote is a mutual fund.
        /// </summary>
        private const string MutualFundsNotSupported = "Mutual Funds not supported";
        private bool _showMultiTradeTicket;
        /// <summary>
        /// The quote whose PropertyChanged event currently has OnQuotePropertyChanged attached. It
        /// is kept so the handler can be detached from that same object when the quote changes or
        /// the row is disposed.
        /// </summary>
        private Quote _subscribedQuote;
        private bool _isPreviewEnabled = true;
        private string _previewButtonText = "PREVIEW";
        private int _displayOrder;
        /// <summary>
        /// Each notification argument is built once and reused on every raise, so the frequent
        /// quote and trade updates do not create a new event-args object each time.
        /// </summary>
        private PropertyChangedEventArgs _tradeDescriptionPropertyChangedEventArgs = new PropertyChangedEventArgs(TradeDescriptionPropertyName);
        private PropertyChangedEventArgs _selectedAccountPropertyChangedEventArgs = new PropertyChangedEventArgs(SelectedAccountPropertyName);
        private PropertyChangedEventArgs _isAccountSelectedPropertyChangedEventArgs = new PropertyChangedEventArgs(IsAccountSelectedPropertyName);
        private PropertyChangedEventArgs _isTIFSelectedPropertyChangedEventArgs = new PropertyChangedEventArgs(IsTIFSelectedPropertyName);
        private PropertyChangedEventArgs _isValidQuotePropertyChangedEventArgs = new PropertyChangedEventArgs(IsValidQuotePropertyName);
        private PropertyChangedEventArgs _isValueValidPropertyChangedEventArgs = new PropertyChangedEventArgs(IsValueValidPropertyName);
        private PropertyChangedEventArgs _valuePropertyChangedEventArgs = new PropertyChangedEventArgs(ValuePropertyName);
        private PropertyChangedEventArgs _showMultiTradeTicketPropertyChangedEventArgs = new PropertyChangedEventArgs(ShowMultiTradeTicketPropertyName);
        private PropertyChangedEventArgs _isDisplaySymbolValidPropertyChangedEventArgs = new PropertyChangedEventArgs(IsDisplaySymbolValidPropertyName);
        private PropertyChangedEventArgs _sharesLabelPropertyChangedEventArgs = new PropertyChangedEventArgs(SharesLabelPropertyName);
        private PropertyChangedEventArgs _incrementValuePropertyChangedEventArgs = new PropertyChangedEventArgs(IncrementValuePropertyName);
        private PropertyChangedEventArgs _ownedSharesPropertyChangedEventArgs = new PropertyChangedEventArgs(OwnedSharesPropertyName);

        /// <summary>
        /// Resolves every base-class service through ClassFactory, so a row can be made with no
        /// arguments, as Clone does. It then requests the account list and lets the composition
        /// container fill this instance's imports.
        /// </summary>
        public MultiTradeItem()
            : base(
                ClassFactory.CreateInstance<IAccountService>(),
                ClassFactory.CreateInstance<ITradePreferences>(),
                ClassFactory.CreateInstance<IGlobalPreferences>(),
                ClassFactory.CreateInstance<IConfiguration>(),
                ClassFactory.CreateInstance<IBalancesService>(),
                ClassFactory.CreateInstance<IPositionsService>(),
                ClassFactory.CreateInstance<ITradeService>(),
                ClassFactory.CreateInstance<ITaxLotService>(),
                ClassFactory.CreateInstance<SessionModel>(),
                ClassFactory.CreateInstance<IHardToBorrowService>(),
                ClassFactory.CreateInstance<ILog>())
        {
            this.RequestAccountList();
            AttributedModelServices.SatisfyImportsOnce(ClassFactory.Container, this);
        }

        /// <summary>
        /// Runs after the base handling of a trade item change. Only the listed trade properties
        /// refresh Value and its validity, and a TIF change refreshes IsTIFSelected. Every change,
        /// listed or not, then refreshes preview availability, the description and the account
        /// properties, because those depend on the trade as a whole.
        /// </summary>
        protected override void OnTradeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnTradeItemPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "Quantity":
                    this.RaisePropertyChanged(ValuePropertyName);
                    this.RaisePropertyChanged(this._valuePropertyChangedEventArgs);
                    this.RaisePropertyChanged(this._isValueValidPropertyChangedEventArgs);
                    break;
                case "Amount":
                case "OrderType":
                case "TradeAction":
                case "LimitStopPrice":
                case "StopPrice":
                case "BasedOn":
                    this.RaisePropertyChanged(ValuePropertyName);
                    break;
                case "TIF":
                    this.RaisePropertyChanged(this._isTIFSelectedPropertyChangedEventArgs);
                    break;
            }

            this.RaisePropertyChanged("IsPreviewEnabled");
            this.RaisePropertyChanged(this._tradeDescriptionPropertyChangedEventArgs);
            this.RaisePropertyChanged(this._selectedAccountPropertyChangedEventArgs);
            this.RaisePropertyChanged(this._isAccountSelectedPropertyChangedEventArgs);
        }

        /// <summary>
        /// Handles changes on the subscribed quote. The base handler runs first, and a LastPrice
        /// change then refreshes Value and IsValueValid because market orders are priced from the
        /// last price.
        /// </summary>
        private void OnQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnBaseQuotePropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "LastPrice":
                    this.RaisePropertyChanged(ValuePropertyName);
                    this.RaisePropertyChanged(this._valuePropertyChangedEventArgs);
                    this.RaisePropertyChanged(this._isValueValidPropertyChangedEventArgs);
                    break;
            }
        }

        /// <summary>
        /// Called when the quote item changes. The old subscription is detached before a new one is
        /// attached, so at most one quote at a time calls back into this row.
        /// </summary>
        protected override void OnQuoteChanged()
        {
            base.OnQuoteChanged();

            Quote quote = this.QuoteItem == null ? null : this.QuoteItem.Quote;

            if (this._subscribedQuote != null)
            {
                this._subscribedQuote.PropertyChanged -= this.OnQuotePropertyChanged;
                this._subscribedQuote = null;
            }

            if (quote != null)
            {
                // Mutual funds, international symbols and indices get an error on Symbol, but the
                // quote is still subscribed and the category and quantity type are still set
                // below.
                if (SecurityType.Mutual.Equals(quote.Security.Type))
                {
                    this.SetError(SymbolPropertyName, MutualFundsNotSupported);
                }
                else if (SecurityType.International.Equals(quote.Security.Type))
                {
                    this.SetError(SymbolPropertyName, "International symbols not supported");
                }
                else if (SecurityType.Index.Equals(quote.Security.Type))
                {
                    this.SetError(SymbolPropertyName, "Indices not supported");
                }

                // A handler is added for each non-null quote. The previous one is removed above.
                this._subscribedQuote = this.Quote;
                this._subscribedQuote.PropertyChanged += this.OnQuotePropertyChanged;
            }

            // The category is set before the quantity type. Both read the security type of the new
            // trade item, and both do nothing when there is no security.
            this.SetTradeCategoryType();
            this.SetTradeQuantityType();

            // Raises, in one call, every derived property that reads the quote, so the bindings
            // re-read owned shares, labels, validity, value, increment and description together.
            PropertyChangedEventArgs[] e = new[]
            {
                this._ownedSharesPropertyChangedEventArgs,
                this._sharesLabelPropertyChangedEventArgs,
                this._isValidQuotePropertyChangedEventArgs,
                this._valuePropertyChangedEventArgs,
                this._isValueValidPropertyChangedEventArgs,
                this._incrementValuePropertyChangedEventArgs,
                this._tradeDescriptionPropertyChangedEventArgs,
                this._isDisplaySymbolValidPropertyChangedEventArgs
            };

            this.RaisePropertyChanged(e);
        }

        /// <summary>
        /// Stops streaming, detaches the quote handler, then unhooks and disposes the trade item.
        /// After this the row no longer receives quote or trade updates.
        /// </summary>
        public void Dispose()
        {
            this.StopStreaming();

            if (this._subscribedQuote != null)
            {
                this._subscribedQuote.PropertyChanged -= this.OnQuotePropertyChanged;
                this._subscribedQuote = null;
            }

            if (this.TradeItem != null)
            {
                this.TradeItem.PropertyChanged -= this.OnTradeItemPropertyChanged;
                this.TradeItem.Dispose();
            }
        }

        public bool IsAccountSelected
        {
            get { return this.SelectedAccount != null; }
        }

        public bool IsTIFSelected
        {
            // True only when a TIF is set and it is not the NoneSelected entry.
            get { return this.TradeItem.TIF != null && this.TradeItem.TIF.Key != Trade.TIFs.NoneSelected; }
        }

        public string TradeDescription
        {
            get
            {
                // Built from the trade item and the quote, with surrounding whitespace trimmed.
                return TradeDescriptionBuilder.Build(this.TradeItem, this.Quote).Trim();
            }

            // The assigned value is discarded. Setting the property only raises a change
            // notification, so bindings re-read the text built by the getter.
            set
            {
                this.RaisePropertyChanged(this._tradeDescriptionPropertyChangedEventArgs);
            }
        }

        public bool IsValueValid
        {
            get
            {
                // True only with a trade item, a quantity, a quote, and a quote that reports
                // itself valid. Value and GetOrderValue both depend on this.
                return this.TradeItem != null && this.TradeItem.Quantity.HasValue && this.TradeItem.Quantity.HasValue && this.Quote != null && this.Quote.IsValidQuote;
            }
        }

        /// <summary>
        /// Returns NaN when the inputs are incomplete. It returns 0 when GetOrderValue gives no
        /// value, which happens for unsupported types, missing trailing-stop inputs or a
        /// non-positive result. A display can therefore tell "cannot compute" apart from "no
        /// value".
        /// </summary>
        public double Value
        {
            get
            {
                if (!this.IsValueValid)
                {
                    return Double.NaN;
                }

                double? orderValue = this.GetOrderValue();
                return orderValue == null ? 0 : orderValue.Value;
            }
        }

        public bool IsPreviewEnabled
        {
            // Combines the flag set by callers with the trade item's own field validation. Setting
            // this to true still reads false while the trade fields are invalid.
            get { return this._isPreviewEnabled && this.TradeItem.FieldsAreValid(); }
            set 
            {
                this._isPreviewEnabled = value; 
                this.RaisePropertyChanged("IsPreviewEnabled");
            }
        }

        public bool ShowMultiTradeTicket
        {
            get { return this._showMultiTradeTicket; }
            set
            {
                // Notifies only on an actual change.
                if (this._showMultiTradeTicket != value)
                {
                    this._showMultiTradeTicket = value;
                    this.RaisePropertyChanged(this._showMultiTradeTicketPropertyChangedEventArgs);
                }
            }
        }

        public bool IsDisplaySymbolValid
        {
            get
            {
                // Needs a non-blank symbol and a valid quote on the quote item.
                return !string.IsNullOrWhiteSpace(this.Symbol) && this.IsValidQuote;
            }
        }

        public string PreviewButtonText
        {
            get { return this._previewButtonText; }
            set 
            {
                this._previewButtonText = value; 
                this.RaisePropertyChanged("PreviewButtonText");
            }
        }

        public int DisplayOrder
        {
            get
            {
                return this._displayOrder;
            }

            set
            {
                this._displayOrder = value;
                // The order is also stored in the tool layout context under "DisplayOrder", so it
                // travels with the layout properties as well as living on this row.
                this.ToolLayoutProperties.ToolContext["DisplayOrder"] = value;
            }
        }

        public bool IsValidQuote
        {
            // Reads the quote through QuoteItem and is false whenever the quote item or its quote
            // is missing.
            get { return this.QuoteItem != null && this.QuoteItem.Quote != null && (this.QuoteItem.Quote.IsValidQuote); }
        }

        /// <summary>
        /// Equity and ETF securities map to the equity/option/ETF category, and mutual and
        /// closed-end funds map to the mutual fund category. Other security types, or no security,
        /// leave the category unchanged.
        /// </summary>
        private void SetTradeCategoryType()
        {
            if (this.TradeItem.Security != null)
            {
                switch (this.TradeItem.Security.Type)
                {
                    case SecurityType.Equity:
                    case SecurityType.Etf:
                        this.TradeItem.TradeCategory = Trade.TradeCategoryTypes.EquityOptionETF;
                        break;
                    case SecurityType.Mutual:
                    case SecurityType.ClosedEnd:
                        this.TradeItem.TradeCategory = Trade.TradeCategoryTypes.MutualFund;
                        break;
                }
            }
        }

        /// <summary>
        /// Equity and ETF trades are counted in shares. For mutual and closed-end funds the unit
        /// follows the action: buys, dollar sells and dollar exchanges use dollars, and share sells
        /// and share exchanges use shares. With no action, or any other action, the unit is left
        /// unchanged. FirstOrDefault yields null if the list has no entry with that key.
        /// </summary>
        private void SetTradeQuantityType()
        {
            if (this.TradeItem.Security != null)
            {
                switch (this.TradeItem.Security.Type)
                {
                    case SecurityType.Equity:
                    case SecurityType.Etf:
                        this.TradeItem.QuantityType = Trade.AllQuantityTypeList.FirstOrDefault(t => t.Key == Trade.QuantityTypes.Shares);
                        break;
                    case SecurityType.Mutual:
                    case SecurityType.ClosedEnd:
                        if (this.TradeItem.TradeAction != null)
                        {
                            switch (this.TradeItem.TradeAction.Key)
                            {
                                case Trade.Actions.MFBuy:
                                case Trade.Actions.MFSellDollars:
                                case Trade.Actions.ExchangeDollars:
                                    this.TradeItem.QuantityType = Trade.AllQuantityTypeList.FirstOrDefault(t => t.Key == Trade.QuantityTypes.Dollars);
                                    break;
                                case Trade.Actions.MFSellShares:
                                case Trade.Actions.ExchangeShares:
                                    this.TradeItem.QuantityType = Trade.AllQuantityTypeList.FirstOrDefault(t => t.Key == Trade.QuantityTypes.Shares);
                                    break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns null unless the inputs are complete, the security is an equity or ETF, and a
        /// positive value results. Trailing-stop orders also need an action other than NoneSelected
        /// and a price basis.
        /// </summary>
        private double? GetOrderValue()
        {
            double? orderValue = null;

            if (!this.IsValueValid)
            {
                return orderValue;
            }

            if (this.TradeItem.OrderType == null)
            {
                return orderValue;
            }

            if (this.TradeItem.Security == null)
            {
                return orderValue;
            }

            if ((this.TradeItem.Security.Type != SecurityType.Equity && this.TradeItem.Security.Type != SecurityType.Etf) ||
                ((this.TradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopDollar || this.TradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopLimitDollar || this.TradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopLimitPercent || this.TradeItem.OrderType.Key == Trade.OrderTypes.TrailingStopPercent)
                && (this.TradeItem.TradeAction == null || this.TradeItem.TradeAction.Key == Trade.Actions.NoneSelected || this.TradeItem.BasedOn == null)))
            {
                return orderValue;
            }

            // Equities count 1 per unit, and ETFs use the quote's contract size.
            double multiplier = this.TradeItem.Security.Type == SecurityType.Equity ? 1 : this.Quote.ContractSize;
            // Starts as +1 when an action is chosen and null otherwise. Sell-type actions flip it
            // to -1 below, so the trailing offset is subtracted for sells and added for buys.
            int? sideMultiplier = (this.TradeItem.TradeAction != null && this.TradeItem.TradeAction.Key != Trade.Actions.NoneSelected) ? 1 : (int?)null;
            double? sideQuote = null;
            // The price basis picks ask, bid or last price as the reference for trailing stops.
            // Any other basis leaves no reference, so no trailing value is produced.
            if (this.TradeItem.BasedOn != null)
            {
                switch (this.TradeItem.BasedOn.Key)
                {
                    case Trade.BasedOnTypes.BasedOnAsk:
                        sideQuote = this.Quote.AskPrice;
                        break;
                    case Trade.BasedOnTypes.BasedOnBid:
                        sideQuote = this.Quote.BidPrice;
                        break;
                    case Trade.BasedOnTypes.BasedOnLast:
                        sideQuote = this.Quote.LastPrice;
                        break;
                    default:
                        sideQuote = null;
                        break;
                }
            }

            if (this.TradeItem.TradeAction != null)
            {
                if (
                    this.TradeItem.TradeAction.Key == Trade.Actions.Sell ||
                    this.TradeItem.TradeAction.Key == Trade.Actions.SellAllShares ||
                    this.TradeItem.TradeAction.Key == Trade.Actions.SellShort ||
                    this.TradeItem.TradeAction.Key == Trade.Actions.SellToClose ||
                    this.TradeItem.TradeAction.Key == Trade.Actions.SellToOpen
                    )
                {
                    sideMultiplier = -1;
                }
            }

            switch (this.TradeItem.OrderType.Key)
            {
                // Market orders use the last price. For example, 10 equity shares at a last price
                // of 50 give 10 × (50 × 1) = 500.
                case Trade.OrderTypes.Market:
                    orderValue = this.TradeItem.Quantity.Value * (this.Quote.LastPrice * multiplier);
                    break;
                case Trade.OrderTypes.Limit:
                case Trade.OrderTypes.StopLoss:
                case Trade.OrderTypes.StopLimit:
                    // Limit and stop orders use the entered limit or stop price in place of the
                    // quote.
                    orderValue = this.TradeItem.Quantity.Value * (this.TradeItem.LimitStopPriceAsDouble * multiplier);
                    break;
                case Trade.OrderTypes.TrailingStopLimitDollar:
                case Trade.OrderTypes.TrailingStopDollar:
                    if (!string.IsNullOrWhiteSpace(this.TradeItem.Amount) && sideMultiplier.HasValue && sideQuote.HasValue)
                    {
                        orderValue = this.TradeItem.Quantity.Value * ((sideQuote + (sideMultiplier * Convert.ToDouble(this.TradeItem.Amount))) * multiplier);
                    }

                    break;
                case Trade.OrderTypes.TrailingStopLimitPercent:
                case Trade.OrderTypes.TrailingStopPercent:
                    // Percent trailing stops apply only to equities, so ETFs get no value here.
                    // For example, buying 100 shares based on a last price of 40 with amount "5"
                    // gives 100 × (40 + 0.05 × 40) = 4200. The multiplier is not applied, which
                    // equals 1 for equities.
                    if (this.TradeItem.Security.Type == SecurityType.Equity && !string.IsNullOrWhiteSpace(this.TradeItem.Amount) && sideMultiplier.HasValue && sideQuote.HasValue)
                    {
                        orderValue = this.TradeItem.Quantity.Value * (sideQuote + (sideMultiplier * ((Convert.ToDouble(this.TradeItem.Amount) / 100d) * sideQuote)));
                    }

                    break;
            }

            // Zero and negative results are reported as no value, and Value shows them as 0.
            return orderValue.HasValue && orderValue.Value > 0 ? orderValue : null;
        }

        /// <summary>
        /// Runs all three validations, with no short-circuit, so every error is recorded. It then
        /// succeeds only if this row has no errors and the trade fields are valid.
        /// </summary>
        public bool PerformValidation()
        {
            this.Validate();
            this.TradeItem.Validate();
            this.ValidateTradeFields();
            return !this.HasErrors && this.TradeItem.FieldsAreValid();
        }

        public bool ValidateTradeCanBePlaced()
        {
            // Applies only when specific tax lots can be traded. A null quantity passes, because
            // the lifted comparison with null is false.
            if (this.CanTradeSpecificLots)
            {
                // For example, a quantity of 100 with 80 specified and 40 unspecified shares sums
                // to 120. The trade is then marked as an error with "Trade Quantity 100 is less
                // than Shares Specified 120", and false is returned.
                long sharesToTrade = this.SpecifiedShares + this.UnspecifiedShares;
                if (this.TradeItem.Quantity < sharesToTrade && this.TradeItem.Quantity != null)
                {
                    this.TradeItem.TradeRequestStatus = ResponseStatusCode.ErrorResponse;
                    this.TradeItem.StatusMessage = string.Format("Trade Quantity {0} is less than Shares Specified {1}", this.TradeItem.Quantity, sharesToTrade);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Creates a new row through the parameterless constructor, so it gets its own services and
        /// account request, and copies the account. When a trade item exists it also copies the
        /// symbol, action, quantity, order type and limit/stop price, plus a fresh read-only
        /// collection over a copied list of tax lots. Other trade fields, such as TIF or Amount,
        /// are not copied from this item.
        /// </summary>
        public MultiTradeItem Clone()
        {
            MultiTradeItem clone = new MultiTradeItem()
                                        {
                                            SelectedAccount = SelectedAccount
                                        };

            if (TradeItem != null)
            {
                // The symbol is set before the trade fields.
                clone.Symbol = Symbol;
                clone.TradeItem.TradeAction = TradeItem.TradeAction;
                clone.TradeItem.Quantity = TradeItem.Quantity;
                clone.TradeItem.OrderType = TradeItem.OrderType;
                clone.TradeItem.LimitStopPrice = TradeItem.LimitStopPrice;
                clone.TaxLots = TaxLots != null ? new ReadOnlyObservableCollection<TaxLot>(new ObservableCollection<TaxLot>(TaxLots.ToList())) : null;
            }

            return clone;
        }
    }
}
