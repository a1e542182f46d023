/*
 * Drives the option chain view when the user changes a filter or symbol, and issues the service
 * requests that reload the chain. Menu objects raise change events, and handlers here react by
 * clearing the display collections (_optionChainDisplay, _itemsByDate) and either rebuilding them
 * from the single-leg legs already loaded or requesting new data. RequestOptionChain fetches the
 * single-leg chain, and its callback OptionChainReceived fills _optionLegs and _optionChain. Only
 * after that can RequestMultiLegOptionChain build a spread request, because it refuses to run
 * while _optionChain is empty. Menus are rebuilt by unhooking the old menu's event, creating a new
 * menu, hooking it and reselecting the previous choice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionChainViewModel : BaseQuoteViewModel, IOptionChainViewModel
    {
        private void OnStrategyFilterChanged(object sender, StrategyFilterChangedEventArgs strategyFilterChangedEventArgs)
        {
            // Any exception is logged and swallowed, so a failure part way through can leave the
            // strategy, filters and display partly updated.
            try
            {
                var newCurrentStrategy = strategyFilterChangedEventArgs.SelectedOptionStrategy;
                var prevStrategy = CurrentStrategy;
                CurrentStrategy = newCurrentStrategy;
                // The option type menu is rebuilt and the drawer closed even when the same
                // strategy is picked again, before the early return below.
                InitializeOptionTypesMenu(OptionTypeList);
                _closeDrawerCommand.Execute(null);

                // If user selects the same option strategy just do nothing.
                if (Equals(prevStrategy, strategyFilterChangedEventArgs.SelectedOptionStrategy))
                {
                    return;
                }

                SetDisplayColumns();
                VolAndOIFilters.ClearVolAndOIFilters();
                ErrorText = string.Empty;
                StartExpirationDate = DateTime.MinValue;
                EndExpirationDate = DateTime.MinValue;
                _nearFarDates = new NearFarDates();
                RaisePropertyChanged("NearFarDates");
                ChangedCallsToPutsOrPutsToCalls = prevStrategy.IsSingleLegOptionStrategy() && newCurrentStrategy.IsSingleLegOptionStrategy()
                                                && prevStrategy.IsSingleSpreadOptionStrategy() && newCurrentStrategy.IsSingleSpreadOptionStrategy();

                
                // Multi-leg strategies that take no offset have their offset filter reset, so a
                // stale offset is not sent in the next spread request.
                if (CurrentStrategy.IsMultiLegOptionStrategy() && !CurrentStrategy.IsMLOStrategyWithOffset())
                {
                    ClearOffsetFilter();
                }

                SetStrikeFilterMenu(CurrentStrategy, prevStrategy);

                // With no symbol loaded there is no chain to rebuild, so only the menu and filter
                // state changes above take effect.
                if (string.IsNullOrWhiteSpace(_selectionSymbol))
                {
                    return;
                }

                // Quote handlers on the old chain are removed before the display is rebuilt.
                _optionChainDisplay.Clear();
                _itemsByDate.Clear();
                _optionChain.ClearOptionSideQuoteEventHandlers();
                
                // Going from single-leg to multi-leg, the already loaded legs stay in
                // _optionChain, so spreads can be requested at once without fetching the chain
                // again.
                if (prevStrategy.IsSingleLegOptionStrategy() && newCurrentStrategy.IsMultiLegOptionStrategy())
                {
                    SelectExpirationDates();
                    RaisePropertyChanged("StrikeFilters");
                    RequestMultiLegOptionChain();
                }
                else if (prevStrategy.IsMultiLegOptionStrategy() && newCurrentStrategy.IsSingleLegOptionStrategy())
                {
                    RaisePropertyChanged("StrikeFilters");
                    // Going from multi-leg back to single-leg, the display is rebuilt locally from
                    // _optionLegs, which was kept from the last single-leg response, so no new
                    // request is sent.
                    ClearOptionChain();
                    ClearOffsetFilter();
                    _datesToFilterBy.Clear();
                    
                    // Quote streaming is stopped before SubscribeSelectedSymbols subscribes the
                    // rows of the rebuilt display.
                    StopOptionLegQuoteStreaming();
                    SelectExpirationDates();

                    if (_optionLegs != null && _optionLegs.Count > 0)
                    {
                        PopulateOptionChain(_optionLegs);
                        PopulateOptionChainDisplayList();
                        SubscribeSelectedSymbols();

                        if (IsHistogramOn)
                        {
                            _optionChainDisplay.CalculateHistogram(CurrentStrategy);
                        }

                        // In-the-money shading is computed against the underlying's last price.
                        _optionChainDisplay.CalculateInTheMoneyShading(Quote.LastPrice);
                    }
                    else if (!string.IsNullOrEmpty(_selectionSymbol))
                    {
                        ErrorText = _noOptionsErrorMessage;
                    }
                }
                else if (prevStrategy.IsSingleLegOptionStrategy() && newCurrentStrategy.IsSingleLegOptionStrategy())
                {
                    // Single-leg to single-leg (for example calls to puts) repopulates from the
                    // cached legs with no new request.
                    StopOptionLegQuoteStreaming();
                    SelectExpirationDates();
                    PopulateOptionChain(_optionLegs);
                    PopulateOptionChainDisplayList();

                    SubscribeSelectedSymbols();
                    if (IsHistogramOn)
                    {
                        _optionChainDisplay.CalculateHistogram(CurrentStrategy);
                    }

                    RaisePropertyChanged("IsPutCallRatioVisible");
                }
                else if (prevStrategy.IsMultiLegOptionStrategy() && newCurrentStrategy.IsMultiLegOptionStrategy())
                {
                    // Multi-leg to multi-leg always asks the service for new spreads, because
                    // spread data depends on the strategy name.
                    ChangedCallsToPutsOrPutsToCalls = false;
                    
                    SelectExpirationDates();
                    RequestMultiLegOptionChain();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error in strategy filter change", e);
            }
        }

        private void OnOptionTypeChanged(object sender, OptionTypeChangedEventArgs optionTypeChangedEventArgs)
        {
            var newOptionType = optionTypeChangedEventArgs.SelectedOptionType;
            // Reselecting the current option type does nothing; a different type rebuilds the
            // strategy menu and reloads the chain.
            if (newOptionType != CurrentOptionType)
            {
                CurrentOptionType = newOptionType;
                // The strategy menu depends on the option type (non-standard types build it with
                // the flag set) and keeps the previous strategy if the new menu still offers it.
                InitializeStrategyFiltersMenu(CurrentOptionType);

                if (!String.IsNullOrEmpty(SelectionSymbol))
                {
                    // ClearProperties ends by setting IsOptionChainLoading to false, so the flag
                    // is set back to true only after it.
                    ClearProperties();
                    IsOptionChainLoading = true;
                    RequestOptionChain();
                }
            }
        }

        private void SetStandardOptionType()
        {
            // Selects Standard in the option type menu and copies the menu's choice back into
            // CurrentOptionType, so the two agree.
            RaisePropertyChanged("OptionTypeTooltip");
            OptionTypesFilters.SelectOptionType(OptionTypes.Standard);
            CurrentOptionType = (OptionTypesFilters.SelectedItem as OptionTypeMenuItem).MenuOptionTypes;
        }

        private void OnOffsetFilterChanged(object sender, OffsetFilterChangedEventArgs e)
        {
            // A new offset only changes spread data, so the display is cleared and only the
            // multi-leg request is sent again.
            _optionChainDisplay.Clear();
            _itemsByDate.Clear();
            ErrorText = string.Empty;
            RequestMultiLegOptionChain();
        }

        private void OnVolAndOIFilterChanged(object sender, VolAndOIFilterChangedEventArgs e)
        {
            // The new values are kept in fields so that later rebuilds (strike changes, new
            // chains) can apply them again.
            _volumeFilter = e.Volume;
            _openInterestFilter = e.OpenInt;

            // Stored in the tool context under fixed keys alongside the strike filter values.
            ToolLayoutProperties.ToolContext["Volume"] = _volumeFilter;
            ToolLayoutProperties.ToolContext["OpenInterest"] = _openInterestFilter;

            // Applies the filters only to rows already loaded; rows loaded later get them in
            // OnStrikeFilterChanged or OptionChainReceived.
            _itemsByDate.SelectMany(entry => entry.Value).SetVolumeAndOpenIntFilters(_volumeFilter, _openInterestFilter);
        }

        private void OnStrikeFilterChanged(object sender, StrikeFilterChangedEventArgs strike)
        {
            // Streaming is stopped first because the rows being streamed are cleared below.
            StopOptionLegQuoteStreaming();

            ToolLayoutProperties.ToolContext["StrikeFilter"] = strike.Strike;
            ToolLayoutProperties.ToolContext["ToStrikeFilter"] = strike.ToStrike;
            ToolLayoutProperties.ToolContext["FromStrikeFilter"] = strike.FromStrike;

            _closeDrawerCommand.Execute(null);

            _optionChainDisplay.Clear();
            _itemsByDate.Clear();

            // Single-leg strike filtering is done locally by rebuilding the display list from the
            // loaded chain; the histogram and volume/open-interest filters must be applied again
            // because the rows are new.
            if (IsSingleLeg)
            {
                PopulateOptionChainDisplayList();

                if (IsHistogramOn)
                {
                    _itemsByDate.SelectMany(entry => entry.Value).CalculateHistogram(CurrentStrategy);
                }

                if (_volumeFilter.HasValue || _openInterestFilter.HasValue)
                {
                    _itemsByDate.SelectMany(entry => entry.Value).SetVolumeAndOpenIntFilters(_volumeFilter, _openInterestFilter);
                }

                SubscribeSelectedSymbols();
                return;
            }

            // Multi-leg spreads are filtered by the service, so the strike filter goes into a new
            // spread request instead.
            RequestMultiLegOptionChain();
        }

        protected void InitializeMenus()
        {
            // Order matters: CurrentStrategy must come from the new strategy menu before the
            // option type menu is built, because that step may rebuild the strategy menu and
            // reselect CurrentStrategy.
            StrategyFilters = new StrategyFilterMenuItems(_optionChainPreferences, false);
            StrategyFilters.StrategyFilterChanged += OnStrategyFilterChanged;
            CurrentStrategy = (StrategyFilters.SelectedItem as StrategyFilterMenuItem).MenuOptionStrategy;
            InitializeOptionTypesMenu(OptionTypeList);

            StrikeFilters = new StrikeFilterMenuItems(_optionChainPreferences, true);
            StrikeFilters.StrikeFilterChanged += OnStrikeFilterChanged;

            VolAndOIFilters = new VolAndOIFilterMenuItems();
            VolAndOIFilters.VolAndOIFilterChanged += OnVolAndOIFilterChanged;

            ExportMenu = new ExportMenuItems();
        }

        /// <summary>
        /// Replaces the strategy menu with one built for the given option type and reselects the
        /// strategy that was current before, if the new menu contains it.
        /// </summary>
        protected void InitializeStrategyFiltersMenu(OptionTypes currentOptionType)
        {
            // On the first call there is no previous menu, so SingleLeg is used as the strategy to
            // reselect.
            OptionStrategy prevMenuStrategy = OptionStrategy.SingleLeg;
             if (StrategyFilters != null)
             {
                 prevMenuStrategy = CurrentStrategy;
                 // The old menu's handler is removed so the discarded menu cannot still raise
                 // strategy changes.
                 StrategyFilters.StrategyFilterChanged -= OnStrategyFilterChanged;
             }

            StrategyFilters = new StrategyFilterMenuItems(_optionChainPreferences, currentOptionType != OptionTypes.Standard);
            RaisePropertyChanged("StrategyFilters");
            StrategyFilters.StrategyFilterChanged += OnStrategyFilterChanged;

            // Have to do this check here, because sometimes the root item could be null
            if (StrategyFilters.RootItem != null)
            {
                foreach (var optionStrategy in StrategyFilters.RootItem.Items.OfType<StrategyFilterMenuItem>())
                {
                    // If the previous strategy is not in the new menu, no item is set here and the
                    // menu keeps whatever selection it was built with.
                    if (prevMenuStrategy == optionStrategy.MenuOptionStrategy)
                    {
                        StrategyFilters.SelectedItem = optionStrategy;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the option type menu from the given list and keeps the current option type if
        /// the list still offers it.
        /// </summary>
        protected void InitializeOptionTypesMenu(List<OptionTypes> optionTypeList)
        {
            // A null list leaves the existing menu and its event hook in place and raises no
            // property changes.
            if (optionTypeList == null)
            {
                return;
            }

            // Standard is used unless an earlier menu existed and CurrentOptionType had been set
            // to something other than None.
            var currentOptionType = OptionTypes.Standard;
            if (OptionTypesFilters != null)
            {
                if (CurrentOptionType != OptionTypes.None)
                {
                    currentOptionType = CurrentOptionType;
                }

                OptionTypesFilters.OptionTypeChanged -= OnOptionTypeChanged;
            }

            OptionTypesFilters = new OptionTypeMenuItems(_optionChainPreferences, optionTypeList);
            OptionTypesFilters.OptionTypeChanged += OnOptionTypeChanged;

            // Have to do this check here, because sometimes the root item could be null
            if (OptionTypesFilters.RootItem != null)
            {
                // If there is only one option type, select it and set the option type to standard.
                // Otherwise, set the default option type to whatever option type had been previously defined
                if (OptionTypesFilters.RootItem.Items.Count == 1)
                {
                    OptionTypesFilters.SelectedItem = OptionTypesFilters.RootItem.Items[0];

                    // A one-type menu forces the view back to Standard, and the strategy menu is
                    // rebuilt so it matches standard options.
                    if (currentOptionType != OptionTypes.Standard)
                    {
                        CurrentOptionType = OptionTypes.Standard;
                        InitializeStrategyFiltersMenu(OptionTypes.Standard);
                    }
                }
                else if (OptionTypesFilters.RootItem.Items.Count > 1)
                {
                    foreach (var optionType in OptionTypesFilters.RootItem.Items.OfType<OptionTypeMenuItem>())
                    {
                        if (currentOptionType == optionType.MenuOptionTypes)
                        {
                            OptionTypesFilters.SelectedItem = optionType;
                            break;
                        }
                    }
                }
            }

            RaisePropertyChanged("OptionTypesFilters");
            RaisePropertyChanged(ShowOptionTypeFilterMenuPropertyChangedEventArgs);
            RaisePropertyChanged(IsOptionTypeFilterEnabledPropertyChangedEventArgs);
        }

        private void OnOptionChainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Each new quote for a loaded symbol rebuilds the option type menu and starts a
                // full chain request.
                case "QuoteItem":
                    if (string.IsNullOrWhiteSpace(_selectionSymbol) || (Quote == null))
                    {
                        return;
                    }

                    // An invalid quote only records an error on SelectionSymbol; the chain is
                    // still requested.
                    if (!Quote.IsValidQuote)
                    {
                        SetError("SelectionSymbol", UnknownSymbolError);
                    }

                    InitializeOptionTypesMenu(OptionTypeList);
                    IsOptionChainLoading = true;
                    RequestOptionChain();

                    break;
            }
        }

        private void OnOptionChainPreferencesChanged(object sender, PropertyChangedEventArgs e)
        {
            // Preference changes only update the columns when the view is not docked; added
            // columns apply only to single-leg strategies.
            if (e.PropertyName.Equals("PreferenceData") && !IsDocked)
            {
                SetDisplayColumns();

                if (_currentStrategy.IsSingleLegOptionStrategy())
                {
                    SetAddColumnList();
                }
            }
        }

        /// <summary>
        /// Resets the loaded chain, spreads, date selections and display so a new chain can be
        /// requested, and stops streaming first.
        /// </summary>
        protected void ClearProperties()
        {
            StopOptionChainStreaming();
            IsDrawerOpen = false;
            ClearOffsetFilter();

            // While seeding is in progress the strike and volume/open-interest filters are kept
            // rather than reset.
            if (!_seedingInProgress)
            {
                ClearStrikeFilter();
                VolAndOIFilters.ClearVolAndOIFilters();
            }

            _datesToFilterBy.Clear();
            _expirationDates.Clear();
            _optionChainDisplay.Clear();
            _itemsByDate.Clear();
            // Nulling _optionChain makes RequestMultiLegOptionChain report no options until a new
            // chain is received.
            _optionChain = null;
            if (_optionLegs != null)
            {
                _optionLegs.Clear();
            }

            _multiLegOptionChain = null;
            _optionSpreads = null;
            _optionSpreadRequest = null;
            IsOptionChainLoading = false;
        }

        private void ClearStrikeFilter()
        {
            // Acts only when no strike filter is selected; an existing selection is left alone.
            if (CurrentStrikeFilter != StrikeFilter.None)
            {
                return;
            }

            // Falls back to the default single-leg filter when there are no preferences or the
            // stored value is not a defined StrikeFilter.
            if (_optionChainPreferences == null || !Enum.IsDefined(typeof(StrikeFilter), _optionChainPreferences.DefaultStrikeFilter))
            {
                StrikeFilters.SelectDefaultSLOStrikeFilter();
                return;
            }
            
            var newStrikeFilter = (StrikeFilter)_optionChainPreferences.DefaultStrikeFilter;

            // The preferred filter is used only if it is a single-leg filter; None or a multi-leg
            // filter falls back to the default.
            if (newStrikeFilter == StrikeFilter.None || !newStrikeFilter.IsSingleLegStrikeFilter())
            {
                StrikeFilters.SelectDefaultSLOStrikeFilter();
                return;
            }

            StrikeFilters.SelectStrikeFilter(newStrikeFilter);
        }

        /// <summary>
        /// Splits the selection symbol into a base symbol and an exchange code after the first dot,
        /// returning false when the code is rejected.
        /// </summary>
        protected bool UpdateSymbolAndExchangeCode()
        {
            _exchangeCode = string.Empty;
            SymbolWithNoExchangeCode = string.Empty;

            if (!string.IsNullOrWhiteSpace(_selectionSymbol))
            {
                int index = _selectionSymbol.IndexOf(".");
                // For example "ABC.xy" has its first dot at index 3, so the code is "XY" and, if
                // the check accepts it, SymbolWithNoExchangeCode becomes "ABC". A leading dot
                // (index 0), no dot, or an index symbol keeps the whole symbol and an empty code.
                if (index > 0 && !IsIndex(_selectionSymbol))
                {
                    _exchangeCode = _selectionSymbol.Substring(index + 1).ToUpper();

                    if (!_exchangeCode.IsValidFPSExchangeCode())
                    {
                        SetError("SelectionSymbol", "Unknown options exchange");
                        return false;
                    }

                    SymbolWithNoExchangeCode = _selectionSymbol.Substring(0, index);
                }

                // When no split took place, the base symbol is the full selection symbol.
                SymbolWithNoExchangeCode = string.IsNullOrEmpty(SymbolWithNoExchangeCode) ? _selectionSymbol : SymbolWithNoExchangeCode;
            }

            return true;
        }

        /// <summary>
        /// Requests for new option chain
        /// </summary>
        protected void RequestOptionChain()
        {
            // Option statistics are subscribed along with the chain request for the same symbol.
            SubscribeOptionStats();

            var optionChainRequest = new OptionChainRequest(_selectionSymbol, CurrentOptionType);
            // The request is kept in a field and its result comes back through
            // OptionChainReceived.
            _optionChainRequest = new Request<OptionChainRequest, List<OptionLeg>>(optionChainRequest, OptionChainReceived);
            QuoteService.Subscribe(_optionChainRequest);
        }

        /// <summary>
        /// Gets multi-leg option chains
        /// </summary>
        public void RequestMultiLegOptionChain()
        {
            ErrorText = string.Empty;

            // Spreads are built from the loaded single-leg chain, so without it the request is not
            // sent and the no-options message is shown.
            if (_optionChain == null || _optionChain.Count == 0)
            {
                ErrorText = _noOptionsErrorMessage;
                return;
            }

            var optionSpreadRequest = new SpreadDataRequest()
            {
                Symbol = this.SymbolWithNoExchangeCode,
                StrategyName = Enum.GetName(typeof(OptionStrategy), _currentStrategy),
                Offset = CurrentOffset,
                StrikeFilter = CurrentStrikeFilter.GetDalbeBexMoneyFilter(),
                Exchange = _exchangeCode
            };

            // Fills the expiration range either as a list of dates or as start and end dates,
            // depending on the strategy and the selected dates.
            optionSpreadRequest.SetExpirationDateRange(_datesToFilterBy, StartExpirationDate, EndExpirationDate, _currentStrategy);

            // Check to make sure we can either use ExpirationDateList or first and last date
            if (optionSpreadRequest.IsValidParameterList())
            {
                _optionSpreadRequest = new Request<SpreadDataRequest, ResponseWrapper<SpreadData>>(optionSpreadRequest, OptionSpreadReceived);

                IsOptionChainLoading = true;
                // Earlier spreads are dropped before the new request is sent.
                _optionSpreads = null;
                _optionSpreadRequest.Invoke(OptionChainService);
            }
        }

        /// <summary>
        /// Handles a received option chain
        /// </summary>
        protected void OptionChainReceived(Response<OptionChainRequest, List<OptionLeg>> response)
        {
            // Responses for a symbol or option type that is no longer current are stale and are
            // ignored.
            if (response.Params.RequestSymbol != SelectionSymbol || response.Params.OptionType != CurrentOptionType)
            {
                return;
            }

            // Legs are keyed by contract; if a response repeats a contract, the first leg is kept.
            _optionLegs = new Dictionary<string, OptionLeg>();
            foreach (var optionLeg in response.Result)
            {
                if (!_optionLegs.ContainsKey(optionLeg.Contract))
                {
                    _optionLegs.Add(optionLeg.Contract, optionLeg);
                }
            }

            PopulateOptionChain(_optionLegs);

            // Expiration dates and date selections are filled only when empty, so a reload keeps
            // the user's existing choices.
            if (_expirationDates == null || _expirationDates.Count < 1)
            {
                PopulateExpirationDateList();
                RaisePropertyChanged("ExpirationDates");
            }

            if (_datesToFilterBy == null || _datesToFilterBy.Count < 1)
            {
                SelectExpirationDates(_seedingInProgress);
            }

            if (_optionLegs != null && _optionLegs.Count == 0)
            {
                ErrorText = _noOptionsErrorMessage;
                IsOptionChainLoading = false;
                return;
            }

            // The error text is cleared unless the default expiration filter is set to no
            // expirations.
            if (_optionChainPreferences.DefaultExpirationFilter != (int)ExpirationDateFilter.NoExpirations)
            {
                ErrorText = string.Empty;
            }

            if (IsSymbolRegional)
            {
                PutCallRatio.SetTotals(_optionLegs);
            }

            SubscribeSelectedSymbols();

            // For multi-leg strategies the spread request can only be made now that _optionChain
            // has just been filled.
            if (!IsSingleLeg)
            {
                RequestMultiLegOptionChain();
            }

            // Saved volume and open-interest filters are applied again to the rows built from this
            // response.
            if (_volumeFilter.HasValue || _openInterestFilter.HasValue)
            {
                _itemsByDate.SelectMany(entry => entry.Value).SetVolumeAndOpenIntFilters(_volumeFilter, _openInterestFilter);
            }
        }
    }
}
