/*
 * Holds the option chain view model's bindable state: the selection, filter menus, column lists,
 * diagram data and drawer state. Each setter raises PropertyChanged for itself and for read-only
 * properties that derive from it. SetContext builds the tool context from the selected side and
 * row; it runs on every SelectedSide assignment and before LaunchOptionAnalyticsCommand hands off
 * to the context view model. The SelectionSymbol setter drives symbol changes: it normalizes and
 * checks the symbol, reduces an option symbol to its underlying, clears state, then either
 * requests the chain or sets DisplaySymbol. The strategy, adjusted and histogram setters also
 * write into ToolLayoutProperties.ToolContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using static Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences.OptionChainColumnNames;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionChainViewModel : BaseQuoteViewModel, IOptionChainViewModel
    {
        /// <summary>
        /// When any key value changes, calls SetContext() which populates the ToolContext, 
        /// Records SingleLeg properties if necessary - sets symbol, MLO strike, etc.
        /// SetContext also raises several PropertyChanged events.
        /// </summary>  
        private void SetContext()
        {
            // Clearing first keeps entries from an earlier selection, such as leg contexts added
            // for a multi-leg strategy, out of the new context.
            ContextViewModel.ClearContext();
            Context context = ContextViewModel.BaseContext;
            // ContractName comes from the first LocalContext entry, so LocalContext must hold at
            // least one entry whenever SetContext runs.
            context["ContractName"] = LocalContext[0]["ContractName"];
            ContextViewModel.BaseContext["SecurityType"] = SecurityType.Option;
            ContextViewModel.BaseContext["SeedOptionsIntoMLO"] = true;
            // A single-leg strategy describes one option directly on the base context. Otherwise
            // the base context carries the entered symbol and strategy name, and one child context
            // is added per leg.
            if (IsSingleLeg)
            {
                // The field and the SelectedSide property read the same value. The option symbol
                // has the exchange code from GetActivOptionExchangeCode appended so tools launched
                // from here see the exchange.
                ContextViewModel.BaseContext.Symbol = _selectedSide.Symbol.AppendExchangeCode(
                    _exchangeCode.GetActivOptionExchangeCode());
                ContextViewModel.BaseContext["UnderlyingSymbol"] = Quote != null
                                                                       ? Quote.Security.Symbol
                                                                       : string.Empty;
                ContextViewModel.BaseContext["CallPut"] = SelectedSide.IsCallSide ? "C" : "P";
                // A call cell takes its leg from OptionSide. A put cell takes it from
                // OptionSecondSide, but falls back to OptionSide when the row has no second side.
                // Example: a put cell on a row whose OptionSecondSide is null uses OptionSide's
                // first leg.
                OptionLeg leg = SelectedSide.IsCallSide || SelectedItem.OptionSecondSide == null
                                    ? SelectedItem.OptionSide.Legs.FirstOrDefault()
                                    : SelectedItem.OptionSecondSide.Legs.FirstOrDefault();
                // FirstOrDefault gives null for an empty leg list, and in that case the MLO strike
                // and expiration are simply not written.
                if (leg != null)
                {
                    ContextViewModel.BaseContext["MLOStrike"] = leg.Strike;
                    ContextViewModel.BaseContext["MLOExpiration"] = leg.ExpirationDate;
                }

                // Necessary so that tool with lose context is launched from the option chain grid
                ContextViewModel.BaseContext["FromGrid"] = true;
            }
            else
            {
                ContextViewModel.BaseContext.Symbol = SelectionSymbol;
                ContextViewModel.BaseContext["Strategy"] = CurrentStrategy.GetStringValue();
                // The clicked side only chooses which leg list to walk. Each leg's C/P flag comes
                // from its own SubType, so one strategy can produce a mix of C and P leg contexts.
                if (SelectedSide.IsCallSide)
                {
                    foreach (OptionLeg leg in SelectedItem.OptionSide.Legs)
                    {
                        var legContext = new Context();
                        legContext["MLOStrike"] = leg.Strike;
                        legContext["MLOExpiration"] = leg.ExpirationDate;
                        // The comparison is exact and case-sensitive, so any SubType other than
                        // "Call", including "call", is recorded as "P".
                        legContext["CallPut"] = leg.SubType.Equals("Call") ? "C" : "P";
                        ContextViewModel.AddContext(legContext);
                    }
                }
                else
                {
                    // Unlike the single-leg branch, this branch has no fallback, so a put-side
                    // selection here needs a row whose OptionSecondSide is set.
                    foreach (OptionLeg leg in SelectedItem.OptionSecondSide.Legs)
                    {
                        var legContext = new Context();
                        legContext["MLOStrike"] = leg.Strike;
                        legContext["MLOExpiration"] = leg.ExpirationDate;
                        legContext["CallPut"] = leg.SubType.Equals("Call") ? "C" : "P";
                        ContextViewModel.AddContext(legContext);
                    }
                }
            }
            // These flags read IsSingleLeg, SelectedItem and the context view model, so they are
            // re-raised after every rebuild of the context.
            RaisePropertyChanged("IsFPIAAAvailable");
            RaisePropertyChanged(IsTradeStrategyEnabledPropertyChangedEventArgs);
            RaisePropertyChanged(IsAddToWatchListVisibleEventArgs);
        }

        public ILog Logger { get; set; }

        public IExportManager ExportManager { get; set; }

        /// <summary>
        /// Gets/sets the OptionChainService object used to request an option chain
        /// from the subscription or to populate the option chain column preferences.
        /// </summary>
        [Import()]
        public IOptionChainService OptionChainService { get; set;  }

        /// <summary>
        /// Set in MEF by FormViewModelFactory
        /// Gets/sets the OptionAnalyticsService object used for L2, DMM, and depth requests
        /// </summary>
        [Import()]
        public Lazy<IOptionAnalyticsService> OptionAnalyticsService { get; set; }

        #region For Context Menu

        /// <summary>
        /// This setter and the two that follow raise a notification on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public bool IsRowSelected
        {
            get { return _isRowSelected; }
            set
            {
                _isRowSelected = value;
                RaisePropertyChanged("IsRowSelected");
            }
        }
        public bool IsGridSelected
        {
            get { return _isGridSelected; }
            set
            {
                _isGridSelected = value;
                RaisePropertyChanged("IsGridSelected");
            }
        }
        public bool IsHeaderSelected
        {
            get { return _isHeaderSelected; }
            set
            {
                _isHeaderSelected = value;
                // The addable column list is filled the first time the header is selected while
                // the list is empty, and later header selections reuse it. AddColumnNameList must
                // already exist here; it is created during the first accepted symbol change.
                if (_isHeaderSelected && AddColumnNameList.Count == 0)
                {
                    SetAddColumnList();
                }
                // Both menu-visibility properties are computed from IsHeaderSelected and the
                // column list, so they are raised here rather than in their own setters.
                RaisePropertyChanged("AddColumnNameList");
                RaisePropertyChanged("IsHeaderSelected");
                RaisePropertyChanged("CanShowAddMenuItem");
                RaisePropertyChanged("CanShowRemoveMenuItem");
            }
        }
        public bool CanShowAddMenuItem
        {
            get
            {
                // The Add item appears only for a header click in an undocked tool running a
                // single-leg strategy, with at least one column still available to add.
                return IsHeaderSelected && AddColumnNameList.Count > 0 && _currentStrategy.IsSingleLegOptionStrategy() &&
                       !IsDocked;
            }
        }
        public bool CanShowRemoveMenuItem
        {
            get
            {
                // The bid, ask and context-menu columns of both sides and the strike column can
                // never be removed. Removal is also limited to single-leg strategies, but unlike
                // the Add item it does not check docking.
                return IsHeaderSelected && SelectedColumnName != "PrimaryOption.BidPrice" &&
                       SelectedColumnName != "PrimaryOption.AskPrice" &&
                       SelectedColumnName != "SecondaryOption.BidPrice" &&
                       SelectedColumnName != "SecondaryOption.AskPrice" && SelectedColumnName != "PrimaryOption.CMenu" &&
                       SelectedColumnName != "SecondaryOption.CMenu" &&
                       SelectedColumnName != _strikePriceColumnName && _currentStrategy.IsSingleLegOptionStrategy();
            }
        }
        public string SelectedColumnName
        {
            get { return _selectedColumnName; }
            // No notification is raised here. Because CanShowRemoveMenuItem is refreshed only
            // through the IsHeaderSelected setter, set this value before IsHeaderSelected.
            set { _selectedColumnName = value; }
        }
        public ObservableCollection<IOptionChainColumnInfo> AddColumnNameList { get; set; }
        public string SymbolWithNoExchangeCode { get; set; }

        #endregion

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                // Assigning an equal value does nothing. A real change also raises
                // ErrorTextVisibility, which is derived from the text.
                if (_errorText != value)
                {
                    _errorText = value;
                    RaisePropertyChanged("ErrorText");
                    RaisePropertyChanged("ErrorTextVisibility");
                }
            }
        }

        public Visibility ErrorTextVisibility
        {
            get
            {
                // Null or empty text collapses the error area, but whitespace-only text still
                // makes it visible.
                if (!string.IsNullOrEmpty(_errorText))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public ObservableCollection<ExpirationData> ExpirationDates
        {
            get { return _expirationDates; }
            set
            {
                _expirationDates = value;
                RaisePropertyChanged("ExpirationDates");
            }
        }

        /// <summary>
        /// Read-only, but it returns the live list; IsAdjustedOn and IsHistogramOn change its
        /// contents in place.
        /// </summary>
        public IList<BaseOptionChainItemData> OptionChainDisplay
        {
            get { return _optionChainDisplay; }
        }

        public string AdjustedOptionFilterToolTipText
        {
            get
            {
                if (!_isAdjustedOptionsFilterEnabled)
                {
                    return _showAdjustedOptionsTooltip;
                }
                return _hideAdjustedOptionsTooltip;
            }
        }

        public StrategyFilterMenuItems StrategyFilters { get; private set; }

        public OptionStrategy CurrentStrategy
        {
            get { return _currentStrategy; }
            set
            {
                if (_currentStrategy != value)
                {
                    // The strategy goes into the tool context so the layout keeps it. The names
                    // raised below cover the properties that derive from CurrentStrategy and are
                    // bound in the view, including a newly built OverflowMenu.
                    ToolLayoutProperties.ToolContext["Strategy"] = value;
                    _currentStrategy = value;
                    RaisePropertyChanged("CurrentStrategy");
                    RaisePropertyChanged("IsSingleLeg");
                    RaisePropertyChanged("IsAdjustedButtonVisible");
                    RaisePropertyChanged("IsVolAndOIFilterVisible");
                    RaisePropertyChanged("IsOffsetFilterVisible");
                    RaisePropertyChanged("IsOverflowOffsetFilterVisible");
                    RaisePropertyChanged("IsHistogramToggleVisible");
                    RaisePropertyChanged("OverflowMenu");
                    RaisePropertyChanged("IsOffsetFilterVisibleNoDockCheck");
                }
            }
        }

        public OptionTypeMenuItems OptionTypesFilters { get; private set; }

        public List<OptionTypes> OptionTypeList
        {
            get
            {
                // The quote's own option type list is used only when it has at least two entries
                // and the strategy is not multi-leg. Example: a quote listing a single type falls
                // back to the standard list.
                if (Quote != null &&
                    Quote.OptionTypeList != null &&
                    Quote.OptionTypeList.Count >= 2 &&
                    !CurrentStrategy.IsMultiLegOptionStrategy())
                    // don't exhibit from definedOptionTypeList if CurrentStrategy is MultiLeg
                    // because it does not apply
                {
                    return Quote.OptionTypeList;
                }
                return _standardOptionTypeList;
            }
        }

        public OptionTypes CurrentOptionType
        {
            get { return _currentOptionType; }
            set
            {
                if (_currentOptionType != value)
                {
                    _currentOptionType = value;
                    // A cached event-args instance is raised instead of a property name string.
                    RaisePropertyChanged(CurrentOptionTypePropertyChangedEventArgs);
                }
            }
        }

        public bool IsOptionTypeFilterEnabled
        {
            get
            {
                // The filter is disabled only when a multi-leg strategy runs on a quote that lists
                // more than one option type. Example: a multi-leg strategy with three types gives
                // false, and any single-leg strategy gives true.
                return
                    !CurrentStrategy.IsMultiLegOptionStrategy() ||
                    Quote == null ||
                    Quote.OptionTypeList == null ||
                    !(Quote.OptionTypeList.Count > 1);
            }
        }

        public bool ShowOptionTypeFilterMenu
        {
            get
            {
                // The menu needs a non-blank DisplaySymbol and a quote that lists more than one
                // option type.
                return !string.IsNullOrWhiteSpace(DisplaySymbol) &&
                       Quote != null &&
                       Quote.OptionTypeList != null &&
                       Quote.OptionTypeList.Count > 1;
            }
        }

        public double CurrentOffset
        {
            get
            {
                // A nonzero stored offset wins. Zero counts as not set and falls through to the
                // offset menu's selected item, and to 0 when there is no menu or no selection.
                // Example: stored 0 with a menu item of offset 5 gives 5. Because of this,
                // assigning 0 cannot override a menu selection.
                if (_currentOffset != 0)
                {
                    return _currentOffset;
                }
                if (OffsetFilters == null || OffsetFilters.SelectedItem == null)
                {
                    return 0;
                }
                return (OffsetFilters.SelectedItem as OffsetFilterMenuItem).Offset.Value;
            }
            set { _currentOffset = value; }
        }

        public StrikeFilter CurrentStrikeFilter
        {
            // This getter requires StrikeFilters to exist and its selected item to be a
            // StrikeFilterMenuItem.
            get { return (StrikeFilters.SelectedItem as StrikeFilterMenuItem).FilterType; }
        }

        public StrikeFilterMenuItem SelectedStrikeFilter
        {
            // The as cast yields null when the selection is not a StrikeFilterMenuItem. The
            // SelectionSymbol setter dereferences this property without a check.
            get { return StrikeFilters.SelectedItem as StrikeFilterMenuItem; }
        }

        public bool IsSingleLeg
        {
            get { return _currentStrategy.IsSingleLegOptionStrategy(); }
        }

        public bool IsSingleLegSelectedItem
        {
            get { return IsSingleLeg && SelectedItem != null; }
        }

        public bool IsTradeStrategyEnabled
        {
            // Trade strategy needs a single-leg strategy, a selected row and permission from the
            // context view model. SetContext and SelectedItem re-raise it through a cached
            // event-args instance.
            get { return IsSingleLeg && ContextViewModel.IsTradeStrategyEnabled && SelectedItem != null; }
        }

        public bool IsAddToWatchListVisible
        {
            get { return IsSingleLegSelectedItem && ContextViewModel.IsWatchListAvailable; }
        }

        public StrikeFilterMenuItems StrikeFilters { get; private set; }

        public VolAndOIFilterMenuItems VolAndOIFilters { get; private set; }

        public int? VolumeFilter
        {
            // This is null both when the vol/OI menu is absent and when the menu itself holds no
            // volume filter.
            get { return VolAndOIFilters != null ? VolAndOIFilters.VolumeFilter : null; }
        }

        public int? OpenIntFilter
        {
            get { return VolAndOIFilters != null ? VolAndOIFilters.OpenIntFilter : null; }
        }

        public OffsetFilterMenuItems OffsetFilters { get; private set; }

        public ExportMenuItems ExportMenu { get; private set; }

        public OverflowFilterMenuItems OverflowMenu
        {
            get
            {
                // A new menu is built on every read, so raising OverflowMenu after a strategy
                // change hands bindings a fresh instance. The offset submenu is included only for
                // MLO strategies with an offset. The export submenu is included whenever it
                // exists, and both sit under a single header item.
                var overflowMenu = new OverflowFilterMenuItems();
                MenuItemData overflowHeaderItem = new MenuItemData {IsHeader = true};
                if (OffsetFilters != null && CurrentStrategy.IsMLOStrategyWithOffset())
                {
                    overflowHeaderItem.Items.Add(OffsetFilters.RootItem);
                }
                if (ExportMenu != null)
                {
                    overflowHeaderItem.Items.Add(ExportMenu.RootItem);
                }
                overflowMenu.Add(overflowHeaderItem);
                return overflowMenu;
            }
        }

        public bool IsDocked
        {
            get
            {
                // Without layout properties the tool counts as undocked.
                if (ToolLayoutProperties == null)
                {
                    return false;
                }
                // The tool counts as docked when the flag is set or when it is placed inline or
                // docked. Every read recomputes the value and stores it in _isDocked.
                _isDocked = ToolLayoutProperties.IsDocked || ToolLayoutProperties.Location == ToolPlacement.Inline ||
                            ToolLayoutProperties.Location == ToolPlacement.Docked;
                return _isDocked;
            }
            set
            {
                // The assigned value is not used. _isDocked is recomputed from Location alone, and
                // the getter recomputes it again on the next read.
                _isDocked = ToolLayoutProperties.Location == ToolPlacement.Inline ||
                            ToolLayoutProperties.Location == ToolPlacement.Docked;
            }
        }

        public bool ShowBidAskAnalytics
        {
            get
            {
                // Bid/ask analytics are hidden when no row is selected, when the tool is docked,
                // and for adjusted rows.
                if (SelectedItem == null)
                {
                    return false;
                }
                return !IsDocked && !SelectedItem.IsAdjusted;
            }
        }

        public bool IsHistogramToggleVisible
        {
            get { return !IsDocked && IsSingleLeg; }
        }

        public List<string> DisplayColumns
        {
            get { return _displayColumns; }
            set
            {
                _displayColumns = value;
                RaisePropertyChanged("DisplayColumns");
            }
        }

        public List<string> ColumnPreferences
        {
            get { return _columnPreferences; }
            set
            {
                _columnPreferences = value;
                RaisePropertyChanged("ColumnPreferences");
            }
        }

        public Dictionary<string, OptionChainColumnPreference> ColumnPreferencesData { get; set; }

        public List<string> ExportColumnPreferences
        {
            get { return _exportColumnPreferences; }
            set
            {
                _exportColumnPreferences = value;
                RaisePropertyChanged("ExportColumnPreferences");
            }
        }

        public List<string> DockedColumns
        {
            get
            {
                if (IsSingleLeg)
                {
                    // Single-leg docked columns are looked up by strategy, so each single-leg
                    // strategy needs an entry in the map. Multi-leg columns are keyed only by
                    // whether the strategy is a single spread, so that map has two possible keys.
                    return _dockedSingleLegColumnMappings[_currentStrategy];
                }
                return _dockedMultiLegColumnMappings[_currentStrategy.IsSingleSpreadOptionStrategy()];
            }
        }

        public List<DateTime> DatesToFilterBy
        {
            get { return _datesToFilterBy; }
        }

        public bool DatesBeenSelected { get; set; }

        public bool IsVolAndOIFilterVisible
        {
            get { return !IsDocked && IsSingleLeg; }
        }

        public bool IsPutCallRatioVisible
        {
            // The put/call ratio shows only once a non-empty symbol has been accepted into
            // _selectionSymbol.
            get { return !string.IsNullOrEmpty(_selectionSymbol); }
        }

        public bool IsOffsetFilterVisible
        {
            // Docked tools show the offset filter inside the overflow menu (see the next
            // property), while undocked tools show it directly. IsOffsetFilterVisibleNoDockCheck
            // ignores docking.
            get { return CurrentStrategy.IsMLOStrategyWithOffset() && !IsDocked; }
        }

        public bool IsOverflowOffsetFilterVisible
        {
            get { return CurrentStrategy.IsMLOStrategyWithOffset() && IsDocked; }
        }

        public bool IsOffsetFilterVisibleNoDockCheck
        {
            get { return CurrentStrategy.IsMLOStrategyWithOffset(); }
        }

        public PutCallRatio PutCallRatio { get; private set; }

        public bool IsHistogramOn
        {
            get { return _isHistogramOn; }

            set
            {
                // The flag is saved in the tool context. The histogram is calculated for the
                // current strategy only when it is switched on; switching it off leaves the
                // computed data in place.
                _isHistogramOn = value;
                ToolLayoutProperties.ToolContext["IsHistorgramOn"] = value;
                if (_isHistogramOn)
                {
                    _optionChainDisplay.CalculateHistogram(_currentStrategy);
                }
                RaisePropertyChanged("IsHistogramOn");
                RaisePropertyChanged("HistogramTooltip");
            }
        }

        public string HistogramTooltip
        {
            get
            {
                if (!_isHistogramOn)
                {
                    return _histrogramOffTooltip;
                }
                return _histogramOnTooltip;
            }
        }

        public PLDiagramAndGreeksData PLDiagramAndGreeksData
        {
            get { return _plDiagramAndGreeksData; }
            set
            {
                // IsPLDiagramDataPopulated and IsPLDiagramDataMissing both derive from this data,
                // so they are raised together with it.
                _plDiagramAndGreeksData = value;
                RaisePropertyChanged("PLDiagramAndGreeksData");
                RaisePropertyChanged("IsPLDiagramDataPopulated");
                RaisePropertyChanged("IsPLDiagramDataMissing");
            }
        }

        public TimeDecayDiagramData TimeDecayDiagramData
        {
            get { return _timeDecayDiagramData; }
            set
            {
                _timeDecayDiagramData = value;
                RaisePropertyChanged("TimeDecayDiagramData");
            }
        }

        public DrawerData DrawerData
        {
            get { return _drawerData; }
            set
            {
                _drawerData = value;
                RaisePropertyChanged("DrawerData");
            }
        }

        public SortDescription CurrentSort
        {
            get { return _currentSort; }
            set
            {
                // SortDescription is a value type compared by property name and direction, so
                // assigning the same sort again raises nothing.
                if (!_currentSort.Equals(value))
                {
                    _currentSort = value;
                    RaisePropertyChanged("CurrentSort");
                }
            }
        }

        public DateTime StartExpirationDate { get; set; }
        public DateTime EndExpirationDate { get; set; }

        public NearFarDates NearFarDates
        {
            get { return _nearFarDates; }
            set
            {
                // A change in either date counts. The stored start and end keep only the date
                // part, so a near date with a time of day becomes that day's midnight.
                if (_nearFarDates.nearDate != value.nearDate || _nearFarDates.farDate != value.farDate)
                {
                    _nearFarDates = value;
                    StartExpirationDate = _nearFarDates.nearDate.Date;
                    EndExpirationDate = _nearFarDates.farDate.Date;
                    // Don't call RequestMultiLegOptionChain if seeding is in progress, which will eventually result in the
                    // ToolContext being populated with the wrong data.
                    if (!_seedingInProgress)
                    {
                        RequestMultiLegOptionChain();
                    }
                    // The notification is raised after the request, and it is still raised when
                    // seeding skips the request.
                    RaisePropertyChanged("NearFarDates");
                }
            }
        }

        public bool IsAdjustedButtonVisible
        {
            get { return !IsDocked && !CurrentStrategy.IsMultiLegOptionStrategy(); }
        }

        public bool IsAdjustedOn
        {
            get { return _isAdjustedOptionsFilterEnabled; }
            set
            {
                if (_isAdjustedOptionsFilterEnabled != value)
                {
                    // The setting is saved in the tool context. The display list and the per-date
                    // grouping are both cleared, so the rebuild starts from nothing and applies
                    // the new adjusted setting.
                    _isAdjustedOptionsFilterEnabled = value;
                    ToolLayoutProperties.ToolContext["IsAdjustedOn"] = value;
                    RaisePropertyChanged("IsAdjustedOn");
                    RaisePropertyChanged("AdjustedOptionFilterToolTipText");
                    _optionChainDisplay.Clear();
                    _itemsByDate.Clear();
                    PopulateOptionChainDisplayList();
                }
            }
        }

        public bool IsDrawerOpen
        {
            get { return _isDrawerOpen; }
            set
            {
                if (_isDrawerOpen != value)
                {
                    _isDrawerOpen = value;
                    RaisePropertyChanged("IsDrawerOpen");
                    RaisePropertyChanged("DrawerState");
                }
            }
        }

        public string DrawerState
        {
            get
            {
                // DrawerState is a string derived from _isDrawerOpen, which is why the
                // IsDrawerOpen setter raises it as well.
                if (!_isDrawerOpen)
                {
                    return "DrawerClosed";
                }
                return "DrawerOpen";
            }
        }

        // The below properties are only for use in IntraDay, DayRange, and VolatilityCurve options.
        // DrawerRequestIsCall tells us whether to draw a Call ladder (true) or a Put ladder (false);
        // DrawerRequestIsBid tells us whether to draw a bid ladder (true) or an ask ladder (false);
        // the string DrawerRequestBuyRatio will be either "Buy:" or "Sell:";
        // all of these will have corresponding values in the DrawerData class.
        public bool DrawerRequestIsCall
        {
            get { return _drawerRequestIsCall; }
        }

        public bool DrawerRequestIsBid
        {
            get { return _drawerRequestIsBid; }
        }

        public string DrawerRequestBuyRatio
        {
            get { return _drawerRequestBuyRatio; }
        }

        public BaseOptionChainItemData SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Only a real change raises the selection-dependent properties.
                // ShowBidAskAnalytics and watch-list visibility are raised on every assignment,
                // including an unchanged one.
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    RaisePropertyChanged("SelectedItem");
                    RaisePropertyChanged("IsSingleLegSelectedItem");
                    RaisePropertyChanged(IsTradeStrategyEnabledPropertyChangedEventArgs);
                }
                RaisePropertyChanged("ShowBidAskAnalytics");
                RaisePropertyChanged(IsAddToWatchListVisibleEventArgs);
            }
        }
        public Uri FullPlotsUrl { get; set; }

        public bool ChangedCallsToPutsOrPutsToCalls
        {
            get { return _changedSingleLegOptionStrategy; }
            private set
            {
                // The private setter lets only this class flip the flag, and only a real change is
                // announced.
                if (_changedSingleLegOptionStrategy != value)
                {
                    _changedSingleLegOptionStrategy = value;
                    RaisePropertyChanged("ChangedCallsToPutsOrPutsToCalls");
                }
            }
        }

        /// <summary>
        /// Gets/sets the OptionChainData Data object associated with the cell the user selected.
        /// </summary>
        public OptionChainItemSideData SelectedSide
        {
            get { return _selectedSide; }
            set
            {
                // Every assignment, even of the same side, rebuilds the context. SetContext
                // dereferences SelectedItem in both branches, so a non-null SelectedItem must be
                // set before this.
                _selectedSide = value;
                SetContext();
            }
        }

        public bool IsPLDiagramDataLoading
        {
            get { return _isPLDiagramDataLoading; }
            set
            {
                if (_isPLDiagramDataLoading != value)
                {
                    _isPLDiagramDataLoading = value;
                    RaisePropertyChanged("IsPLDiagramDataLoading");
                }
            }
        }

        public bool IsPLDiagramDataPopulated
        {
            get { return _plDiagramAndGreeksData != null; }
        }

        public bool IsPLDiagramDataMissing
        {
            // The IsPLDiagramDataLoading setter does not raise this property, so
            // IsPLDiagramDataMissing is re-evaluated only when PLDiagramAndGreeksData is assigned.
            get { return _plDiagramAndGreeksData == null && !_isPLDiagramDataLoading; }
        }

        public BaseOptionChainItemData OptionChainItemInFocus
        {
            get { return _optionChainItemInFocus; }
            set
            {
                _optionChainItemInFocus = value;
                RaisePropertyChanged("OptionChainItemInFocus");
            }
        }

        public string SelectionSymbol
        {
            get { return _selectionSymbol; }
            set
            {
                // The comparison ignores case, so entering "spy" while "SPY" is selected does
                // nothing at all.
                if (!string.Equals(_selectionSymbol, value, StringComparison.CurrentCultureIgnoreCase))
                {
                    ClearError("SelectionSymbol");
                    bool clearProperties = true;
                    _selectionSymbol = value;
                    // Linked tools receive the value as entered, because upper-casing happens only
                    // after this assignment.
                    if (ToolLayoutProperties.IsLinked)
                    {
                        GlobalContext.Symbol = _selectionSymbol;
                    }

                    if (!string.IsNullOrWhiteSpace(_selectionSymbol))
                    {
                        _selectionSymbol = _selectionSymbol.ToUpper();
                    }

                    // Here clearProperties is still true, so an invalid symbol sets a
                    // currency-specific or generic error, stops streaming, clears state and
                    // empties DisplaySymbol before any chain request.
                    if (IsInvalidSymbol(_selectionSymbol))
                    {
                        SetError("SelectionSymbol", IsCurrency(_selectionSymbol) ? CurrenciesError : UnknownSymbolError);
                        RaisePropertyChanged("SelectionSymbol");
                        StopStreaming();
                        if (clearProperties)
                        {
                            ClearProperties();
                        }
                        DisplaySymbol = string.Empty;
                        return;
                    }

                    string exchangeSpecificSymbol = GetUnderlyingIfExchangeSpecific(_selectionSymbol);

                    // An option symbol is replaced by its underlying. State is cleared only when
                    // that underlying differs from DisplaySymbol. Example: entering an option on
                    // the underlying already shown keeps the loaded chain.
                    if (IsOption(exchangeSpecificSymbol))
                    {
                        exchangeSpecificSymbol = GetUnderlyingFromOption(exchangeSpecificSymbol);
                        _selectionSymbol = exchangeSpecificSymbol;
                        clearProperties = !string.Equals(exchangeSpecificSymbol, DisplaySymbol,
                                                         StringComparison.CurrentCultureIgnoreCase);
                    }

                    if (clearProperties)
                    {
                        ClearProperties();
                    }

                    // Note that UpdateSymbolAndExchangeCode does not assign the _selectionSymbol the value that
                    // ultimately winds up in SymbolWithNoExchangeCode.
                    if (!UpdateSymbolAndExchangeCode())
                    {
                        // When the symbol and exchange update reports failure, the setter stops
                        // before the international check and before any chain request.
                        return;
                    }

                    if (IsInternationalSymbol(_selectionSymbol))
                    {
                        // This check runs after the exchange code is parsed. Its error path stops
                        // streaming and empties DisplaySymbol but does not call ClearProperties
                        // again.
                        SetError("SelectionSymbol", _internationalsNotSupported);
                        RaisePropertyChanged("SelectionSymbol");
                        StopStreaming();
                        DisplaySymbol = string.Empty;
                        return;
                    }

                    // Trade Strategies: Non-MLO Filter = "All" Not Reset
                    // If they're using the "Non-MLO" (nearest to ATM) filter BEFORE symbol change, we
                    // need to set the flag to do the comparison to find the ATM since ATM may change.
                    if (SelectedStrikeFilter.FilterType == StrikeFilter.Near)
                    {
                        // The flag is set on the extension type rather than on this instance, so
                        // it is not kept per tool.
                        OptionChainItemCollectionExtensions.IsFirstTimeExecutingAfterSymbolChange = true;
                    }

                    RaisePropertyChanged("SelectionSymbol");
                    RaisePropertyChanged("IsPutCallRatioVisible");

                    // One-time grid setup happens on the first symbol that gets this far. Setting
                    // _initGrid to false stops the ToolLayoutProperties handler from being
                    // attached twice.
                    if (_initGrid)
                    {
                        AddColumnNameList = new ObservableCollection<IOptionChainColumnInfo>();
                        SetDisplayColumns();
                        if (ToolLayoutProperties != null)
                        {
                            ToolLayoutProperties.PropertyChanged += ToolLayoutProperties_PropertyChanged;
                        }
                        _initGrid = false;
                    }

                    // When the cleared symbol already equals DisplaySymbol, the chain is requested
                    // here directly instead of through a new DisplaySymbol. This happens only when
                    // a valid quote exists.
                    if (clearProperties && (string.Equals(exchangeSpecificSymbol, DisplaySymbol,
                                                          StringComparison.CurrentCultureIgnoreCase)))
                    {
                        if (string.IsNullOrWhiteSpace(DisplaySymbol) || Quote == null || !Quote.IsValidQuote)
                        {
                            return;
                        }
                        IsOptionChainLoading = true;
                        RequestOptionChain();
                    }
                    else
                    {
                        // When the exchange-specific underlying differs from the selection, it
                        // becomes the upper-cased DisplaySymbol; otherwise the selection is used
                        // as is.
                        if (!string.Equals(_selectionSymbol, exchangeSpecificSymbol,
                                           StringComparison.CurrentCultureIgnoreCase))
                        {
                            DisplaySymbol = exchangeSpecificSymbol.ToUpper();
                        }
                        else
                        {
                            DisplaySymbol = _selectionSymbol;
                        }
                        RaisePropertyChanged(ShowOptionTypeFilterMenuPropertyChangedEventArgs);
                    }
                }
            }
        }
        public ICommand SetSymbolContextCommand
        {
            get
            {
                // The command is created on first use and cached in its field.
                return _setSymbolContextCommand ?? (_setSymbolContextCommand = new RelayCommand<object>(obj =>
                {
                    // This sets the base context to the underlying with the quote's security type
                    // and marks it as not from the grid, unlike SetContext, which describes
                    // options.
                    if (!string.IsNullOrWhiteSpace(SelectionSymbol) && Quote != null)
                    {
                        ContextViewModel.BaseContext.Symbol = SelectionSymbol;
                        ContextViewModel.BaseContext["SecurityType"] = Quote.Security.Type;
                        // not launched from grid
                        ContextViewModel.BaseContext["FromGrid"] = false;
                    }
                }));
            }
        }

        public ICommand LaunchOptionAnalyticsCommand
        {
            get
            {
                return _launchOptionAnalyticsCommand ?? (_launchOptionAnalyticsCommand = new RelayCommand<string>(args =>
                {
                    // The context is rebuilt first so the analytics launch sees the current side
                    // and row, which means SetContext's preconditions apply to this command.
                    SetContext();
                    ContextViewModel.LaunchOptionAnalyticsCommand.Execute(args);
                }));
            }
        }

        public bool IsFPIAAAvailable
        {
            get { return ContextViewModel.IsFindPosInAccountValid && IsSingleLeg; }
        }

        public override void RequestQuote()
        {
            // && binds tighter than ||, so the request is skipped for an option symbol or for a
            // symbol containing a dot after position 0. Example: "X.Y" is skipped and ".XY" is
            // requested.
            if (IsOption(DisplaySymbol) || DisplaySymbol.Contains(".") && DisplaySymbol.IndexOf(".") != 0)
            {
                return;
            }
            base.RequestQuote();
        }

        #region Events

        /// <summary>
        /// Each of these returns its backing field as is; no command is created here.
        /// </summary>
        public ICommand ExpirationDatesChangedCommand { get { return _expirationDatesChangedCommand; } }

        public ICommand LoadOptionChainCommand { get { return _loadOptionChainCommand; } }

        public ICommand SavePreferencesCommand { get { return _savePreferencesCommand; } }

        public ICommand ColumnsReorderedCommand { get { return _columnsReorderedCommand; } }

        public ICommand ColumnResizedCommand { get { return _columnResizedCommand; } }

        #endregion
    }
}
