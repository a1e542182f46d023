/*
 * Handles switching between the option analytics tabs and decides which toolbar and trade actions
 * are available. The SelectedTab setter drives everything else. On a real change it posts index
 * and account notifications to the UI thread. Unless the new tab is Undefined, it then clears or
 * rebuilds positions, charts and requests for the tabs being left and entered, rebuilds the shared
 * context, sets the settings and export flags, and records the tab in the layout. The remaining
 * properties are either stored flags that raise change notifications, or getters that combine
 * those flags with SelectedOptionPositions, SelectedPosition, the P/L tab state and
 * ContextViewModel permissions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using static Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences.OAPositionsColumnNames;

#region Option Analytics

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        #region TabView Properties

        private OptionAnalyticsTab SelectedTab
        {
            get => _selectedTab;
            set
            {
                // Assigning the tab that is already selected does nothing, so none of the
                // clearing, loading or requests below run again.
                if (_selectedTab != value)
                {
                    // The previous tab is kept so that transitions can be detected after the field
                    // is overwritten, such as leaving the P/L tab or a first selection from
                    // Undefined.
                    var oldSelectedTab = _selectedTab;
                    _selectedTab = value;

                    // These two notifications are posted through UISync.Post rather than raised
                    // inline. They are queued before the Undefined check, so they go out even when
                    // the tab is reset to Undefined.
                    Tellevex.Kali.Common.Util.UISync.Post(() =>
                    {
                        RaisePropertyChanged(nameof(SelectedTabIndex));
                        RaisePropertyChanged(nameof(SelectedAccount));
                    });

                    // Undefined stops all tab-specific work here, including the flags, the context
                    // rebuild, the layout update and the tab-change report; only the posted
                    // notifications above still fire.
                    if (_selectedTab == OptionAnalyticsTab.Undefined) return;

                    RaisePropertyChanged(IsProfitAndLossCalTabChangedEventArgs);
                    SetToolsInUse();

                    // Leaving the profit/loss tab discards its chart, P/L rows and selection, and
                    // drops simulated positions so that only real positions stay listed on the
                    // other tabs. The flattened list is rebuilt from the list without the
                    // simulated items that are removed below.
                    if (oldSelectedTab == OptionAnalyticsTab.ProfitLossCalculator
                        && _selectedTab != OptionAnalyticsTab.ProfitLossCalculator)
                    {
                        OptionChart = null;
                        ProfitLossItems.Clear();
                        IsProfitLossAvailable = false;
                        SelectedOptionPositions.Clear();

                        PopulatePositionsFlattenedList(OptionPositions.Where(item => !item.IsSimulatedPosition).ToList());
                        // Removal iterates a separate list snapshot, so OptionPositions is not
                        // changed while it is being enumerated.
                        if (OptionPositions.Count > 0)
                        {
                            var simulatedPositions = OptionPositions.Where(item => item.IsSimulatedPosition).ToList();
                            foreach (var item in simulatedPositions)
                            {
                                OptionPositions.Remove(item);
                            }
                        }
                        RemoveSummaryItem();

                        // If the list held only simulated positions, it is now empty and the
                        // message is formatted with the current SelectionSymbol.
                        if (OptionPositions.Count == 0)
                        {
                            PositionsErrorMessage = string.Format(NoPositionsErrorMessage, SelectionSymbol);
                        }
                    }
                    if (_selectedTab == OptionAnalyticsTab.ProbabilityCalculator
                        || _selectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                    {
                        // Accounts are loaded only when missing, so moving between the two
                        // calculator tabs keeps the account already chosen.
                        if (Accounts == null || SelectedAccount == null)
                        {
                            LoadAccounts();
                        }

                        SetAddColumnList();

                        PopulatePresetVolatility();
                        UnRegisterOptionStats();
                        // The summary is requested only on a switch from a real tab, when no
                        // summary has arrived yet and no positions are listed. A first selection
                        // coming from Undefined skips this request.
                        if (oldSelectedTab != OptionAnalyticsTab.Undefined && !_isOptionSummaryReceived && OptionPositions.Count == 0)
                        {
                            RequestOptionSummaryData();
                        }

                        if (_selectedTab == OptionAnalyticsTab.ProbabilityCalculator)
                        {
                            var items = OptionPositions.ToList();
                            //Make all items unselected
                            foreach (var item in items) item.IsSelected = false;

                            RaisePropertyChanged(IsProbCalcDataAvailableEventArgs);
                            // EvaluationDate is nullable and is pushed only when set. The chain's
                            // value is compared by its date part, so a different time on the same
                            // day as a midnight EvaluationDate counts as equal and is not
                            // reassigned.
                            if (EvaluationDate != null)
                            {
                                if (OCViewModel.EvaluationDate.Date != EvaluationDate.Value)
                                {
                                    OCViewModel.EvaluationDate = EvaluationDate.Value;
                                }
                            }
                            // The probability chart is displayed only after the evaluation date
                            // has been synced to OCViewModel.
                            DisplayProbChart();
                        }
                        else if (oldSelectedTab != OptionAnalyticsTab.Undefined
                                 && _selectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                        {
                            // The current zoom is marked to persist, and price targets are flagged
                            // as changed, so that the P/L view refreshes them on re-entry.
                            if (IsZooming)
                            {
                                _shouldZoomPersist = true;
                            }
                            _arePriceTargetsChanged = true;
                            UnselectPositions();

                            // Simulated positions, the summary row and the flattened list are
                            // rebuilt only after the option summary has arrived; otherwise this
                            // block is skipped until later.
                            if (_isOptionSummaryReceived)
                            {
                                if (PLCalcPreferences.SimulatedPositionsPreferences != null && PLCalcPreferences.SimulatedPositionsPreferences.Any() && SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                                {
                                    //Setting the original simulated positions without formatting
                                    PopulateSimulatedPositionsFromPreferences();
                                    // Simulated positions are recreated from preferences before
                                    // the summary item is added and the flattened list is built,
                                    // so both include them.
                                    CreateSimulatedPositions();
                                }
                                AddSummaryItem();
                                // Unlike the list built when leaving the P/L tab, this flattened
                                // list is built from all positions, simulated ones included.
                                PopulatePositionsFlattenedList(_optionPositions.ToList());
                                //Unselecting all the selectedoptionpositions before setting the user preferences
                                ReadPersistedSelectedOptionPositions();
                                RequestStrategyLegQuotes();
                            }
                        }
                    }
                    // Positions, the chart and the summary-received flag are reset. A later switch
                    // back to a calculator tab therefore finds no positions and no summary, and
                    // requests the summary again.
                    if (SelectedTab == OptionAnalyticsTab.TodaysBiggestTrades || SelectedTab == OptionAnalyticsTab.OptionStatistics)
                    {
                        OptionPositions.Clear();
                        OptionChart = null;
                        _isOptionSummaryReceived = false;

                        // Option stats are requested only with a valid quote and only when coming
                        // from one of the calculator tabs, which unregister option stats on entry.
                        // Moving between these two tabs requests nothing.
                        if (Quote != null && Quote.IsValidQuote)
                        {
                            if (oldSelectedTab == OptionAnalyticsTab.ProfitLossCalculator
                                || oldSelectedTab == OptionAnalyticsTab.ProbabilityCalculator)
                            {
                                RequestOptionStats();
                            }
                        }
                    }

                    //Context tray is losing the symbol and displaying as 'undefined' - when the same underlying tab name is maintained for PL & OA tabs - selection in dashboard errored out.
                    //Issue: Underlying quote is sent out only when tab value is changed, so resetting and resending context with new change in evaluation date
                    if (_selectedTab != OptionAnalyticsTab.TodaysBiggestTrades || _selectedTab != OptionAnalyticsTab.ProfitLossCalculator)
                    {
                        // The context is cleared and then rebuilt. ContractName is copied from the
                        // layout's ToolContext when it has that key, the symbol comes from
                        // SelectionSymbol, and the security type and ETF flag come from Quote when
                        // a quote is present.
                        ContextViewModel.ClearContext();
                        var context = ContextViewModel.BaseContext;
                        if (ToolLayoutProperties.ToolContext.ContainsKey("ContractName"))
                            context["ContractName"] = ToolLayoutProperties.ToolContext["ContractName"];
                        context.Symbol = SelectionSymbol;

                        if (Quote != null)
                        {
                            context["SecurityType"] = Quote.Security.Type;
                            context["IsETF"] = Quote.Security.IsETF;
                        }
                    }

                    // Each of the four named tabs sets both flags; P/L and biggest trades allow
                    // export, and no tab listed here allows settings. Any other enum value leaves
                    // both flags as they were.
                    switch (_selectedTab)
                    {
                        case OptionAnalyticsTab.ProfitLossCalculator:
                        case OptionAnalyticsTab.TodaysBiggestTrades:
                            IsSettingsAvailable = false;
                            IsExportAvailable = true;
                            break;
                        case OptionAnalyticsTab.ProbabilityCalculator:
                        case OptionAnalyticsTab.OptionStatistics:
                            IsSettingsAvailable = false;
                            IsExportAvailable = false;
                            break;
                    }

                    // TabName stores the enum member's name, and the layout keeps the numeric
                    // index for restoring the tab.
                    ContextViewModel.BaseContext["TabName"] = value.ToString();
                    ToolLayoutProperties.ToolContext.TabIndex = SelectedTabIndex;
                    // The tab change is reported with old and new tab names only when the previous
                    // tab was a real tab, so the first selection from Undefined is not reported.
                    if (oldSelectedTab != OptionAnalyticsTab.Undefined)
                    {
                        SetOmniture(oldSelectedTab.ToString(), SelectedTab.ToString(), OmnitureSource.PLCalcView, OmnitureEvent.TabChange);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Like the other stored flags in this file, the setter raises its change event only when
        /// the value actually differs.
        /// </summary>
        public bool IsSettingsAvailable
        {
            get => _isSettingsAvailable;
            set
            {
                if (_isSettingsAvailable != value)
                {
                    _isSettingsAvailable = value;
                    RaisePropertyChanged(IsSettingAvailableChangedEventArgs);
                }
            }
        }

        public bool IsExportAvailable
        {
            get => _isExportAvailable;
            set
            {
                if (_isExportAvailable != value)
                {
                    _isExportAvailable = value;
                    RaisePropertyChanged(IsExportAvailableChangedEventArgs);
                }
            }
        }

        public bool IsExpirationDateVisible
        {
            get => _isExpirationDateVisible;
            set
            {
                if (_isExpirationDateVisible != value)
                {
                    _isExpirationDateVisible = value;
                    RaisePropertyChanged(IsExpirationDateVisibleChangedEventArgs);
                }
            }
        }
        public bool IsEvalDateVisible
        {
            get => _isEvalDateVisible;
            set
            {
                if (_isEvalDateVisible != value)
                {
                    _isEvalDateVisible = value;
                    RaisePropertyChanged(IsEvalDateVisibleChangedEventArgs);
                }
            }
        }

        public bool IsTodayDateVisible
        {
            get => _isTodayDateVisible;
            set
            {
                if (_isTodayDateVisible != value)
                {
                    _isTodayDateVisible = value;
                    RaisePropertyChanged(IsTodayDateVisibleChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// The legend column numbers and P/L grid row numbers are plain stored values; they are
        /// only held and announced here.
        /// </summary>
        public int EvalDateColumnNumberInChartLegend
        {
            get => _evalDateColumnNumberInChartLegend;
            set
            {
                if (_evalDateColumnNumberInChartLegend != value)
                {
                    _evalDateColumnNumberInChartLegend = value;
                    RaisePropertyChanged(EvalDateColumnNumberInChartLegendChangedEventArgs);
                }
            }
        }

        public int ExpDateColumnNumberInChartLegend
        {
            get => _expDateColumnNumberInChartLegend;
            set
            {
                if (_expDateColumnNumberInChartLegend != value)
                {
                    _expDateColumnNumberInChartLegend = value;
                    RaisePropertyChanged(ExpDateColumnNumberInChartLegendChangedEventArgs);
                }
            }
        }


        public int EvalDateRowNumberInPLGrid
        {
            get => _evalDateRowNumberInPLGrid;
            set
            {
                if (_evalDateRowNumberInPLGrid != value)
                {
                    _evalDateRowNumberInPLGrid = value;
                    RaisePropertyChanged(EvalDateRowNumberInPLGridChangedEventArgs);
                }
            }
        }

        public int ExpDateRowNumberInPLGrid
        {
            get => _expDateRowNumberInPLGrid;
            set
            {
                if (_expDateRowNumberInPLGrid != value)
                {
                    _expDateRowNumberInPLGrid = value;
                    RaisePropertyChanged(ExpDateRowNumberInPLGridChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// The getter returns true only when the stored flag is set and exactly one non-leg
        /// position is selected that is real, MLO tradable and has fewer than five selected leg
        /// rows. For example, one strategy with four legs passes, while one with five legs fails.
        /// The result is re-evaluated from the selection on every read.
        /// </summary>
        public bool IsTradeCloseStrategy
        {
            get
            {
                if (_isTradeCloseStrategy)
                {
                    var legPositions =
                        SelectedOptionPositions.Where(item => !(item as BaseOptionPositionItemData).IsLegData);
                    if (legPositions != null && legPositions.Count() == 1)
                    {
                        if (!legPositions.First().IsSimulatedPosition &&
                            legPositions.First().IsMLOTradable
                            && SelectedOptionPositions.Count(item => item.IsLegData) < 5)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            set
            {
                if (_isTradeCloseStrategy != value)
                {
                    _isTradeCloseStrategy = value;
                    RaisePropertyChanged(IsTradeCloseStrategyChangedEventArgs);
                }
            }
        }


        /// <summary>
        /// This works like IsTradeCloseStrategy except that simulated positions are not excluded.
        /// The single non-leg row must be a BaseOptionPositionItemData that is MLO tradable, with
        /// fewer than five leg rows selected.
        /// </summary>
        public bool IsTradeSingleStrategy
        {
            get
            {
                if (_isTradeSingleStrategy)
                {
                    var legPositions =
                        SelectedOptionPositions.Where(item => !(item as BaseOptionPositionItemData).IsLegData);
                    if (legPositions != null && legPositions.Count() == 1)
                    {
                        if (legPositions.First() is BaseOptionPositionItemData &&
                            ((BaseOptionPositionItemData)legPositions.First()).IsMLOTradable
                            && SelectedOptionPositions.Count(item => item.IsLegData) < 5)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            set
            {
                if (_isTradeSingleStrategy != value)
                {
                    _isTradeSingleStrategy = value;
                    RaisePropertyChanged(IsTradeSingleStrategyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// CanShowRemoveMenuItem compares this column id against the strategy and simulated column
        /// ids.
        /// </summary>
        public string SelectedColumnName
        {
            get => _selectedColumnName;
            set
            {
                if (_selectedColumnName != value)
                {
                    _selectedColumnName = value;
                    RaisePropertyChanged(SelectedColumnNameChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// The list is filled by SetAddColumnList, and CanShowAddMenuItem reads its count.
        /// </summary>
        public ObservableCollection<IOAPositionsColumnInfo>  AddColumnNameList { get; set; } 

        /// <summary>
        /// The three notifications are raised on every assignment, even when the value is
        /// unchanged, so the add and remove menu items re-evaluate each time. Selecting the header
        /// with an empty column list fills the list first.
        /// </summary>
        public bool IsHeaderSelected
        {
            get => _isHeaderSelected;
            set
            {
                if (_isHeaderSelected != value)
                {
                    _isHeaderSelected = value;
                

                }

                if (_isHeaderSelected && AddColumnNameList.Count == 0) SetAddColumnList();
                RaisePropertyChanged(IsHeaderSelectedChangedEventArgs);
                RaisePropertyChanged(CanShowAddMenuItemChangedEventArgs);
                RaisePropertyChanged(CanShowRemoveMenuItemChangedEventArgs);
            }
        }

        public bool IsRowSelected
        {
            get => _isRowSelected;
            set
            {
                if (_isRowSelected != value)
                {
                    _isRowSelected = value;
                    RaisePropertyChanged(IsRowSelectedChangedEventArgs);
                    
                }
            }
        }
        public bool IsGridSelected
        {
            get => _isGridSelected;
            set
            {
                if (_isGridSelected != value)
                {
                    _isGridSelected = value;
                    RaisePropertyChanged(IsGridSelectedChangedEventArgs);

                }
            }
        }

        /// <summary>
        /// The add menu appears only on a header selection when at least one column is left to add.
        /// </summary>
        public bool CanShowAddMenuItem => IsHeaderSelected && AddColumnNameList.Count > 0;

        /// <summary>
        /// The strategy and simulated columns cannot be removed; every other header column can.
        /// </summary>
        public bool CanShowRemoveMenuItem
        {
            get => IsHeaderSelected && SelectedColumnName != StrategyColumnId && SelectedColumnName != IsSimulatedColumnId;
        }

        public bool IsMultiple
        {
            get => _isMultiple;
            set
            {
                if (_isMultiple != value)
                {
                    _isMultiple = value;
                    RaisePropertyChanged(IsIsMultipleChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Price alerts are off for multiple selection and for futures and future options; the
        /// chart property further down uses the same rule.
        /// </summary>
        public bool IsSetPriceAlertEnabledInPLCalculator
        {
            get => !IsMultiple && ContextViewModel.Type != SecurityType.Future && ContextViewModel.Type != SecurityType.FutureOption;
        }

        /// <summary>
        /// Each open and close action ANDs its stored flag with a context permission. Buy-to-open
        /// and sell-to-close share IsBuyToOpenSellToCloseEnabled, while sell-to-open and
        /// buy-to-close share IsSellToOpenBuyToCloseEnabled.
        /// </summary>
        public bool IsBuyToOpenEnabled
        {
            get => ContextViewModel.IsBuyToOpenSellToCloseEnabled && _isBuyToOpenEnabled;
            set
            {
                if (_isBuyToOpenEnabled != value)
                {
                    _isBuyToOpenEnabled = value;
                    RaisePropertyChanged(IsBuyToOpenEnabledChangedEventArgs);
                }
            }
        }

        public bool IsSellToOpenEnabled
        {
            get => ContextViewModel.IsSellToOpenBuyToCloseEnabled && _isSellToOpenEnabled;
            set
            {
                if (_isSellToOpenEnabled != value)
                {
                    _isSellToOpenEnabled = value;
                    RaisePropertyChanged(IsSellToOpenEnabledChangedEventArgs);
                }
            }
        }

        public bool IsBuyToCloseEnabled
        {
            get => ContextViewModel.IsSellToOpenBuyToCloseEnabled && _isBuyToCloseEnabled;
            set
            {
                if (_isBuyToCloseEnabled != value)
                {
                    _isBuyToCloseEnabled = value;
                    RaisePropertyChanged(IsBuyToCloseEnabledChangedEventArgs);
                }
            }
        }
        public bool IsSellToCloseEnabled
        {
            get => ContextViewModel.IsBuyToOpenSellToCloseEnabled && _isSellToCloseEnabled;
            set
            {
                if (_isSellToCloseEnabled != value)
                {
                    _isSellToCloseEnabled = value;
                    RaisePropertyChanged(IsSellToCloseEnabledChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Selling needs a single, real, non-SLO selected position; buy-to-cover below also needs a
        /// selected account whose indicators show margin agreement.
        /// </summary>
        public bool IsSellEnabled
        {
            get => !IsMultiple && SelectedPosition != null && !SelectedPosition.IsSimulatedPosition && !SelectedPosition.IsSLO;
        }

        public bool IsBuyToCoverEnabled
        {
            get => !IsMultiple && SelectedPosition != null && !SelectedPosition.IsSimulatedPosition && !SelectedPosition.IsSLO && SelectedAccount != null && SelectedAccount.Indicators.IsMarginAgree;
        }

        /// <summary>
        /// The action-menu variants pair with the same context permissions as the toolbar actions
        /// above, but keep their own stored flags.
        /// </summary>
        public bool IsBuyToCloseEnabledInActionMenu
        {
            get => ContextViewModel.IsSellToOpenBuyToCloseEnabled && _isBuyToCloseEnabledInActionMenu;
            set
            {
                if (_isBuyToCloseEnabledInActionMenu != value)
                {
                    _isBuyToCloseEnabledInActionMenu = value;
                    RaisePropertyChanged(IsBuyToCloseEnabledInActionMenuChangedEventArgs);
                }
            }
        }

        public bool IsSellToCloseEnabledInActionMenu
        {
            get => ContextViewModel.IsBuyToOpenSellToCloseEnabled && _isSellToCloseEnabledInActionMenu;
            set
            {
                if (_isSellToCloseEnabledInActionMenu != value)
                {
                    _isSellToCloseEnabledInActionMenu = value;
                    RaisePropertyChanged(IsSellToCloseEnabledInActionMenuChangedEventArgs);
                }
            }
        }

        public bool IsChartAvailableInPLCalculator
        {
            get => !IsMultiple && ContextViewModel.Type != SecurityType.Future && ContextViewModel.Type != SecurityType.FutureOption;
        }
        /// <summary>
        /// Unlike the single-strategy checks, this one counts non-leg rows and leg rows together,
        /// and the total must be under five. For example, two positions plus two option legs give
        /// four and pass, while three plus two give five and fail. A selection with no leg rows
        /// passes the option check, because Any on an empty set is false.
        /// </summary>
        public bool IsTradeCustomStrategy
        {
            get
            {
                if (_isTradeCustomStrategy)
                {
                    var legPositions =
                        SelectedOptionPositions.Where(item => !(item as BaseOptionPositionItemData).IsLegData);
                    var legs = SelectedOptionPositions.Where(item => (item as BaseOptionPositionItemData).IsLegData);
                    int totalLegs = (legPositions != null ? legPositions.Count() : 0)
                                    + (legs != null ? legs.Count() : 0);
                    if (totalLegs < 5 && legs != null && !legs.Any(leg => leg.IsOption == false ))
                    {
                        return true;
                    }                        
                }

                return false;
            }
            set
            {
                if (_isTradeCustomStrategy != value)
                {
                    _isTradeCustomStrategy = value;
                    RaisePropertyChanged(IsTradeCustomStrategyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Editing is allowed only on the P/L tab, when exactly one non-leg row is selected and
        /// that row is simulated.
        /// </summary>
        public bool IsEditSimulatedPosition
        {
            get
            {
                if (IsProfitAndLossCalTab)
                {
                    var legPositions =
                        SelectedOptionPositions.Where(item => !(item as BaseOptionPositionItemData).IsLegData);
                    if (legPositions != null && legPositions.Count() == 1)
                    {
                        if (legPositions.First().IsSimulatedPosition)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The single delete works on SelectedPosition: it must be a simulated non-leg row on the
        /// P/L tab.
        /// </summary>
        public bool CanDeleteSimulatedPosition
        {
            get => 
                IsProfitAndLossCalTab 
                 && SelectedPosition != null
                 && !SelectedPosition.IsLegData 
                 && SelectedPosition.IsSimulatedPosition;
        }

        /// <summary>
        /// The bulk delete needs two or more selected non-leg rows, all simulated. With exactly one
        /// such row this returns false, and the single-delete property applies instead.
        /// </summary>
        public bool CanDeleteSimulatedPositions
        {
            get
            {
                if (IsProfitAndLossCalTab)
                {
                    var legPositions =
                        SelectedOptionPositions.Where(item => !(item as BaseOptionPositionItemData).IsLegData);
                    if (legPositions != null && legPositions.Count() > 1)
                    {
                        return legPositions.All(item => item.IsSimulatedPosition);
                    }
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// This uses the same selection rule as IsEditSimulatedPosition: exactly one selected
        /// non-leg row, and it must be simulated.
        /// </summary>
        public bool CanDuplicateSimulatedPosition
        {
            get
            {
               if(IsProfitAndLossCalTab)
                {
                    var legPositions =
                        SelectedOptionPositions.Where(item => !(item as BaseOptionPositionItemData).IsLegData);
                    if (legPositions != null && legPositions.Count() == 1)
                    {
                        if (legPositions.First().IsSimulatedPosition)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Duplicating a real position needs a non-leg, non-simulated, MLO tradable
        /// SelectedPosition on the P/L tab.
        /// </summary>
        public bool CanDuplicateSelectedPosition
        {
            get => 
                IsProfitAndLossCalTab
                && SelectedPosition != null
                && !SelectedPosition.IsLegData
                &&  !SelectedPosition.IsSimulatedPosition
                && SelectedPosition.IsMLOTradable;
        }
    }
}
#endregion
