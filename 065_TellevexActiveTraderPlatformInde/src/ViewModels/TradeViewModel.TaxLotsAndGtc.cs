using static Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    ///     The Trade ViewModel responsible for interactions between the Trade ticket View and the TradeItem object
    ///     in the Model.
    /// </summary>
    public partial class TradeViewModel : BaseQuoteViewModel, ITradeViewModel, ITaxLotsViewModel
    {
        /// <summary>
        /// Gets the display for trailing details in preview field
        /// </summary>
        public string DisplayTrailingDetails
        {
            get
            {
                // Both TradeItem and BasedOn must be set; otherwise the preview field shows an
                // empty string.
                if (TradeItem != null && TradeItem.BasedOn != null)
                {
                    // "D" formats the amount as currency and "P" as a whole-number percent, for
                    // example 2.5 with "P" gives "3% " followed by the description. Any other
                    // indicator shows the raw amount.
                    if (TradeItem.TrailingValueInd == "D")
                    {
                        return string.Format("{0:C} {1}", TradeItem.Amount, TradeItem.BasedOn.Description);
                    }
                    if (TradeItem.TrailingValueInd == "P")
                    {
                        return string.Format("{0:0}% {1}", TradeItem.Amount, TradeItem.BasedOn.Description);
                    }
                    return string.Format("{0} {1}", TradeItem.Amount.ToString(), TradeItem.BasedOn.Description);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the display for price in the preview field
        /// </summary>
        public string DisplayAmount
        {
            get
            {
                string price = string.Empty;

                if (TradeItem != null && TradeItem.OrderType != null)
                {
                    // Order types not listed here, such as market, leave the price empty.
                    switch (TradeItem.OrderType.Key)
                    {
                        case OrderTypes.Limit:
                        case OrderTypes.StopLoss:
                            price = "$" + TradeItem.LimitStopPrice.ToString();
                            break;
                        case OrderTypes.StopLimit:
                            // Shows the stop and limit prices without a currency sign, for example
                            // "10.5/10.25".
                            price = TradeItem.StopPrice + "/" + TradeItem.LimitStopPrice;
                            break;
            
                        case OrderTypes.TrailingStopLimitPercent:
                        case OrderTypes.TrailingStopPercent:
                            price = TradeItem.Amount + "%";
                            break;

                        case OrderTypes.TrailingStopLimitDollar:
                        case OrderTypes.TrailingStopDollar:
                            price = "$" + TradeItem.Amount;
                            break;
                    }
                }

                return price;
            }
        }

        /// <summary>
        /// Indicates whether the TaxLottWindow is opened from Trade ticket or PositionWindow/AccountStatementWindow
        /// </summary>
        public bool IsSourceTaxLotWindow
        {
            get
            {
                return _isSourceTaxLotWindow;
            }
            set
            {
                _isSourceTaxLotWindow = value;
                RaisePropertyChanged("IsSourceTaxLotWindow");
            }
        }

        /// <summary>
        ///     Gets or sets the TaxLots.
        /// </summary>
        /// <value>The TaxLots.</value>
        public ReadOnlyObservableCollection<TaxLot> TaxLots
        {
            get
            {
                return _taxLots;
            }

            set
            {
                // Remove the handlers from the old TaxLot list.
                if (_taxLots != null && _taxLots.Count > 0)
                {
                    foreach (TaxLot taxLot in _taxLots)
                    {
                        taxLot.PropertyChanged -= OnTaxLotPropertyChanged;
                    }
                }

                _taxLots = value;

                // Add the handlers to the new TaxLot list.
                if (_taxLots != null && _taxLots.Count > 0)
                {
                    foreach (TaxLot taxLot in _taxLots)
                    {
                        taxLot.PropertyChanged += OnTaxLotPropertyChanged;
                    }
                }

                // If there are no tax lots, set the number of shares to zero
                if (_taxLots == null)
                {
                    SpecifiedShares = 0;
                }

                // The dependent properties are raised explicitly because they are computed from
                // the lots and the share counts.
                RaisePropertyChanged("TaxLots");
                RaisePropertyChanged("IsTaxLotsMissing");
                RaisePropertyChanged("SpecifiedShares");
                RaisePropertyChanged("UnspecifiedShares");
                RaisePropertyChanged("TaxLotsTotalSharesInOrder");
            }
        }

        /// <summary>
        /// Unrealized gain and loss amount for the total quantity of the selected lots
        /// </summary>
        public double UnrealizedGainLoss
        {
            get { return _unrealizedGL; }

            set
            {
                if (_unrealizedGL != value)
                {
                    _unrealizedGL = value;
                    RaisePropertyChanged("UnrealizedGainLoss");
                }
            }
        }

        /// <summary>
        /// The Long Term Gain / Loss amount for the total quantity of the selected lots
        /// </summary>
        public double LongTermGL
        {
            get { return _longTermGL; }

            set
            {
                if (_longTermGL != value)
                {
                    _longTermGL = value;
                    RaisePropertyChanged("LongTermGL");
                }
            }
        }

        /// <summary>
        /// The Short Term Gain / Loss amount for the total quantity of the selected lots
        /// </summary>
        public double ShortTermGL
        {
            get { return _shortTermGL; }

            set
            {
                if (_shortTermGL != value)
                {
                    _shortTermGL = value;
                    RaisePropertyChanged("ShortTermGL");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the taxlot is loaded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the taxlot is loaded; otherwise, <c>false</c>.
        /// </value>
        public bool IsTaxLotsLoaded
        {
            get
            {
                return _isTaxLotsLoaded;
            }

            set
            {
                if (_isTaxLotsLoaded != value)
                {
                    _isTaxLotsLoaded = value;
                    RaisePropertyChanged("IsTaxLotsLoaded");
                }
            }
        }

        /// <summary>
        /// Gets the share quantity that has not been specifically chosen from the selected tax lots.
        /// </summary>
        /// <value>Quantity of unspecified shares to be sold.</value>
        public long UnspecifiedShares
        {
            get
            {
                // Shares beyond those specified, floored at zero. For example, quantity 500 with
                // 300 specified gives 200. A null quantity compares as false and gives 0.
                return (((TradeItem.Quantity) > SpecifiedShares) ? ((TradeItem.Quantity ?? 0) - SpecifiedShares) : 0);
            }
        }

        /// <summary>
        /// Gets or sets the share quantity for the tax lots that have been specifically chosen in the Service window.
        /// </summary>
        /// <value>Quantity of shares from the tax lot file that have been specifically selected to be sold.</value>
        public long SpecifiedShares
        {
            get
            {
                return _specifiedShares;
            }

            set
            {
                if (_specifiedShares != value)
                {
                    _specifiedShares = value;
                    RaisePropertyChanged("SpecifiedShares");
                    RaisePropertyChanged("UnspecifiedShares");
                    RaisePropertyChanged("TaxLotsTotalSharesInOrder");
                }
            }
        }

        /// <summary>
        /// Gets the total quantity of shares within the order ticket.
        /// </summary>
        /// <value>Quantity of unspecified and/or specified shares.</value>
        public long TaxLotsTotalSharesInOrder
        {
            get
            {
                // Equals the order quantity when it is at least SpecifiedShares; otherwise it
                // equals SpecifiedShares. For example, quantity 100 with 150 specified gives 150.
                return UnspecifiedShares + SpecifiedShares;
            }
        }

        /// <summary>
        /// Gets a string stating that shares not chosen from the selected tax lots will be sold using the default tax lot sort order.
        /// </summary>
        /// <value>Message stating the fate of unspecified shares.</value>
        public string UnspecifiedSharesMessage
        {
            get
            {
                return (TradeItem.Quantity ?? 0) > 0 ? DefaultUnspecifiedSharesMessage : string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the message to indicate when the taxlot is missing.
        /// </summary>
        /// <value>Missing taxlot message.</value>
        public string TaxLotsMissingMessage
        {
            get
            {
                return _taxLotsMissingMessage;
            }

            set
            {
                if (_taxLotsMissingMessage != value)
                {
                    _taxLotsMissingMessage = value;
                    RaisePropertyChanged("TaxLotsMissingMessage");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the tax lots are missing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if no tax lots exist; otherwise, <c>false</c>.
        /// </value>
        public bool IsTaxLotsMissing
        {
            get
            {
                // True only after loading has finished and produced a null list, so the missing
                // message does not show while the lots are still loading.
                return IsTaxLotsLoaded && TaxLots == null;
            }
        }

        /// <summary>
        /// Gets the list of specified tax lots.
        /// </summary>
        public List<TaxLot> SpecifiedTaxLots
        {
            get
            {
                if (TaxLots != null)
                {
                    // A lot with a null specified quantity counts as not specified.
                    return TaxLots.Where(lot => (lot.QuantitySpecified ?? 0) > 0).ToList();
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the tax lot preview should be enabled based on specified tax lots.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if specified tax lots count is greater than zero; otherwise, <c>false</c>.
        /// </value>
        public bool CanPreviewSpecifiedTaxLots
        {
            get
            {
                // Specific-lot preview is blocked for the "B", "BOPEN", "BCLOSE" and "BH" order
                // type codes.
                if (SpecifiedTaxLots != null && SpecifiedTaxLots.Count > 0 && TradeItem.OrderType != null
                    && !"B".Equals(TradeItem.OrderType.Code) && !"BOPEN".Equals(TradeItem.OrderType.Code)
                    && !"BCLOSE".Equals(TradeItem.OrderType.Code) && !"BH".Equals(TradeItem.OrderType.Code)
                    && CanTradeSpecificLots)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The show the NASD link when there is text in the field
        /// </summary>
        public bool IsNASDLinkVisible
        {
            get 
            { 
                return !string.IsNullOrEmpty(TradeItem.AddDisclosureMessage) && TradeItem.AddDisclosureMessage.Contains("NASD"); 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [load and fee link visible].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [load and fee link visible]; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoadAndFeeLinkVisible
        {
            get
            {
                return IsMutualFund && TradeItem.LoadOrFee > 0
                    && TradeOperationType.Verify.Equals(TradeItem.TradeState)
                    && !string.IsNullOrWhiteSpace(TradeItem.AddDisclosureMessage);
            }
        }

        /// <summary>
        /// After clicking the submit button this is the DialogResult that gets exported back to the parent viewmodel.
        /// </summary>
        public bool DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsVisible
        /// </summary>
        public bool IsETFProspectusLinkVisible
        {
            get
            {
                if (TradeItem != null && TradeItem.TradeState == TradeOperationType.Verify)
                {
                    if (TradeItem.IsExchangeTradedFund && 
                        (TradeItem.TradeAction.Key == Actions.Buy || 
                            TradeItem.TradeAction.Key == Actions.SellShort))
                    {
                        // The ETF prospectus link is hidden when the order replaces an existing
                        // one.
                        return !TradeItem.IsReplace;
                    }
                }
                
                return false;
            }
        }

        /// <summary>
        /// Gets the quantity increment, which is one for options and one hundred otherwise.
        /// </summary>
        public double IncrementValue
        {
            get
            {
                if (TradeItem != null && TradeItem.Security != null && TradeItem.Security.Type == SecurityType.Option)
                {
                    return 1;
                }

                return 100;
            }
        }

        #region Custom GTC Date

        /// <summary>
        /// Gets or sets a value indicating whether ShowCustomGTC is true or false.
        /// </summary>
        public bool ShowCustomGTC
        {
            get
            {
                return _showCustomGTC;
            }

            set
            {
                if (this._showCustomGTC != value)
                {
                    this._showCustomGTC = value;
                    // The tool size is updated before the change notification, so the layout
                    // already accounts for the custom GTC controls when the view reacts.
                    UpdateTradeToolSize();
                    this.RaisePropertyChanged(ShowCustomGTCPropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Gets the current date.
        /// </summary>
        public DateTime CurrentDate
        {
            get
            {
                return SessionModelData.DratefenTime.Value;
            }
        }

        /// <summary>
        /// Gets or sets the value of GTCDate.
        /// </summary>
        public DateTime? GTCDate
        {
            get => _gtcDate;
            set
            {
                if (_gtcDate != value)
                {
                    _gtcDate = value;
                    // The date is pushed to the TradeItem and the tool context before
                    // SetGTCDateTime runs, so it works on the new date.
                    TradeItem.GtcExpirationDate = _gtcDate;
                    UpdateContextGTCDate(_gtcDate);
                    SetGTCDateTime(true);
                    RaisePropertyChanged(GTCDatePropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of GTCTime.
        /// </summary>
        public Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.TimeMenuItem GTCTime
        {
            get => _gtcTime;
            set
            {
                if (_gtcTime != value)
                {
                    _gtcTime = value;
                    // A null time menu item stores a null expiry time and removes the context
                    // entry.
                    TradeItem.GtcExpirationTime = _gtcTime?.DateTimeItem;
                    UpdateContextGTCTime(TradeItem.GtcExpirationTime);
                    RaisePropertyChanged(GTCTimePropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of FormattedGTCTime.
        /// </summary>
        public string FormattedGTCTime
        {
            get
            {
                if (GTCDate.HasValue)
                {
                    // This throws when GTCTime is null while a date is set.
                    return GTCTime.DateTimeItem.ToString("hh:mm tt");
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the list of GTC Time.
        /// </summary>
        public ObservableCollection<TimeMenuItem> GTCTimeList { get; set; }

        /// <summary>
        /// Gets or sets the list of calendar black out Dates.
        /// </summary>
        public CalendarBlackoutDatesCollection BlackoutDates
        {
            get
            {
                return _blackoutDates;
            }

            set
            {
                if (_blackoutDates != value)
                {
                    _blackoutDates = value;
                    RaisePropertyChanged(BlackoutDatesPropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Updates the current context with the specified GTC date.
        /// </summary>
        /// <param name="dateTime">Specified DateTime.</param>
        private void UpdateContextGTCDate(DateTime? dateTime)
        {
            if (dateTime != null)
            {
                // Storing the value in the tool context keeps the GTC date with the tool layout; a
                // null value removes the key instead of storing null.
                ToolLayoutProperties.ToolContext["GTCExpirationDate"] = dateTime;
            }
            else
            {
                if (ToolLayoutProperties.ToolContext.ContainsKey("GTCExpirationDate"))
                {
                    ToolLayoutProperties.ToolContext.Remove("GTCExpirationDate");
                }
            }
        }

        /// <summary>
        /// Updates the current context with the specified GTC time.
        /// </summary>
        /// <param name="dateTime">Specified DateTime.</param>
        private void UpdateContextGTCTime(DateTime? dateTime)
        {
            if (dateTime != null)
            {
                ToolLayoutProperties.ToolContext["GTCExpirationTime"] = dateTime.Value;
            }
            else
            {
                if (ToolLayoutProperties.ToolContext.ContainsKey("GTCExpirationTime"))
                {
                    ToolLayoutProperties.ToolContext.Remove("GTCExpirationTime");
                }
            }
        }

        #endregion GTC Date

        /// <summary>
        /// Gets the collection of Positions.
        /// </summary>
        public ReadOnlyObservableCollection<Position> Positions
        {
            get => _positions;

            // Keeping this Setter in-case the settlement view re-binds to the position collection
            set
            {
                if (_positions != value)
                {
                    _positions = value;
                    RaisePropertyChanged("Positions");
                }
            }
        }

        /// <summary>
        /// Gets or sets TaxLots Sort Description
        /// </summary>
        public SortDescription TaxLotsSortDescription{ get; set;}

        /// <summary>
        /// Gets the sort description to by purchase date
        /// </summary>
        public SortDescription DefaultTradeLotsSortDescription
        {
            get
            {
                // SortDescription is a struct, so a null PropertyName means it has not been set
                // yet. It is then created once, sorting newest acquired first.
                if (_defaultTradeLotsSortDescription.PropertyName == null)
                {
                    _defaultTradeLotsSortDescription = new SortDescription("DateAcquiredColumn", ListSortDirection.Descending);
                }

                return _defaultTradeLotsSortDescription;
            }
        }

        /// <summary>
        /// Get or set preview field height
        /// </summary>
        public double PreviewFieldHeight
        {
            get
            {
                return _previewFieldHeight;
            }

            set
            {
                if (_previewFieldHeight != value)
                {
                    _previewFieldHeight = value;
                    RaisePropertyChanged(PreviewFieldHeightPropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Gets and sets The HardToBorrowService .
        /// </summary>
        public IHardToBorrowService HardToBorrowService { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not to show HTB Info.
        /// </summary>
        public bool ShowHTBInfo
        {
            get
            {
                // HTB information applies only to "SH" actions on equities.
                return TradeItem.TradeAction != null
                        && TradeItem.Security != null
                        && "SH".Equals(TradeItem.TradeAction.Code)
                        && SecurityType.Equity.Equals(TradeItem.Security.Type);
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not to show HTB Info.
        /// </summary>
        public bool ShowHTBInfoInPreview
        {
            get
            {
                return ShowHTBInfo && TradeItem.Security.HardToBorrow != null && TradeItem.Security.HardToBorrow.IsHTBInPreviewConfirm;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not to show the HTB Label
        /// </summary>
        public bool ShowHTBLabelOrToolTip
        {
            get
            {
                // A replace order hides the label only when HTB data exists and the shortable
                // quantity is exactly zero.
                return !this.TradeItem.IsReplace || this.TradeItem.Security.HardToBorrow == null
                       || this.TradeItem.Security.HardToBorrow.ShortableShareQuantity != 0;
            }
        }

        /// <summary>
        /// Gets the value of the shares position the user owns
        /// </summary>
        private decimal ShareValue
        {
            get
            {
                if (this.Quote != null && this.PositionData != null)
                {
                    // The position quantity is multiplied by the last price cast to decimal. For
                    // example, 200 shares at 12.5 gives 2500.
                    return this.PositionData.Quantity * (decimal)this.Quote.LastPrice;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the tag to be a mutual fund tag
        /// </summary>
        private bool IsMutualFund
        {
            get
            {
                return TradeItem.Security != null
                    && (SecurityType.MutualFund.Equals(TradeItem.Security.Type) || SecurityType.MutualFundCash.Equals(TradeItem.Security.Type));
            }
        }

        /// <summary>
        ///     Raises the quote changed event to tell client the quote has been updated.
        /// </summary>
        protected override void OnQuoteChanged()
        {
            // Runs the base quote handling first; the rest of this method resets and reseeds the
            // ticket for the new quote, so every quote arrival wipes the current errors and GTC
            // expiry.
            base.OnQuoteChanged();

            if (Quote != null)
            {
                // clear errors
                ClearAllErrors();
                TradeItem.ClearAllErrors();
                // Clearing the GTC date also writes null into TradeItem.GtcExpirationDate and
                // removes the key from the tool context, so a custom expiry never carries over to
                // a new symbol.
                GTCDate = null;
                GTCTime = null;

                // Overriding yellow field border for 3/6 status conditions
                switch (QuoteItem.Quote.Security.Type)
                {
                    case SecurityType.Cash:
                    case SecurityType.Unknown:
                        // When a mutual fund exchange symbol is entered, the error goes on that
                        // field and the ticket is left intact; otherwise the whole ticket is
                        // cleared and the error goes on Symbol.
                        if (!string.IsNullOrWhiteSpace(this.MFExchangeSymbol))
                        {
                            this.SetError("MFExchangeSymbol", "Unknown symbol");
                        }
                        else
                        {
                            this.TradeItem.Clear(true);
                            this.SetError("Symbol", "Unknown symbol");
                        }

                        break;

                    default:
                        // The ticket is populated only when no mutual fund exchange symbol is set,
                        // so an exchange entry never overwrites the ticket's security.
                        if (string.IsNullOrWhiteSpace(MFExchangeSymbol))
                        {
                            this.TradeItem.IsSecurityAvailableAsMarginPosition = IsSecurityAvailableAsMarginInPositions(
                                TradeItem.IsRestriction81Enabled);
                            // The security is assigned before the lists are refreshed, so the
                            // action, order type, TIF and condition views can filter on it.
                            this.TradeItem.Security = Quote.Security;

                            TradeItem.ActionList.View.Refresh();
                            TradeItem.OrderTypeList.View.Refresh();
                            TradeItem.TIFList.View.Refresh();
                            TradeItem.ConditionList.View.Refresh();

                            // The condition is reset to None here; the preference defaults further
                            // down may replace it.
                            TradeItem.Condition = Trade.AllConditionList.FirstOrDefault(t => t.Key == Conditions.None);
                            GetTradeCategoryType();
                            GetTradeQuantityType();
                            RaisePropertyChanged("CanSkipPreview");

                            // Apply the trade preference defaults in Quote Entry
                            if (this._tradePreference != null && this.TradeItem.TradeState == TradeOperationType.Edit)
                            {
                                if (QuoteItem.Quote.Security.Type == SecurityType.Option)
                                {
                                    // The option agreement dialog is modal, so the option defaults
                                    // below are applied only after it closes, whatever the user
                                    // chose in it.
                                    if (AccountData != null && !AccountData.Indicators.IsOptionAgree)
                                    {
                                        var dialog = ClassFactory.CreateInstance<ATModalWindow>("OptionAgreementView");
                                        dialog.DataContext = this;
                                        dialog.ShowDialog();
                                    }

                                    // A preference quantity of zero or less keeps the current
                                    // quantity instead of blanking it.
                                    if (_tradePreference.OptionQuantity > 0)
                                    {
                                        this.TradeItem.Quantity = _tradePreference.OptionQuantity;
                                    }

                                    // The option TIF, condition and order type are always
                                    // replaced; when no entry matches the preference,
                                    // FirstOrDefault sets them to null.
                                    this.TradeItem.TIF = Trade.AllTIFList.Where(o => o.Code.ToString().Equals(this._tradePreference.OptionTIF)).FirstOrDefault();
                                    this.TradeItem.Condition = Trade.AllConditionList.Where(o => o.Code.ToString().Equals(this._tradePreference.OptionCondition)).FirstOrDefault();
                                    this.TradeItem.OrderType = Trade.AllOrderTypeList.Where(orderType => orderType.Description.Equals(this._tradePreference.OptionOrderType)).FirstOrDefault();
                                }
                                else
                                {
                                    if (_tradePreference.StockQuantity > 0)
                                    {
                                        this.TradeItem.Quantity = _tradePreference.StockQuantity;
                                    }

                                    // Unlike the option path, a blank stock TIF preference leaves
                                    // the current TIF unchanged.
                                    if (!string.IsNullOrWhiteSpace(_tradePreference.StockTIF))
                                    {
                                        this.TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(o => o.Code.ToString().Equals(this._tradePreference.StockTIF));
                                    }

                                    // Stock conditions are matched on Code directly, while option
                                    // conditions are matched on Code.ToString() against a string.
                                    this.TradeItem.Condition = Trade.AllConditionList.FirstOrDefault(o => o.Code == this._tradePreference.StockCondition);
                                    this.TradeItem.OrderType = Trade.AllOrderTypeList.Where(orderType => orderType.Description.Equals(this._tradePreference.StockOrderType)).FirstOrDefault();

                                    // A stock TIF preference of "U" also applies the preference's
                                    // GTC expiry values.
                                    if ("U".Equals(_tradePreference.StockTIF))
                                    {
                                        AssignGTCValues(_tradePreference);
                                    }
                                }
                            }

                            // update tradeType and action menu items
                            TradeItem.RaiseProperty("IsTradeTypeVisible");

                            // The owned shares must be refreshed before the owned-share and
                            // specific-lot properties are raised, so bindings read the values for
                            // the new security.
                            GetOwnedShares();
                            RaisePropertyChanged(OwnedSharesPropertyChangedEventArg);
                            RaisePropertyChanged(OwnedSharesLongDescriptionPropertyChangedEventArg);
                            RaisePropertyChanged(CanTradeSpecificLotsChangedEventArgs);
                        }

                        break;
                }

                // Seeding happens once for the life of this view model, on the first non-null
                // quote, and never again for later quotes.
                if (!_isSeedingComplete)
                {
                    this.SeedTicket();
                    _isSeedingComplete = true;
                }
            }

            // Raised even when the quote is null, because the increment depends on the security
            // type.
            RaisePropertyChanged("IncrementValue");
        }

        /// <summary>
        /// Update Trading Profile Data
        /// </summary>
        public void UpdateTradingProfileData(string accountNumber)
        {
            // A blank account number sends no request, so the profile data stays as it was.
            if(!string.IsNullOrWhiteSpace(accountNumber))
            {
                var request = new Request<string, ResponseWrapper<TradingProfileData>>(accountNumber, this.OnTradeProfileRequestComplete);
                request.Invoke(TradingProfileService.Value);
            }
        }
    }
}
