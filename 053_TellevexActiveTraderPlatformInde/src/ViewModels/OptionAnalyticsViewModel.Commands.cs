/*
 * Backs the option analytics screen with bindable properties and commands that are created on
 * first use and then cached. The implied-volatility input is validated against the selected
 * volatility mode and copied into the tool context so it is saved with the layout. The commands
 * edit the shared call context, run exports, reset calculator inputs, and add, remove, sort and
 * reorder columns of the positions grid. The column commands work on the preference list of
 * whichever calculator tab is selected and then push a fresh copy of that list back through
 * Update. The sort commands keep a summary row in place and rebuild the flattened positions list
 * from the grid's sorted items.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.Kali.CommonUI.PAL;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
#endregion Using Directives

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        public double? IVValue
        {
            get { return _ivValue; }
            set
            {
                // Validation and saving run only when the value really changes, so setting the
                // same value twice neither clears nor re-raises an error.
                if (_ivValue != value)
                {
                    _ivValue = value;

                    // Any earlier error is cleared first, so an error shown after this setter
                    // always belongs to the current value.
                    ClearError("IVValue");

                    // A null value or no selected mode skips range checks entirely, so the field
                    // is left without an error.
                    if (_ivValue != null && SelectedIVItem != null)
                    {
                        // Percent change allows negative values down to -100, for example -40 is
                        // accepted here while it fails under the plain IV mode.
                        if (SelectedIVItem.Key == IVKeys.IVPercentChange)
                        {
                            if (_ivValue.Value < -100d || _ivValue.Value > 10000d)
                            {
                                SetError("IVValue", "Enter a volatility percentage from -100 to 10,000");
                            }
                        }
                        else if (SelectedIVItem.Key == IVKeys.IV)
                        {
                            // Absolute IV must be 0 to 10,000, so 10,000 passes and 10,000.5
                            // raises InvalidIVValueMessage; the out-of-range value is still
                            // stored.
                            if (_ivValue.Value < 0d || _ivValue.Value > 10000d)
                            {
                                SetError("IVValue", InvalidIVValueMessage);
                            }
                        }
                    }

                    // Only non-null values are written, so clearing the field leaves the last
                    // stored value in the tool context.
                    if (_ivValue != null)
                        ToolLayoutProperties.ToolContext["IVValue"] = _ivValue;

                    RaisePropertyChanged(IVValueChangedEventArgs);
                }
            }
        }

        public string ChartGridHeaderText
        {
            get
            {
                // Chart types without their own case, and PL itself, fall through to the P/L
                // header.
                switch (SelectedPLChartType)
                {
                    case OptionAnalyticsChartType.Delta:
                        return DeltaGridHeader;
                    case OptionAnalyticsChartType.Gamma:
                        return GammaGridHeader;
                    case OptionAnalyticsChartType.Theta:
                        return ThetaGridHeader;
                    case OptionAnalyticsChartType.Vega:
                        return VegaGridHeader;
                    case OptionAnalyticsChartType.Rho:
                        return RhoGridHeader;
                    case OptionAnalyticsChartType.PL:
                    default:
                        return PLGridHeader;
                }
            }
        }

        /// <summary>
        /// Clears the context.
        /// </summary>
        public ICommand ClearContextCommand
        {
            get
            {
                return _clearContextCommand ??
                       (_clearContextCommand =
                        new RelayCommand<object>
                            (obj =>
                                {
                                    // The context is wiped and then rebuilt from the current
                                    // screen state, so only the keys set below survive a clear.
                                    ContextViewModel.ClearContext();
                                    // Reads the first entry of LocalContext, which must hold at
                                    // least one item or the indexer throws.
                                    ContextViewModel.BaseContext["ContractName"] = LocalContext[0]["ContractName"];
                                    ContextViewModel.BaseContext["TabName"] = SelectedTab.ToString();
                                    ContextViewModel.BaseContext.Symbol = SelectionSymbol;
                                    // Security type and the ETF flag are added only when a quote
                                    // is loaded; otherwise those keys stay absent after the clear.
                                    if (Quote != null)
                                    {
                                        ContextViewModel.BaseContext["SecurityType"] = Quote.Security.Type;
                                        ContextViewModel.BaseContext["IsETF"] = Quote.Security.IsETF;
                                    }
                                }));
            }
        }

        /// <summary>
        /// Go button click
        /// </summary>
        public ICommand GoCommand
        {
            get
            {
                // The command is built on the first get and kept in the field, so bindings always
                // receive the same instance; setting SelectionSymbol is all it does.
                return _goCommand ??
                        (_goCommand =
                        new RelayCommand<string>(symbol => SelectionSymbol = symbol));
            }
        }

        /// <summary>
        /// Refresh data
        /// </summary>
        public ICommand RefreshDataCommand
        {
            get
            {
                // Refreshing only calls UpdatePositions; the command parameter is ignored.
                return _refreshDataCommand ??
                        (_refreshDataCommand =
                        new RelayCommand<object>(obj =>
                                                 UpdatePositions()));
            }
        }

        /// <summary>
        /// Reset Command for Probability Calc
        /// </summary>
        public ICommand ProbCalcResetCommand
        {
            get
            {
                return _probCalcResetCommand ??
                       (_probCalcResetCommand =
                        new RelayCommand<object>(obj => SetDefaultValuesInProbCalc()));
            }
        }

        /// <summary>
        /// Default Value Command for P/L Calculator
        /// </summary>
        public ICommand PLCalcResetCommand
        {
            get
            {
                return _plCalcResetCommand ??
                       (_plCalcResetCommand =
                        new RelayCommand<object>(obj => 
                        {
                            // The flag is set before SetDefaultValuesInPLCalc runs, so anything
                            // that call triggers already sees the price targets marked as changed.
                            _arePriceTargetsChanged = true;
                            SetDefaultValuesInPLCalc();
                            // The expired-option filter is reset after the other defaults, so it
                            // ends up including expired options whatever the reset set before.
                            SelectedPLChartExpiredOption = PLChartExpiredOption.IncludeExpiredOptions;
                        }));
            }
        }

        /// <summary>
        /// Open simulated positions window
        /// </summary>
        public ICommand OpenSimulatedPositionsCommand
        {
            get
            {
                // Passes the calling view with false and no position, unlike
                // EditSimulatedPosition, which passes no view, true, and a position.
                return _openSimulatedPositionsCommand ??
                       (_openSimulatedPositionsCommand =
                        new RelayCommand<UserControl>(analyticsView => OpenSimulatedPositionsWindow(analyticsView, false, null)));
            }
        }

        public bool IsProfitLossAvailable
        {
            get { return _isProfitLossAvailable; }
            set
            {
                // The notification fires only on a real change, so repeated assignments of the
                // same flag do not refresh the view.
                if (_isProfitLossAvailable != value)
                {
                    _isProfitLossAvailable = value;
                    RaisePropertyChanged(IsProfitLossAvailableChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets a default sort command for TBT grid.
        /// </summary>
        public ICommand TBTDefaultSortCommand
        {
            get
            {
                // The command receives this view model, so it acts on the same instance that
                // exposes it.
                return _tbtDefaultSortCommand ?? (_tbtDefaultSortCommand = new TBTDefaultSortCommand(this));
            }
        }

        /// <summary>
        /// Gets a default sort command for Positions grid.
        /// </summary>
        public ICommand PositionsDefaultSortCommand
        {
            get
            {
                return _positionsDefaultSortCommand ?? (_positionsDefaultSortCommand = new PositionsDefaultSortCommand(this));
            }
        }

        /// <summary>
        /// Export a grid to csv or xls file.
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                return _exportCommand ??
                       (_exportCommand = new RelayCommand<string>(action =>
                                                                        {
                                                                            // Only the P/L calculator and biggest-trades tabs
                                                                            // respond; on any other tab, or with an unrecognised
                                                                            // action string, the command does nothing.
                                                                            if (SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                                                                            {
                                                                                // On the P/L tab the export runs in the view model,
                                                                                // with Excel mapped to ExcelML and CSV to Csv.
                                                                                if (ExcelExport.Equals(action))
                                                                                {
                                                                                    Export(ExportFormat.ExcelML);
                                                                                }
                                                                                else if (CsvExport.Equals(action))
                                                                                {
                                                                                    Export(ExportFormat.Csv);
                                                                                }
                                                                            }
                                                                            else if (SelectedTab == OptionAnalyticsTab.TodaysBiggestTrades)
                                                                            {
                                                                                if (CsvExport.Equals(action))
                                                                                {
                                                                                    // On the biggest trades tab, exporting is passed to
                                                                                    // the view through NeedViewAction instead of calling
                                                                                    // Export directly.
                                                                                    NeedViewAction = ViewAction.ExportCsv;
                                                                                }
                                                                                else if (ExcelExport.Equals(action))
                                                                                {
                                                                                    NeedViewAction = ViewAction.ExcelExport;
                                                                                }
                                                                            }
                                                                        }));
            }
        }


        /// <summary>
        /// Raised when Sorting event occurs.
        /// </summary>
        public ICommand SortPositionsCommand
        {
            get
            {
                // Handles the grid's Sorting event before the sort is applied; the summary branch
                // replaces the grid's own sort with two descriptors built here.
                return _sortPositionsCommand ?? (_sortPositionsCommand = new RelayCommand<GridViewSortingEventArgs>(args =>
                {
                    // Events raised by anything other than a RadGridView are ignored, and the
                    // saved sort state is then left unchanged.
                    var gridView = args.Source as RadGridView;

                    if (gridView == null)
                        return;

                    // SingleOrDefault returns null when no summary row exists and throws if more
                    // than one position is marked as summary.
                    var summaryItem = _optionPositions.Where(item => (item.IsSummaryData)).SingleOrDefault();

                    // Without a summary row, or on other tabs, the grid sorts normally and only
                    // the sort state is recorded below.
                    if (summaryItem != null && SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                    {
                        // Cancelling the built-in sort lets the descriptors added below decide the
                        // order instead.
                        args.Cancel = true;

                        // The summary row gets the value that sorts last in the chosen direction:
                        // MaxValue when ascending and MinValue when descending, so it stays at the
                        // end either way.
                        summaryItem.SortIndx = (args.NewSortingState == SortingState.Descending ? Int32.MinValue : Int32.MaxValue);

                        // Old descriptors are removed so the two added below are the only sort
                        // keys.
                        if (gridView.SortDescriptors != null && gridView.SortDescriptors.Count > 0)
                            gridView.SortDescriptors.Clear();

                        // Column indicators are reset because the cancelled sort would otherwise
                        // leave stale arrows on other columns.
                        foreach (var gridColumn in gridView.Columns)
                            gridColumn.SortingState = SortingState.None;

                        // Sorting state None, as well as Ascending, maps to Ascending here; only
                        // Descending sorts downward.
                        var summarySortDescriptor = new ColumnSortDescriptor
                        {
                            Column = gridView.Columns.Where(column => column.UniqueName.Equals("SortField")).FirstOrDefault(),
                            SortDirection = (args.NewSortingState == SortingState.Descending ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending)
                        };

                        var sortDescriptor = new ColumnSortDescriptor
                        {
                            Column = gridView.Columns.Where(column => column.UniqueName.Equals(args.Column.UniqueName)).FirstOrDefault(),
                            SortDirection = (args.NewSortingState == SortingState.Descending ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending)
                        };

                        // The SortField descriptor is added first so it is the primary key and
                        // keeps the summary row in place; the clicked column only orders the
                        // remaining rows.
                        gridView.SortDescriptors.Add(summarySortDescriptor);
                        gridView.SortDescriptors.Add(sortDescriptor);

                        // The flattened list is rebuilt from the grid's current items so that it
                        // follows the new order.
                        PopulatePositionsFlattenedList(gridView.Items.OfType<StrategyPositionItemData>().ToList());

                        _currentSortedColumn = args.Column.UniqueName;
                    }

                    // A cycle back to no sort is turned into ascending, so the stored state is
                    // never None.
                    if (args.NewSortingState == SortingState.None)
                        args.NewSortingState = SortingState.Ascending;

                    _currentSortingState = args.NewSortingState;
                }));
            }
        }

        /// <summary>
        /// Raised when Sorted event occurs.
        /// </summary>
        public ICommand PositionsSortedCommand
        {
            get
            {
                // Handles the grid's Sorted event, after the order is applied, so the flattened
                // list follows the grid's new order.
                return _positionsSortedCommand ?? (_positionsSortedCommand = new RelayCommand<GridViewSortedEventArgs>
                    (args =>
                    {
                        var gridView = args.Source as RadGridView;
                        if (gridView != null)
                        {
                            PopulatePositionsFlattenedList(gridView.Items.OfType<StrategyPositionItemData>().ToList());
                        }

                        // The sorted column is recorded even when the source is not a RadGridView
                        // and the list was not rebuilt.
                        _currentSortedColumn = args.Column.UniqueName;
                    }));
            }
        }

        /// <summary>
        /// Gets the load PL columns command.
        /// </summary>
        /// <value>The load PL columns command.</value>
        public ICommand LoadPLColumnsCommand
        {
            // Protected setter means only this class or a derived type assigns it; it stays null
            // until then.
            get;
            protected set;
        }

        /// <summary>
        /// Gets the load prob columns command.
        /// </summary>
        /// <value>The load prob columns command.</value>
        public ICommand LoadProbColumnsCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the save PL preferences command.
        /// </summary>
        /// <value>The save PL preferences command.</value>
        public ICommand SavePLPreferencesCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the save prob preferences command.
        /// </summary>
        /// <value>The save prob preferences command.</value>
        public ICommand SaveProbPreferencesCommand
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the add column command.
        /// </summary>
        /// <value>The add column command.</value>
        public ICommand AddColumnCommand
        {
            get
            {
                // Takes the ID of the column to add and inserts it next to the currently selected
                // column of the active calculator tab.
                return this._addColumnCommand ?? (this._addColumnCommand = new RelayCommand<string>
                    (name =>
                    {
                        List<OAPositionsColumnPreference> preferences = null;
                        // Only the P/L and probability tabs have column preferences; on other tabs
                        // preferences stay null and nothing happens.
                        if (OptionAnalyticsTab.ProfitLossCalculator == this.SelectedTab)
                        {
                            preferences = this.PLCalcPreferences.PLCalcColumns;
                        }
                        else if (OptionAnalyticsTab.ProbabilityCalculator == this.SelectedTab)
                        {
                            preferences = this.ProbCalcPreferences.ProbCalcColumns;
                        }

                        if (preferences != null && !string.IsNullOrWhiteSpace(name))
                        {
                            // The new column goes right after the selected one: with columns A, B,
                            // C and B selected, IndexOf gives 1 and the insert goes at 2, giving
                            // A, B, new, C; if no column is selected, IndexOf gives -1 and the
                            // column goes first.
                            preferences.Insert(preferences.Select(c => c.ColumnID).ToList().IndexOf(this.SelectedColumnName) + 1, new OAPositionsColumnPreference { ColumnID = name });

                            // An added column leaves the list of columns still offered for adding,
                            // so it cannot be added twice from the menu.
                            var columnInfo = this.AddColumnNameList.FirstOrDefault(c => c.ColumnID == name);
                            if (columnInfo != null)
                            {
                                this.AddColumnNameList.Remove(columnInfo);

                                // Notifies only when the list has just become empty, the point at
                                // which the add menu item should hide.
                                if (this.AddColumnNameList.Count == 0)
                                {
                                    RaisePropertyChanged(CanShowAddMenuItemChangedEventArgs);
                                }
                            }

                            // A new list of new preference objects is passed to Update, so the
                            // saved preferences do not share items with the working list.
                            var refreshedPreferences = preferences.Select(c => new OAPositionsColumnPreference { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth }).ToList();

                            if (OptionAnalyticsTab.ProfitLossCalculator == this.SelectedTab)
                            {
                                this.PLCalcPreferences.Update(refreshedPreferences);
                            }
                            else if (OptionAnalyticsTab.ProbabilityCalculator == this.SelectedTab)
                            {
                                this.ProbCalcPreferences.Update(refreshedPreferences);
                            }
                        }
                    }));
            }
        }

        /// <summary>
        /// Gets the remove column command.
        /// </summary>
        /// <value>The remove column command.</value>
        public ICommand RemoveColumnCommand
        {
            get
            {
                // Removes the currently selected column; the command parameter is not used.
                return this._removeColumnCommand ?? (this._removeColumnCommand = new RelayCommand<string>
                    ((name) =>
                    {
                        List<OAPositionsColumnPreference> preferences = null;
                        OAPositionsColumnNames.IOAPositionsColumnInfo columnInfo = null;

                        if (OptionAnalyticsTab.ProfitLossCalculator == this.SelectedTab)
                        {
                            preferences = this.PLCalcPreferences.PLCalcColumns;

                            // Column details are looked up in the full catalogue for the tab, so
                            // the removed column can be offered again in the add menu.
                            columnInfo = OAPositionsColumnNames.GetAllColumns(OAColumnsType.PLCalc).FirstOrDefault(c => c.ColumnID == this.SelectedColumnName);
                        }
                        else if (OptionAnalyticsTab.ProbabilityCalculator == this.SelectedTab)
                        {
                            preferences = this.ProbCalcPreferences.ProbCalcColumns;

                            columnInfo = OAPositionsColumnNames.GetAllColumns(OAColumnsType.ProbCalc).FirstOrDefault(c => c.ColumnID == this.SelectedColumnName);
                        }

                        // Without a selected column nothing is removed or saved.
                        if (preferences != null && !string.IsNullOrWhiteSpace(this.SelectedColumnName))
                        {
                            // Only the first entry with the selected ID is removed.
                            var toRemove = preferences.Where(item => item.ColumnID == this.SelectedColumnName).FirstOrDefault();
                            if (toRemove != null)
                            {
                                preferences.Remove(toRemove);
                                // A column missing from the catalogue is still removed but is not
                                // returned to the add menu.
                                if (columnInfo != null)
                                {
                                    this.AddColumnNameList.Add(columnInfo);

                                    // A count of one means the list has just gone from empty to
                                    // non-empty, the point at which the add menu item should show
                                    // again.
                                    if (this.AddColumnNameList.Count == 1)
                                    {
                                        RaisePropertyChanged(CanShowAddMenuItemChangedEventArgs);
                                    }
                                }
                            }

                            // Preferences are copied and saved even when nothing was removed, as
                            // with the add command.
                            var refreshedPreferences = preferences.Select(c => new OAPositionsColumnPreference { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth }).ToList();

                            if (OptionAnalyticsTab.ProfitLossCalculator == this.SelectedTab)
                            {
                                this.PLCalcPreferences.Update(refreshedPreferences);
                            }
                            else if (OptionAnalyticsTab.ProbabilityCalculator == this.SelectedTab)
                            {
                                this.ProbCalcPreferences.Update(refreshedPreferences);
                            }
                        }

                    }
                    ));
            }
        }

        /// <summary>
        /// Delete simulated position
        /// </summary>
        public ICommand DeleteSimulatedPositions
        {
            get
            {
                // Deleting ignores the parameter and calls DeleteSimPositions.
                return _deleteSimulatedPositions ??
                       (_deleteSimulatedPositions =
                        new RelayCommand<object>(o=>DeleteSimPositions()));
            }
        }

        /// <summary>
        /// Duplicate Positions
        /// </summary>
        public ICommand DuplicatePositionsCommand
        {
            get
            {
                // Duplicating ignores the parameter and calls DuplicatePositions.
                return _duplicatePositionsCommand ??
                       (_duplicatePositionsCommand =
                        new RelayCommand<object>(o => DuplicatePositions()));
            }
        }


        /// <summary>
        /// Gets the edit simulated position command.
        /// </summary>
        /// <value>The edit simulated position command.</value>
        public ICommand EditSimulatedPosition
        {
            get
            {
                return _editSimulatedPosition ?? (_editSimulatedPosition = new RelayCommand<object>(item =>
                    {
                        // With no item passed, the first selected position is edited;
                        // SelectedOptionPositions must then be non-empty or First throws.
                        if(item == null)
                        {
                            OpenSimulatedPositionsWindow(null, true, SelectedOptionPositions.First() as StrategyPositionItemData);
                        }
                        else
                        {
                            // A passed item that is not a StrategyPositionItemData becomes null
                            // through the as cast.
                            OpenSimulatedPositionsWindow(null, true, item as StrategyPositionItemData);
                        }
                    }));
            }
        }

        /// <summary>
        /// Raised when Columns are Reordering
        /// </summary>
        public ICommand PositionsColumnReorderingCommand
        {
            get
            {
                return _positionsColumnReorderingCommand ?? (_positionsColumnReorderingCommand = new RelayCommand<ColumnReorderingEventArgs>(eventArgs =>
                    {
                        // Dropping a column at display index 0 or 1 is cancelled, so the first two
                        // positions of the grid stay fixed while other columns can still move.
                        if (eventArgs.NewDisplayIndex == 0 || eventArgs.NewDisplayIndex == 1)
                        {
                            eventArgs.Cancel = true;
                        }
                    }));
            }
        }

        /// <summary>
        /// Launches a trade from the bid of a position.
        /// </summary>
        public override ICommand LaunchTradeFromBidCommand
        {
            get
            {
                // Passes true to LaunchTrade for the chosen position, in contrast to a launch from
                // the ask side.
                return _launchTradeFromBidCommand ??
                       (_launchTradeFromBidCommand =
                        new RelayCommand<BaseOptionPositionItemData>(
                            item =>
                            LaunchTrade(item, true)));
            }
        }
    }
}
