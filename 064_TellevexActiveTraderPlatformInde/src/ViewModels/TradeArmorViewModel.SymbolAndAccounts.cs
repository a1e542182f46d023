namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.AdvancedChart.Common.Contracts;
    using Tellevex.AdvancedChart.Common.Enums;
    using Tellevex.AdvancedChart.Common.Models;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.WealthLab.Chart.Enums;

    /// <summary>
    /// This is the main ViewModel for the TradeArmor screen. It handles creation
    /// of Conditional Trades, such as OCO and TSO.
    /// </summary>
    public partial class TradeArmorViewModel : BaseQuoteViewModel, ITradeArmorViewModel
    {
        #region Contextualization

        /// <summary>
        /// Uses account preferences to set default account
        /// </summary>
        private void SetDefaultAccount()
        {
            // Set Default Account
            SelectedAccount = TradableAccounts.FirstOrDefault(
                acct => acct.Number.Equals(GlobalPreferences.DefaultAccountNumber));

            // If default not found, set first account
            if (SelectedAccount == null && TradableAccounts.Any())
            {
                SelectedAccount = TradableAccounts.First();
            }
        }

        /// <summary>
        /// Gets Accounts and Positions from Context ViewModel.
        /// Registers to wait for updates.
        /// </summary>
        private void GetAccountsAndPositions()
        {
            // These are assigned even when the context has not finished loading, so they may be
            // empty or incomplete until the PropertyChanged handler runs again.
            Accounts = ContextViewModel.Accounts;
            Positions = ContextViewModel.Positions;

            // If Positions not available yet, register to get it later
            if (!ContextViewModel.HasAccounts || !ContextViewModel.HasPositions)
            {
                // Removing before adding keeps exactly one subscription when this method runs more
                // than once while data is still loading; a plain += would make the handler fire
                // once per call.
                ContextViewModel.PropertyChanged -= OnContextViewModelPropertyChanged;
                ContextViewModel.PropertyChanged += OnContextViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// Queries service to get orders
        /// </summary>
        private void GetOrders()
        {
            var orderRequest = new OrderRequest
                {
                    AccountNumber = string.Empty,
                    OrderRequestType = RequestType.GetOpen
                };

            var orderRequestDetails = new Request<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>(
                orderRequest,
                response => OrdersReceived(response));

            orderRequestDetails.Invoke(OrderService);
        }

        /// <summary>
        /// Handles repsonse from Order Service
        /// </summary>
        /// <param name="response">Response from Order Service</param>
        private void OrdersReceived(Response<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>> response)
        {
            // An errored or cancelled response leaves Orders at its previous value and adds no
            // CollectionChanged handler.
            if (response.Result.Status == ResponseStatusCode.Error 
                || response.Result.Status == ResponseStatusCode.Canceled)
            {
                return;
            }

            Orders = response.Result.Response;

            if (Orders != null)
            {
                // A handler is attached to each new collection received; the previous collection's
                // handler is not detached here.
                ((System.Collections.Specialized.INotifyCollectionChanged)Orders).CollectionChanged += OnOrdersCollectionChanged;
            }
        }
        #endregion

        #region Symbol Validation
        /// <summary>
        /// This method attempts to determine what a given symbol is.
        /// </summary>
        /// <param name="symbol">Symbol to determine the instrument type of</param>
        /// <returns>An error message if available.</returns>
        private static string ValidateSymbol(string symbol)
        {
            // The checks run in a fixed order and the first match decides the message, so a symbol
            // matching several rules reports only the earliest one. A null return means the symbol
            // passed every check.
            if (IsOption(symbol))
            {
                return ErrorMsgOptionSymbol;
            }

            if (IsCurrency(symbol))
            {
                return ErrorMsgCurrencySymbol;
            }

            if (IsInternationalSymbol(symbol))
            {
                return ErrorMsgInternationalSymbol;
            }

            if (IsIndex(symbol))
            {
                return ErrorMsgIndexSymbol;
            }

            if (IsMutualFund(symbol))
            {
                return ErrorMsgMutualFundSymbol;
            }

            return null;
        }

        /// <summary>
        /// This method validates a quote for for symbol validation purposes.
        /// </summary>
        /// <param name="quoteItem">the quote item being evaluated</param>
        /// <returns>a flag indicating if the quote item is valid for symbol validation</returns>
        private static bool ValidateQuote(QuoteItem quoteItem)
        {
            // Only a quote whose security type is still None counts as needing symbol-type
            // validation; a null item, a null quote or an invalid quote fails.
            return quoteItem != null
                && quoteItem.Quote != null
                && quoteItem.Quote.IsValidQuote
                && quoteItem.Quote.Security.Type == SecurityType.None;
        }


        #endregion

        #region SymbolSpecificData
        /// <summary>
        /// Executes symbol specific tasks
        /// </summary>
        /// <param name="symbol">Symbol to request data for</param>
        private void GetSymbolSpecificData(string symbol)
        {
            // The chart model may not exist yet; support/resistance is still requested in that
            // case.
            if (_chartModel != null)
            {
                _chartModel.RequestData(symbol);
            }

            GetSupportResistance(symbol);
        }

        /// <summary>
        /// Queries service to get support/resistance levels
        /// </summary>
        /// <param name="symbol">Symbol to get support/resistance data for</param>
        private void GetSupportResistance(string symbol)
        {
            // No support/resistance request is made without a valid quote, and Support and
            // Resistance then keep their previous values.
            if (Quote == null || !Quote.IsValidQuote)
            {
                return;
            }

            var supportResistanceRequestObject = new SupportResistanceRequest
            {
                Exchange = "US",
                Symbol = symbol,
                Term = SelectedSupportResistanceHoldingPeriod.NumberOfDays
            };

            var supportResistanceRequest = new Request<SupportResistanceRequest, ResponseWrapper<TradeArmorSupportResistance>>(
                supportResistanceRequestObject,
                response => OnSupportResistanceComplete(response));

            // The request object must be recorded before Invoke, because the response handler
            // compares against it; if the service answers synchronously, recording it afterwards
            // would make the handler discard the valid reply.
            LastSupportResistanceRequest = supportResistanceRequestObject;
            // Support and Resistance are reset to -1 while a request is outstanding, so stale
            // levels from the previous symbol or period are not shown until the new reply arrives.
            Support = -1;
            Resistance = -1;

            supportResistanceRequest.Invoke(SupportResistanceService.Value);
        }

        /// <summary>
        /// Handles response from Support/Resistance Service
        /// </summary>
        /// <param name="response">Reponse from Support/Resistance Service</param>
        private void OnSupportResistanceComplete(Response<SupportResistanceRequest, ResponseWrapper<TradeArmorSupportResistance>> response)
        {
            // Responses that arrive after a newer request has been sent are dropped: only the
            // request object stored in LastSupportResistanceRequest is accepted, compared by
            // reference, so a slow reply for an earlier symbol or holding period cannot overwrite
            // the current levels.
            if (response == null || response.Params != LastSupportResistanceRequest)
            {
              return;
            }

            if (response.Result.Status == ResponseStatusCode.Error 
                || response.Result.Status == ResponseStatusCode.Canceled)
            {
                // On error or cancel, both fields are flagged with the service message and the -1
                // placeholders set before the request stay in place.
                SetError(PropertyNameSupport, response.Result.ErrorMessage);
                SetError(PropertyNameResistance, response.Result.ErrorMessage);
                return;
            }

            Support = response.Result.Response.Support;
            Resistance = response.Result.Response.Resistance;
        }
        #endregion

        /// <summary>
        /// Set slider snap points.
        /// </summary>
        private void SetSnapPoints()
        {
            // Snap points span the year's low to high and are left unchanged when no quote is
            // available.
            if (QuoteItem == null || QuoteItem.Quote == null)
            {
                return;
            }

            SnapPoints = new PriceSliderBarSnapPoints
            {
                LowPrice = QuoteItem.Quote.YearLow,
                HighPrice = QuoteItem.Quote.YearHigh
            };
        }

        /// <summary>
        /// Gets the Chart preferences needed for the embedded chart viewmodel.  Sets it to
        /// use whatever the chart time frequency is set to.
        /// </summary>
        /// <returns>Chart preference for this window.</returns>
        private ChartPreference GetChartPreference()
        {
            var timeScale = new TimeScale
                {
                   TimePeriod = _selectedChartTimeFrequency == null ? TimePeriodType.ThreeMonth : _selectedChartTimeFrequency.TimePeriod,
                   FrequencyScale = _selectedChartTimeFrequency == null ? FrequencyScaleType.Daily : _selectedChartTimeFrequency.FrequencyScale
                };

            var preference = new Preference
                {
                    TimeScale = timeScale,
                    IsHistorySliderExpanded = false
                };

            // Settings are applied to the new preference's settings object, which is skipped by
            // SetChartSettings if it is null.
            SetChartSettings(preference.ChartSettings);
            
            var chartPreference = new ChartPreference {ShowTabHeader = false};
            chartPreference.Preferences.Add(preference);
            return chartPreference;
        }

        /// <summary>
        /// Sets the chart settings that are used in this window.
        /// </summary>
        /// <param name="settings">Chart settings.</param>
        private static void SetChartSettings(ChartSettings settings)
        {
            if (settings != null)
            {
                settings.ChartStyleName = "OHLC";
                settings.PricingAxis = ScaleModeType.Dollars;
                settings.ShowExtendedHours = false;
                settings.ShowWatermark = false;
                settings.ShowVolume = false;
                settings.ShowPreviousClose = false;
                settings.ShowPriceVolumeDistribution = false;
                settings.ShowChartTabs = false;
            }
        }

        /// <summary>
        /// Hides the appropriate controls from the embedded AdvancedChartViewModel.
        /// </summary>
        /// <param name="visibility">Visibilities for the AdvancedChartViewModel</param>
        private void SetChartVisibilities(IAdvancedChartVisibility visibility)
        {
            if (visibility != null)
            {
                visibility.IsCompareVisible = false;
                visibility.IsDatePickersVisible = false;
                visibility.IsDrawVisible = false;
                visibility.IsEventsVisible = false;
                visibility.IsFrequencyBarVisible = false;
                visibility.IsHistoryBarVisible = false;
                visibility.IsHorizontalGridVisible = false;
                visibility.IsIndicatorsVisible = false;
                visibility.IsPriceLabelsVisible = false;
                visibility.IsRightAxisMarginVisible = false;
                visibility.IsSettingsVisible = false;
                visibility.IsTaxLotsVisible = false;
                visibility.IsTechnicalAnalysisVisible = false;
                visibility.IsToolsVisible = false;
                visibility.IsXAxisMarginVisible = false;
                visibility.IsZoomVisible = false;
            }
        }

        /// <summary>
        /// Setup AdvancedChartViewModel settings
        /// </summary>
        /// <param name="viewModel">Advanced chart view model</param>
        private void SetupAdvancedChartViewModel(IAdvancedChartViewModel viewModel)
        {
            if (viewModel != null)
            {
                SetChartSettings(viewModel.ChartSettings);
                SetChartVisibilities(viewModel.Visibilities);
            }
        }

        /// <summary>
        /// Setup TabChartViewModel settings
        /// </summary>
        /// <param name="chartModel">TabChart ViewModel</param>
        private void SetupChartModel(ITabChartViewModel chartModel) 
        {
            // The chart preference is assigned before the embedded view models are configured, and
            // SetupAdvancedChartViewModel and SetChartViewVisibilities both skip nulls.
            chartModel.CurrentView = GetChartPreference();

            SetupAdvancedChartViewModel(chartModel.SelectedAdvancedChartViewModel);
            SetChartViewVisibilities(chartModel.ChartViewVisibility);
        }

        /// <summary>
        /// Hides the appropriate controls from the embedded TabChartViewModel.
        /// </summary>
        /// <param name="visibilities">IChartViewVisibility</param>
        private void SetChartViewVisibilities(IChartViewVisibility visibilities)
        {
            if (visibilities != null)
            {
                visibilities.IsExportVisible = false;
                visibilities.IsPrintVisible = false;
                visibilities.IsSaveChartVisible = false;
                visibilities.IsSymbolEntryPanelVisible = false;
            }
        }

        /// <summary>
        /// Setter for Symbol property.  Checks to see if it's different and then processes the change.
        /// </summary>
        /// <param name="newSymbol">new symbol to process</param>
        /// <remarks>This method should only be used from within the GlobalSymbolChanged method.</remarks>
        private void UpdateSymbol(string newSymbol)
        {
            // Property change is raised only when the value really differs, which avoids sending a
            // notification to bindings for an unchanged symbol.
            if (_symbol != newSymbol)
            {
                _symbol = newSymbol;
                RaisePropertyChanged(PropertyNameSymbol);
            }
        }

        /// <summary>
        /// Implementation of the base class method to process the global symbol changed method.
        /// </summary>
        protected override void GlobalSymbolChanged() 
        {
            if (GlobalContext != null)
            {
                // Going through the Symbol setter, not UpdateSymbol, so the setter's own handling
                // of a new symbol runs.
                Symbol = GlobalContext.Symbol;
            }
        }

        /// <summary>
        /// This method validates if an input symbol is a mutual fund
        /// </summary>
        /// <param name="symbol">the input symbol</param>
        /// <returns>a flag indicating if the symbol is a mutual fund</returns>
        public static bool IsMutualFund(string symbol)
        {
            // A null or empty symbol is never treated as a mutual fund.
            bool mutualFundStatus = false;

            if (!string.IsNullOrEmpty(symbol))
            {
                // Matches exactly five letters ending in X, case-insensitive for the first four;
                // for example "ABCDX" matches, while "ABCX" and "ABCDEX" do not.
                mutualFundStatus = Regex.Match(symbol, "^[a-zA-Z]{4}X$").Success;
            }

            return mutualFundStatus;
        }

        /// <summary>
        /// Creates a OCO trade with the current trade details.
        /// </summary>
        /// <returns>ConfitionalTrade of type TradeType.OneCancelsOther with the details.</returns>
        private ConditionalTrade GetOCOTrade()
        {
            var conditionalTrade = new ConditionalTrade
                {
                    TradeType = ConditionalTrade.ConditionalTradeType.OCO,
                    AccountData = SelectedAccount
                };

            // Add the condition orders.
            conditionalTrade.OrderList.Add(GetConditionOrder(_tradeItemLower));
            // The lower trade is added before the upper one. OCOOrderSubmitted reads status from
            // the lower item only, so both orders are reported through it.
            conditionalTrade.OrderList.Add(GetConditionOrder(_tradeItemUpper));

            return conditionalTrade;
        }

        /// <summary>
        /// Creates a condition order with the given trade.
        /// </summary>
        /// <param name="trade">the input trade of the condition order</param>
        /// <returns>the constitional trade with the condition order</returns>
        private ConditionOrder GetConditionOrder(Trade trade)
        {
            // Both legs are built as sell-side condition orders. Time in force, trade type,
            // condition, quantity and expiration alert days come from the shared _tradeItem, so
            // the two legs always carry the same values for these.
            var conditionOrder = new ConditionOrder(SectionType.Sell)
            {
                TradeItem = trade
            };

            if (Quote != null)
            {
                // Without a quote the trade keeps whatever Security it already had.
                conditionOrder.TradeItem.Security = Quote.Security;
            }

            conditionOrder.TradeItem.AccountData = SelectedAccount;
            conditionOrder.TradeItem.TIF = _tradeItem.TIF;
            conditionOrder.TradeItem.TradeType = _tradeItem.TradeType;
            conditionOrder.TradeItem.Condition = _tradeItem.Condition;
            conditionOrder.TradeItem.Quantity = _tradeItem.Quantity;
            // The skip-preview and skip-confirm flags are captured on each order when it is built,
            // so later changes to these settings do not affect an order already created.
            conditionOrder.TradeItem.IsSOP = CanSkipPreview;
            conditionOrder.TradeItem.IsSOC = CanSkipConfirm; 
            conditionOrder.TradeItem.GtcExpirationAlertSettingDays = _tradeItem.GtcExpirationAlertSettingDays;

            return conditionOrder;
        }

        /// <summary>
        /// Handles the response from submitting an OCO conditional.
        /// </summary>
        /// <param name="response">the response from submitting an OCO conditional</param>
        private void OCOOrderSubmitted(Response<ConditionalTrade, ResponseWrapper<ConditionalTrade>> response)
        {
            try
            {
                // Update the tradeItem with the LowerSideTrade's info that we actually sent to the backend.
                // We need to do this because there are places in the xaml that use TradeItem. This is less
                // intrusive than modifying all the xaml bindings to use the concept of upper and lower.
                TradeItem.IsReplace = TradeItemLower.IsReplace;
                TradeItem.TradeState = TradeItemLower.TradeState;
                TradeItem.StatusMessage = TradeItemLower.StatusMessage;

                // Both the overall response status and the lower leg's own status must be free of
                // errors to count as success; either error leads to the error dialog branch.
                if (response.Result.Status != ResponseStatusCode.Error
                    && TradeItemLower.TradeRequestStatus != ResponseStatusCode.Error)
                {
                    // Update OCO Preview Panel
                    RaisePropertyChanged(PropertyNameDisplayTrailingDetails);
                    TradeItemLower.RaiseTradeChangesForDatatriggers();
                    TradeItemUpper.RaiseTradeChangesForDatatriggers();

                    // Clear the trades on a successful submit.
                    if (Trade.TradeOperationType.Submit.Equals(TradeItemLower.TradeState))
                    {
                        // The items are cleared only when the lower leg's state is Submit; a
                        // preview keeps them so the user can still submit.
                        ClearTradeArmorTradeItems();
                    }

                    // This branch is for a replace request. After skip-preview it goes straight on
                    // to submit; after skip-confirm it either shows the warning as a submitted
                    // state or closes. The return skips the warning and close logic below.
                    if (TradeItemLower.IsReplace && Trade.TradeOperationType.ReplacedRequest == TradeItemLower.TradeState)
                    {
                        if (TradeItemLower.TradeOperation == Trade.TradeOperationType.Preview && TradeItemLower.IsSOP) // Check for SOP
                        {
                            WarningMessage = TradeItemLower.StatusMessage;
                            // This resubmits automatically, so this handler runs again for the
                            // submit response; that later pass falls into the skip-confirm branch.
                            SubmitOCOOrder(); 
                        }
                        else if (Trade.TradeOperationType.Submit == TradeItemLower.TradeOperation && TradeItemLower.IsSOC)
                        {
                            if(!string.IsNullOrEmpty(WarningMessage))
                            {
                                TradeItemLower.TradeState = Trade.TradeOperationType.Submit;
                                TradeItem.TradeState = Trade.TradeOperationType.Submit;
                            }
                            else
                            {
                                CloseTrade();
                            }
                        }

                        return;
                    }

                    if (!TradeItemLower.IsReplace || !TradeItemLower.IsSOP)
                    {
                        // The warning shows the status message only for a preview, or for a submit
                        // sent with skip-preview, where no preview was displayed; in every other
                        // case it is cleared.
                        WarningMessage = Trade.TradeOperationType.Preview.Equals(TradeItemLower.TradeState) 
                            || (Trade.TradeOperationType.Submit.Equals(TradeItemLower.TradeState) && TradeItemLower.IsSOP)
                                ? TradeItemLower.StatusMessage
                                : string.Empty;
                    }

                    // Check for SOP or SOC
                    if (!IsWarningPresent && ((!TradeItemLower.IsReplace && CanSkipConfirm && TradeItemLower.TradeOperation != Trade.TradeOperationType.Preview) 
                                        || (CanSkipPreview && CanSkipConfirm)))
                    {
                        CloseTrade();
                    }
                }
                else
                {
                    // Message while Preview/Submit
                    string MessageBoxMessage = TradeItemLower.StatusMessage;
                    ATMessageWindow Messagewindow = new ATMessageWindow("TRADE ERROR", MessageBoxMessage, MessageButtonType.Ok, MessageIconType.None);
                    Messagewindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Any exception while handling the response is logged and the trade is cleared, so
                // the screen is not left half-updated.
                Logger.Error(MethodBase.GetCurrentMethod(), ex);
                ClearTrade();
            }
        }

        /// <summary>
        /// Clears the contextual orders.
        /// </summary>
        private void ClearContextualOrders()
        {
            if (ContextualOrders != null
                && ContextualOrders.Count > 0)
            {
                // Items are removed from the end backwards so that indices not yet visited stay
                // valid. Each order's handler is detached before Cleanup so it cannot fire during
                // teardown.
                for (int i = ContextualOrders.Count - 1; i >= 0; i--)
                {
                    TradeArmorOrderStatus orderStatus = ContextualOrders[i];
                    orderStatus.InternalOrderStatus.PropertyChanged -= OnOrderStatusPropertyChanged;
                    orderStatus.Cleanup();
                    ContextualOrders.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Clears the contextual price triggers.
        /// </summary>
        private void ClearContextualPriceTriggers()
        {
            if (ContextualPriceTriggers != null
                && ContextualPriceTriggers.Count > 0)
            {
                for (int index = ContextualPriceTriggers.Count - 1; index >= 0; index--)
                {
                    ContextualPriceTriggers.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Clears the trade armor trade items.
        /// </summary>
        private void ClearTradeArmorTradeItems()
        {
            if (TradeArmorTradeItems != null
                && TradeArmorTradeItems.Count > 0)
            {
                // Removal runs from the end backwards so indices stay valid, and Cleanup runs
                // before each removal while the item is still in the collection.
                for (int i = TradeArmorTradeItems.Count - 1; i >= 0; i--)
                {
                    TradeArmorTradeItem tradeArmorTradeItem = TradeArmorTradeItems[i];
                    tradeArmorTradeItem.Cleanup();
                    TradeArmorTradeItems.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Queries service to get Balance information for the currently selected account
        /// </summary>
        private void LoadBalancesForSelectedAccount()
        {
            var balanceRequest = new BalanceRequest
            {
                Account = SelectedAccount,
                Operation = BalanceRequestType.GetById
            };

            var balanceRequestDetails =
                new Request<BalanceRequest, ResponseWrapper<AccountBalances>>(
                    balanceRequest, response => OnBalanceRequestComplete(response));

            balanceRequestDetails.Invoke(BalanceService.Value);
        }

        /// <summary>
        /// Setup Support/Resistance Holding Periods
        /// </summary>
        private void SetupSupportResistanceHoldingPeriods()
        {
            _supportResistanceHoldingPeriods = new List<SupportResistanceHoldingPeriod>
            {
                new SupportResistanceHoldingPeriod(10, "Support/Resistance (10 Day)", "10 Day"),
                new SupportResistanceHoldingPeriod(20, "Support/Resistance (20 Day)", "20 Day"),
                new SupportResistanceHoldingPeriod(40, "Support/Resistance (40 Day)", "40 Day"),
                new SupportResistanceHoldingPeriod(100, "Support/Resistance (100 Day)", "100 Day"),
                new SupportResistanceHoldingPeriod(250, "Support/Resistance (250 Day)", "250 Day"),
                new SupportResistanceHoldingPeriod(500, "Support/Resistance (500 Day)", "500 Day"),
                new SupportResistanceHoldingPeriod(-1, "Support/Resistance (None)", TradeTicketNone)
            };
            
            RaisePropertyChanged(PropertyNameSupportResistanceHoldingPeriods);
            
            if( _selectedSupportResistanceHoldingPeriod == null )
            {
                // Index 2 is the 40-day period. The default is set only when nothing is selected
                // yet, so an earlier choice survives a rebuild of the list.
                SelectedSupportResistanceHoldingPeriod = _supportResistanceHoldingPeriods[2];   
            }         
        }

        /// <summary>
        /// Setup Chart Time Frequencies
        /// </summary>
        private void SetupChartTimeFrequencies()
        {
            _chartTimeFrequencies = new List<TradeArmorChartTimeFrequency>
                                        {
                                            new TradeArmorChartTimeFrequency(TimePeriodType.OneDay, FrequencyScaleType.Minute, "Intraday", " (1 minute)"),
                                            new TradeArmorChartTimeFrequency(TimePeriodType.TwoDay, FrequencyScaleType.HalfHour, "2 Day", " (30 minute)"),
                                            new TradeArmorChartTimeFrequency(TimePeriodType.FiveDay, FrequencyScaleType.HalfHour, "5 Day", " (30 minute)"),
                                            new TradeArmorChartTimeFrequency(TimePeriodType.TenDay, FrequencyScaleType.Hourly, "10 Day", " (hourly)"),
                                            new TradeArmorChartTimeFrequency(TimePeriodType.OneMonth, FrequencyScaleType.Daily, "1 Month", " (daily)"),
                                            new TradeArmorChartTimeFrequency(TimePeriodType.ThreeMonth, FrequencyScaleType.Daily, "3 Month", " (daily)"),
                                            new TradeArmorChartTimeFrequency(TimePeriodType.SixMonth, FrequencyScaleType.Weekly, "6 Month", " (weekly)"),
                                            new TradeArmorChartTimeFrequency(TimePeriodType.YTD, FrequencyScaleType.Weekly, "YTD", " (weekly)"),
                                            new TradeArmorChartTimeFrequency(TimePeriodType.OneYear, FrequencyScaleType.Weekly, "1 Year", " (weekly)"),
                                            new TradeArmorChartTimeFrequency(TimePeriodType.TwoYear, FrequencyScaleType.Monthly, "2 Year", " (monthly)"),
                                            new TradeArmorChartTimeFrequency(TimePeriodType.FiveYear, FrequencyScaleType.Monthly, "5 Year", " (monthly)")
                                        };
            
            RaisePropertyChanged(PropertyNameChartTimeFrequencies);
            
            if(_selectedChartTimeFrequency == null)
            {
                // Index 5 is the 3-month daily entry, the same default GetChartPreference falls
                // back to when nothing is selected.
                SelectedChartTimeFrequency = _chartTimeFrequencies[5];
            }
        }

        /// <summary>
        /// Subscribe to collection changes 
        /// </summary>
        /// <param name="account">Account to subscribe for changes in Position data</param>
        private void SubscribeToPositionChanges(Account account)
        {
            // Register Position Collection changed
            if (account == null || Positions == null)
            {
                return;
            }

            ReadOnlyObservableCollection<Position> positions;
            // Positions are keyed by account number. An account with no entry is skipped silently,
            // so no handler is attached or detached for it.
            if (Positions.TryGetValue(account.Number, out positions))
            {
                ((INotifyCollectionChanged)positions).CollectionChanged += OnPositionsCollectionChanged;
            }
        }

        /// <summary>
        /// Unsubscribe to collection changes 
        /// </summary>
        /// <param name="account">Account to unsubscribe for changes in Position data</param>
        private void UnsubscribeFromPositionChanges(Account account)
        {
            if (account == null || Positions == null)
            {
                return;
            }

            ReadOnlyObservableCollection<Position> positions;
            if (Positions.TryGetValue(account.Number, out positions))
            {
                ((INotifyCollectionChanged)positions).CollectionChanged -= OnPositionsCollectionChanged;
            }
        }

        /// <summary>
        /// Response event handler of position collection changes
        /// </summary>
        /// <param name="sender">Positions collection</param>
        /// <param name="e">NotifyCollectionChangedEventArgs</param>
        private void OnPositionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Retrigger Contextual Position
            SetContextualPosition();
        }
    }
}
