/*
 * Holds the option analytics view model's cached change-notification arguments, its tab and
 * profit/loss chart enums, and its pane lifecycle. On activation it resets zoom and layout state
 * and restores the saved tab and symbol from the first LocalContext entry. It then runs the base
 * activation, reads the persisted layout and, behind a flag on PLCalcPreferences, loads
 * simulated-position preferences. Each new quote is checked, seeds the underlying and target
 * prices, and triggers option chain, summary or statistics requests depending on the selected tab.
 * Deactivation detaches event handlers and clears collections before the base deactivation runs,
 * and blanks the symbol last.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Telerik.Windows.Controls;
using Tellevex.Kali.Common.PAL;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;
using System.ComponentModel.Composition;
using System.Windows.Media.Animation;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// This View Model implements the IOptionAnalyticsViewModel
    /// </summary>
    public partial class OptionAnalyticsViewModel : BaseQuoteViewModel, IOptionAnalyticsViewModel
    {
        # region Variables

        /// <summary>
        /// Upper bound on simulated positions. It is static but not readonly, so it can be
        /// reassigned at run time. The message below has a {0} composite-format slot; formatting it
        /// with a value of 20 yields "You can only have 20 simulated positions at a time." followed
        /// by the second sentence.
        /// </summary>
        private static int SimulatedPositionLimit = 20;
        /// <summary>
        /// The embedded \r\n splits the message into two lines: the limit statement, then the
        /// instruction to delete a position first.
        /// </summary>
        private static readonly string SimulatedPositionsErrorMessage = "You can only have {0} simulated positions at a time.\r\nPlease delete a simulated position before adding another one.";

        /// <summary>
        /// ActivatePane casts the persisted LocalContext[0].TabIndex integer straight to this enum.
        /// The member order is therefore part of the saved format: 0 OptionStatistics, 1
        /// TodaysBiggestTrades, 2 ProbabilityCalculator, 3 ProfitLossCalculator. Reordering the
        /// members would restore the wrong tab. Casting an out-of-range integer gives an unnamed
        /// enum value rather than an exception.
        /// </summary>
        private enum OptionAnalyticsTab
        {
            /// <summary>
            /// Giving Undefined the value -1 makes the implicit numbering of the following members
            /// start at 0. Deactivate writes -1 to SelectedTabIndex, the same number as this
            /// member.
            /// </summary>
            Undefined = -1,
            OptionStatistics,
            TodaysBiggestTrades,
            ProbabilityCalculator,
            ProfitLossCalculator
        } ;

        /// <summary>
        /// Has two members with implicit values 0 (AcrossExp) and 1 (Compare), so a
        /// default-initialized field of this type is AcrossExp.
        /// </summary>
        public enum PLChartMode
        {
            AcrossExp,
            Compare          
        }

        /// <summary>
        /// IncludeExpiredOptions is the first member (value 0) and is also the value Deactivate
        /// restores, so both a fresh field and a deactivated pane start out including expired
        /// options.
        /// </summary>
        public enum PLChartExpiredOption
        {
            IncludeExpiredOptions,
            ExcludeExpiredOptions
        }

        /// <summary>
        /// Each change-argument object is created once and reused for every notification of its
        /// property, so raising a change allocates nothing. The string passed in, not the field
        /// name, decides which bound property refreshes, so it must match the property name
        /// exactly.
        /// </summary>
        private static readonly PropertyChangedEventArgs OptionStatisticsItemPropertyChangedEventArgs = new PropertyChangedEventArgs("OptionStatisticsItem");
        private static readonly PropertyChangedEventArgs OptionStatisticsPropertyChangedEventArgs = new PropertyChangedEventArgs("OptionStatistics");
        private static readonly PropertyChangedEventArgs OptionChartChangedEventArgs = new PropertyChangedEventArgs("OptionChart");
        private static readonly PropertyChangedEventArgs SelectedVolatilityPresetChangedEventArgs = new PropertyChangedEventArgs("SelectedVolatilityPreset");
        private static readonly PropertyChangedEventArgs VolatilityChangedEventArgs = new PropertyChangedEventArgs("Volatility");
        private static readonly PropertyChangedEventArgs IsOADataAvailableChangedEventArgs = new PropertyChangedEventArgs("IsOADataAvailable");
        private static readonly PropertyChangedEventArgs IsLiveVolDataAvailableChangedEventArgs = new PropertyChangedEventArgs("IsLiveVolDataAvailable");
        private static readonly PropertyChangedEventArgs IsActivDownChangedEventArgs = new PropertyChangedEventArgs("IsActivDown");
        private static readonly PropertyChangedEventArgs VolatilityPresetsChangedEventArgs = new PropertyChangedEventArgs("VolatilityPresets");
        private static readonly PropertyChangedEventArgs EvaluationDateChangedEventArgs = new PropertyChangedEventArgs("EvaluationDate");
       
        /// <summary>
        /// Account and position-error arguments, grouped with the monthly expiration dates
        /// argument.
        /// </summary>
        private static readonly PropertyChangedEventArgs AccountsPropertyChangedEventArgs = new PropertyChangedEventArgs("Accounts");
        private static readonly PropertyChangedEventArgs SelectedAccountPropertyChangedEventArgs = new PropertyChangedEventArgs("SelectedAccount");
        private static readonly PropertyChangedEventArgs PositionsErrorMessagePropertyChangedEventArgs = new PropertyChangedEventArgs("PositionsErrorMessage");
        private static readonly PropertyChangedEventArgs ShowPositionsErrorPropertyChangedEventArgs = new PropertyChangedEventArgs("ShowPositionsError");
        private static readonly PropertyChangedEventArgs MonthlyExpirationDatesChangedEventArgs = new PropertyChangedEventArgs("MonthlyExpirationDates");

        /// <summary>
        /// Date arguments for the user-entered, midpoint and expiration dates.
        /// </summary>
        private static readonly PropertyChangedEventArgs UserEnteredDatePropertyChangedEventArgs = new PropertyChangedEventArgs("UserEnteredDate");
        private static readonly PropertyChangedEventArgs MidPointDatePropertyChangedEventArgs = new PropertyChangedEventArgs("MidPointDate");
        private static readonly PropertyChangedEventArgs ExpirationDatePropertyChangedEventArgs = new PropertyChangedEventArgs("ExpirationDate");

        /// <summary>
        /// Price arguments for the two target prices and the underlying price. OnQuoteChanged
        /// assigns TargetPrice1 and UnderlyingPrice.
        /// </summary>
        private static readonly PropertyChangedEventArgs TargetPrice1PropertyChangedEventArgs = new PropertyChangedEventArgs("TargetPrice1");
        private static readonly PropertyChangedEventArgs TargetPrice2PropertyChangedEventArgs = new PropertyChangedEventArgs("TargetPrice2");
        private static readonly PropertyChangedEventArgs UnderlyingPriceChangedEventArgs = new PropertyChangedEventArgs("UnderlyingPrice");

        /// <summary>
        /// Command properties also get change arguments, so a view bound to a command is told when
        /// that command object is replaced.
        /// </summary>
        private static readonly PropertyChangedEventArgs GoCommandChangedEventArgs = new PropertyChangedEventArgs("GoCommand");
        
        private static readonly PropertyChangedEventArgs ProbCalcResetCommandChangedEventArgs = new PropertyChangedEventArgs("ProbCalcResetCommand");

        private static readonly PropertyChangedEventArgs PLCalcResetCommandChangedEventArgs = new PropertyChangedEventArgs("PLCalcResetCommand");
        
        private static readonly PropertyChangedEventArgs TBTDefaultSortCommandChangedEventArgs = new PropertyChangedEventArgs("TBTDefaultSortCommand");

        /// <summary>
        /// Arguments for column add/remove commands and for loading and saving the column
        /// preferences of the profit/loss and probability grids.
        /// </summary>
        private static readonly PropertyChangedEventArgs AddColumnCommandChangedEventArgs = new PropertyChangedEventArgs("AddColumnCommand");
        private static readonly PropertyChangedEventArgs RemoveColumnCommandChangedEventArgs = new PropertyChangedEventArgs("RemoveColumnCommand");
        private static readonly PropertyChangedEventArgs LoadPLColumnsCommandChangedEventArgs = new PropertyChangedEventArgs("LoadPLColumnsCommand");
        private static readonly PropertyChangedEventArgs LoadProbColumnsCommandChangedEventArgs = new PropertyChangedEventArgs("LoadProbColumnsCommand");
        private static readonly PropertyChangedEventArgs SavePLPreferencesCommandChangedEventArgs = new PropertyChangedEventArgs("SavePLPreferencesCommand");
        private static readonly PropertyChangedEventArgs SaveProbPreferencesCommandChangedEventArgs = new PropertyChangedEventArgs("SaveProbPreferencesCommand");
        
        /// <summary>
        /// Chart type, chart mode and expired-option selection for the profit/loss chart; the last
        /// two use the PLChartMode and PLChartExpiredOption enums above.
        /// </summary>
        private static readonly PropertyChangedEventArgs SelectedPLChartTypeChangedArgs = new PropertyChangedEventArgs("SelectedPLChartType");

        private static readonly PropertyChangedEventArgs SelectedPLChartModeChangedArgs = new PropertyChangedEventArgs("SelectedPLChartMode");

        private static readonly PropertyChangedEventArgs SelectedPLChartExpiredOptionChangedArgs = new PropertyChangedEventArgs("SelectedPLChartExpiredOption");


        private static readonly PropertyChangedEventArgs SelectedOptionPositionsChangedEventArgs = new PropertyChangedEventArgs("SelectedOptionPositions");

        /// <summary>
        /// The field name differs from its string; bindings see "IsSettingsAvailable", the string
        /// given here.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsSettingAvailableChangedEventArgs = new PropertyChangedEventArgs("IsSettingsAvailable");
        private static readonly PropertyChangedEventArgs IsExportAvailableChangedEventArgs = new PropertyChangedEventArgs("IsExportAvailable");
        private static readonly PropertyChangedEventArgs SelectedPositionChangedEventArgs = new PropertyChangedEventArgs("SelectedPosition");
        private static readonly PropertyChangedEventArgs PositionEmptyTextChangedEventArgs = new PropertyChangedEventArgs("PositionEmptyText");
        private static readonly PropertyChangedEventArgs IsProfitLossAvailableChangedEventArgs = new PropertyChangedEventArgs("IsProfitLossAvailable");
        private static readonly PropertyChangedEventArgs PositionsHeightPropertyChangedEventArgs = new PropertyChangedEventArgs("PositionsHeight");
        private static readonly PropertyChangedEventArgs HasUserModifiedPositionsHeightPropertyChangedEventArgs = new PropertyChangedEventArgs("HasUserModifiedPositionsHeight");
        private static readonly PropertyChangedEventArgs IsPositionsGridExpandedPropertyChangedEventArgs = new PropertyChangedEventArgs("IsPositionsGridExpanded");
        private static readonly PropertyChangedEventArgs IsSecondaryToolBarExpandedPropertyChangedEventArgs = new PropertyChangedEventArgs("IsSecondaryToolBarExpanded");
        private static readonly PropertyChangedEventArgs IsTradeCloseStrategyChangedEventArgs = new PropertyChangedEventArgs("IsTradeCloseStrategy");
        private static readonly PropertyChangedEventArgs IsTradeSingleStrategyChangedEventArgs = new PropertyChangedEventArgs("IsTradeSingleStrategy");
        private static readonly PropertyChangedEventArgs IsHeaderSelectedChangedEventArgs = new PropertyChangedEventArgs("IsHeaderSelected");
        private static readonly PropertyChangedEventArgs IsRowSelectedChangedEventArgs = new PropertyChangedEventArgs("IsRowSelected");
        private static readonly PropertyChangedEventArgs IsGridSelectedChangedEventArgs = new PropertyChangedEventArgs("IsGridSelected");
        private static readonly PropertyChangedEventArgs SelectedColumnNameChangedEventArgs = new PropertyChangedEventArgs("SelectedColumnName");
        private static readonly PropertyChangedEventArgs CanShowAddMenuItemChangedEventArgs = new PropertyChangedEventArgs("CanShowAddMenuItem");
        private static readonly PropertyChangedEventArgs CanShowRemoveMenuItemChangedEventArgs = new PropertyChangedEventArgs("CanShowRemoveMenuItem");
        private static readonly PropertyChangedEventArgs IsSetPriceAlertEnabledInPLCalculatorChangedEventArgs = new PropertyChangedEventArgs("IsSetPriceAlertEnabledInPLCalculator");
        private static readonly PropertyChangedEventArgs IsBuyToOpenEnabledChangedEventArgs = new PropertyChangedEventArgs("IsBuyToOpenEnabled");
        private static readonly PropertyChangedEventArgs IsSellToOpenEnabledChangedEventArgs = new PropertyChangedEventArgs("IsSellToOpenEnabled");
        private static readonly PropertyChangedEventArgs IsBuyToCloseEnabledChangedEventArgs = new PropertyChangedEventArgs("IsBuyToCloseEnabled");
        private static readonly PropertyChangedEventArgs IsSellToCloseEnabledChangedEventArgs = new PropertyChangedEventArgs("IsSellToCloseEnabled");
        private static readonly PropertyChangedEventArgs IsChartAvailableInPLCalculatorChangedEventArgs = new PropertyChangedEventArgs("IsChartAvailableInPLCalculator");
        private static readonly PropertyChangedEventArgs IsTradeCustomStrategyChangedEventArgs = new PropertyChangedEventArgs("IsTradeCustomStrategy");
        private static readonly PropertyChangedEventArgs IsEditSimulatedPositionChangedEventArgs = new PropertyChangedEventArgs("IsEditSimulatedPosition");
        private static readonly PropertyChangedEventArgs CanDeleteSimulatedPositionChangedEventArgs = new PropertyChangedEventArgs("CanDeleteSimulatedPosition");
        private static readonly PropertyChangedEventArgs CanDeleteSimulatedPositionsChangedEventArgs = new PropertyChangedEventArgs("CanDeleteSimulatedPositions");
        private static readonly PropertyChangedEventArgs CanDuplicateSimulatedPositionChangedEventArgs = new PropertyChangedEventArgs("CanDuplicateSimulatedPosition");
        private static readonly PropertyChangedEventArgs CanDuplicateSelectedPositionChangedEventArgs = new PropertyChangedEventArgs("CanDuplicateSelectedPosition");
        private static readonly PropertyChangedEventArgs CanDuplicateSelectedPositionsChangedEventArgs = new PropertyChangedEventArgs("CanDuplicateSelectedPositions");
        private static readonly PropertyChangedEventArgs IsDuplicatePosOrDuplicateSimPosChangedEventArgs = new PropertyChangedEventArgs("IsDuplicatePosOrDuplicateSimPos");
        /// <summary>
        /// Bindings see "IsMultiple", the string given here, regardless of the field's doubled
        /// prefix.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsIsMultipleChangedEventArgs = new PropertyChangedEventArgs("IsMultiple");

        /// <summary>
        /// Availability flags for menu items. They are also bundled into
        /// RightClickMenusChangedEventArgs below.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsFPIAAAvailableChangedEventArgs = new PropertyChangedEventArgs("IsFPIAAAvailable");
        private static readonly PropertyChangedEventArgs IsQuoteAvailableChangedEventArgs = new PropertyChangedEventArgs("IsQuoteAvailable");
        private static readonly PropertyChangedEventArgs IsResearchAvailableChangedEventArgs = new PropertyChangedEventArgs("IsResearchAvailable");
        private static readonly PropertyChangedEventArgs IsOptionAnalyticsAvailableChangedEventArgs = new PropertyChangedEventArgs("IsOptionAnalyticsAvailable");

        private static readonly PropertyChangedEventArgs IsPinkSheetsChangedEventArgs = new PropertyChangedEventArgs("IsPinkSheets");

        private static readonly PropertyChangedEventArgs IsProbCalcDataAvailableEventArgs = new PropertyChangedEventArgs("IsProbCalcDataAvailable");

        private static readonly PropertyChangedEventArgs IsTradeStrategyEnabledEventArges = new PropertyChangedEventArgs("IsTradeStrategyEnabled");

        /// <summary>
        /// The "Arges" spelling is only in the field name; the notified property is
        /// "NeedToResortPositions".
        /// </summary>
        private static readonly PropertyChangedEventArgs NeedToResortPositionsEventArges = new PropertyChangedEventArgs("NeedToResortPositions");
       
        private static readonly PropertyChangedEventArgs PositionsDefaultSortCommandChangedEventArgs = new PropertyChangedEventArgs("PositionsDefaultSortCommand");

        private static readonly PropertyChangedEventArgs SortPositionsCommandChangedEventArgs = new PropertyChangedEventArgs("SortPositionsCommand");
        private static readonly PropertyChangedEventArgs PositionsSortedCommandChangedEventArgs = new PropertyChangedEventArgs("PositionsSortedCommand");

        private static readonly PropertyChangedEventArgs LaunchTradeFromAskCommandChangedEventArgs = new PropertyChangedEventArgs("LaunchTradeFromAskCommand");
        private static readonly PropertyChangedEventArgs LaunchTradeFromBidCommandChangedEventArgs = new PropertyChangedEventArgs("LaunchTradeFromBidCommand");

        private static readonly PropertyChangedEventArgs PositionsSelectionCompleteCommandChangedEventArgs = new PropertyChangedEventArgs("PositionsSelectionCompleteCommand");
        
        private static readonly PropertyChangedEventArgs IsProfitAndLossCalTabChangedEventArgs = new PropertyChangedEventArgs("IsProfitAndLossCalTab");

        /// <summary>
        /// PBar and TotalEvalPrice are notified under exactly these names.
        /// </summary>
        private static readonly PropertyChangedEventArgs PBarChangedEventArgs = new PropertyChangedEventArgs("PBar");
        private static readonly PropertyChangedEventArgs TotalEvalPriceChangedEventArgs = new PropertyChangedEventArgs("TotalEvalPrice");

        private static readonly PropertyChangedEventArgs IsSingleLegStrategyChangedEventArgs = new PropertyChangedEventArgs("IsSingleLegStrategy");
        private static readonly PropertyChangedEventArgs IsFindAllPositionsChangedEventArgs = new PropertyChangedEventArgs("IsFindAllPositions");
        private static readonly PropertyChangedEventArgs IsBuyToCloseEnabledInActionMenuChangedEventArgs = new PropertyChangedEventArgs("IsBuyToCloseEnabledInActionMenu");
        private static readonly PropertyChangedEventArgs IsSellToCloseEnabledInActionMenuChangedEventArgs = new PropertyChangedEventArgs("IsSellToCloseEnabledInActionMenu");

        // Date Controls
        private static readonly PropertyChangedEventArgs IsExpirationDateVisibleChangedEventArgs = new PropertyChangedEventArgs("IsExpirationDateVisible");
        /// <summary>
        /// Together with the expiration date argument declared just above, these control which of
        /// the expiration, evaluation and today date controls are shown.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsEvalDateVisibleChangedEventArgs = new PropertyChangedEventArgs("IsEvalDateVisible");
        private static readonly PropertyChangedEventArgs IsTodayDateVisibleChangedEventArgs = new PropertyChangedEventArgs("IsTodayDateVisible");

        /// <summary>
        /// Arguments for the row and column positions of the evaluation and expiration dates in the
        /// chart legend and in the profit/loss grid.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsOptionDataChangedEventArgs = new PropertyChangedEventArgs("IsOptionData");
        private static readonly PropertyChangedEventArgs EvalDateColumnNumberInChartLegendChangedEventArgs = new PropertyChangedEventArgs("EvalDateColumnNumberInChartLegend");
        private static readonly PropertyChangedEventArgs ExpDateColumnNumberInChartLegendChangedEventArgs = new PropertyChangedEventArgs("ExpDateColumnNumberInChartLegend");
        private static readonly PropertyChangedEventArgs EvalDateRowNumberInPLGridChangedEventArgs = new PropertyChangedEventArgs("EvalDateRowNumberInPLGrid");
        private static readonly PropertyChangedEventArgs ExpDateRowNumberInPLGridChangedEventArgs = new PropertyChangedEventArgs("ExpDateRowNumberInPLGrid");

        private static readonly PropertyChangedEventArgs UnrealizedGainLossChangedEventArgs = new PropertyChangedEventArgs("UnrealizedGainLoss");

        private static readonly PropertyChangedEventArgs IsSellEnabledChangedEventArgs = new PropertyChangedEventArgs("IsSellEnabled");
        private static readonly PropertyChangedEventArgs IsBuyToCoverEnabledChangedEventArgs = new PropertyChangedEventArgs("IsBuyToCoverEnabled");

        /// <summary>
        /// CanGraphPositions, the implied-volatility selection and value, and the total basis each
        /// get their own argument.
        /// </summary>
        private static readonly PropertyChangedEventArgs CanGraphPositionsChangedEventArgs = new PropertyChangedEventArgs("CanGraphPositions");

        private static readonly PropertyChangedEventArgs SelectedIVItemChangedEventArgs = new PropertyChangedEventArgs("SelectedIVItem");
        private static readonly PropertyChangedEventArgs IVValueChangedEventArgs = new PropertyChangedEventArgs("IVValue");
        private static readonly PropertyChangedEventArgs TotalBasisChangedEventArgs = new PropertyChangedEventArgs("TotalBasis");

        /// <summary>
        /// ResetZoomStatus sets IsZooming, CanZoomIn and CanZoomOut, the three properties these
        /// zoom arguments name.
        /// </summary>
        private static readonly PropertyChangedEventArgs ChartGridHeaderTextChangedEventArgs = new PropertyChangedEventArgs("ChartGridHeaderText");
        private static readonly PropertyChangedEventArgs IsZoomingEventArgs = new PropertyChangedEventArgs("IsZooming");
        private static readonly PropertyChangedEventArgs CanZoomInEventArgs = new PropertyChangedEventArgs("CanZoomIn");
        private static readonly PropertyChangedEventArgs CanZoomOutEventArgs = new PropertyChangedEventArgs("CanZoomOut");

        /// <summary>
        /// Bundles 20 of the menu-related arguments so they can be raised as a group. Static fields
        /// initialize in textual order, so every field listed here must be declared above this
        /// array; one declared below would still be null when the array is built.
        /// </summary>
        private static readonly PropertyChangedEventArgs[] RightClickMenusChangedEventArgs = new[]
        {
            IsFPIAAAvailableChangedEventArgs, 
            IsQuoteAvailableChangedEventArgs, 
            IsResearchAvailableChangedEventArgs, 
            IsOptionAnalyticsAvailableChangedEventArgs, 
            IsSetPriceAlertEnabledInPLCalculatorChangedEventArgs, 
            IsChartAvailableInPLCalculatorChangedEventArgs, 
            IsEditSimulatedPositionChangedEventArgs, 
            CanDeleteSimulatedPositionChangedEventArgs, 
            CanDeleteSimulatedPositionsChangedEventArgs, 
            CanDuplicateSimulatedPositionChangedEventArgs, 
            CanDuplicateSelectedPositionChangedEventArgs, 
            CanDuplicateSelectedPositionsChangedEventArgs, 
            IsTradeStrategyEnabledEventArges, 
            IsTradeCloseStrategyChangedEventArgs, 
            IsTradeSingleStrategyChangedEventArgs, 
            IsDuplicatePosOrDuplicateSimPosChangedEventArgs, 
            IsSingleLegStrategyChangedEventArgs, 
            IsFindAllPositionsChangedEventArgs, 
            IsSellEnabledChangedEventArgs, 
            IsBuyToCoverEnabledChangedEventArgs
        };

        #endregion

        /// <summary>
        /// Activates the pane and restores the persisted tab and symbol.
        /// </summary>
        public override void ActivatePane()
        {
            // The activation flags are set first, so the rest of the method and the base
            // activation run with the pane marked active and not deactivating.
            IsActivated = true;
            IsDeactivating = false;

            // Zoom persistence is turned off and all zoom flags are cleared, so a reactivated pane
            // starts unzoomed with both zoom directions disabled.
            _shouldZoomPersist = false;
            ResetZoomStatus();

            // The tool height is captured from the current layout before the positions height is
            // reset with true.
            InitialToolHeight = ToolLayoutProperties.ToolSize.Height;
            ResetPositionsHeight(true);

            // Seeding is marked as not finished, and the feed-down flag is set to the inverse of
            // the quote service connection: a disconnected service gives IsActivDown = true.
            _isSeedingOver = false;
            IsActivDown = !QuoteService.IsConnected;
           
            // Only the first LocalContext entry is read. A null or empty context skips the restore
            // entirely and leaves SelectedTab as it was.
            if (LocalContext != null && LocalContext.Count > 0)
            {
                // The tab is restored even when the saved symbol turns out to be blank.
                SelectedTab = (OptionAnalyticsTab)LocalContext[0].TabIndex;

                // A null, empty or whitespace-only saved symbol skips the symbol restore and keeps
                // the current SelectionSymbol.
                if (!string.IsNullOrWhiteSpace(LocalContext[0].Symbol))
                {
                    // _isSymbolPersisted is true only while SelectionSymbol is assigned below and
                    // is cleared right after, so it marks just this restore.
                    _isSymbolPersisted = true;
                    var persistedSymbol = LocalContext[0].Symbol;
                    // The saved symbol is first passed through GetUnderlyingIfExchangeSpecific.
                    // That result decides the branch and becomes _optionSymbol, while the else
                    // branch keeps the unconverted saved symbol.
                    string persistedUdlSymbol = GetUnderlyingIfExchangeSpecific(persistedSymbol);
                    // An option symbol is only redirected when the context also stores an
                    // "UnderlyingSymbol" entry. Without that entry, the option symbol itself
                    // becomes SelectionSymbol.
                    if (IsOption(persistedUdlSymbol) && LocalContext[0]["UnderlyingSymbol"] != null)
                    {
                        // The pane selects the underlying and remembers the option in
                        // _optionSymbol, so an option saved with its underlying reopens on the
                        // underlying.
                        SelectionSymbol = LocalContext[0]["UnderlyingSymbol"].ToString();
                        _optionSymbol = persistedUdlSymbol;
                    }
                    else
                    {
                        SelectionSymbol = persistedSymbol;
                    }
                    // The selected symbol is written back into the context, so after an option
                    // restore the stored Symbol becomes the underlying.
                    LocalContext[0].Symbol = SelectionSymbol;
                    _isSymbolPersisted = false;
                }
            }
            // The base activation runs only after the tab and symbol are restored, so it sees the
            // restored values.
            base.ActivatePane();
            // Persisted layout data is read after the base activation has completed.
            ReadPersistedLayoutData();

            // The flag is set before the load call, so a later activation skips the load even if
            // this call throws.
            if (!PLCalcPreferences.IsSimulatedPreferenceLoaded)
            {
                PLCalcPreferences.IsSimulatedPreferenceLoaded = true;
                GetSimulatedPositionsPreferences();
            }
       }

        /// <summary>
        /// Clears all three zoom states by assigning the properties rather than fields. The method
        /// is used during activation, before any symbol or quote work.
        /// </summary>
        private void ResetZoomStatus()
        {
            this.IsZooming = false;
            this.CanZoomIn = false;
            this.CanZoomOut = false;
        }

        /// <summary>
        /// Handles deactivation of the option statistics tool.
        /// </summary>
        public override void Deactivate()
        {
            // The option statistics registration and the option chain stream are stopped before
            // anything is cleared, so no new data arrives for collections that are being emptied.
            UnRegisterOptionStats();

            StopOptionChainStreaming();

            // Clean collections
            ProfitLossItems.Clear();
            // The position collections are emptied in place, while the flattened list and the
            // pending position list request are dropped by reference.
            OptionPositions.Clear();
            SelectedOptionPositions.Clear();
            FlattenedList = null;
            _positionListRequest = null;

            // The account is saved in a local before its field is cleared, because that account's
            // number is needed below to detach the position handlers.
            var deactivatedAccount = _selectedAccount;
            // Account, preset and volatility are reset through their fields, so no property setter
            // logic for them runs here.
            _selectedAccount = null;
            _selectedVolatilityPreset = null;
            _volatility = string.Empty;
            // -1 is the same number as OptionAnalyticsTab.Undefined.
            SelectedTabIndex = -1;
            // VolatilityPresets may be null; it is only cleared when present.
            if (VolatilityPresets != null)
            {
                VolatilityPresets.Clear();
            }

            // Clean Objects
            if (OptionChart != null)
            {
                // Each price target's PropertyChanged handler is removed before the chart is
                // dropped, so those targets stop calling into this view model.
                foreach (PriceTarget priceTarget in OptionChart.PriceTargets)
                {
                    priceTarget.PropertyChanged -= OnPriceTargetPropertyChanged;
                }

                OptionChart = null;
            }

            // The expired-option choice goes back to its default, IncludeExpiredOptions.
            SelectedPLChartExpiredOption = PLChartExpiredOption.IncludeExpiredOptions;

            // Handlers are detached only when Positions exists, an account was selected, and
            // Positions has an entry for that account's number; otherwise this step is skipped.
            if (ContextViewModel.Positions != null &&
                deactivatedAccount != null &&
                ContextViewModel.Positions.ContainsKey(deactivatedAccount.Number))
            {
                ((System.Collections.Specialized.INotifyCollectionChanged)ContextViewModel.Positions[deactivatedAccount.Number]).CollectionChanged -=
                    OnAccountPositionsCollectionChanged;
                // After the collection-level handler is removed, each position in that account's
                // collection loses its PropertyChanged handler too.
                foreach (Position position in ContextViewModel.Positions[deactivatedAccount.Number])
                {
                    position.PropertyChanged -= OnAccountPositionsPropertyChanged;
                }
            }

            // The base deactivation runs after this class's cleanup.
            base.Deactivate();

            // The symbol is blanked only after the base deactivation has finished.
            SelectionSymbol = string.Empty;
        }

        /// <summary>
        /// Performs actions related to new Quote.
        /// </summary>
        protected override void OnQuoteChanged()
        {
            // The base quote handling runs first; a null Quote then ends the method with no
            // further work.
            base.OnQuoteChanged();

            if (Quote != null)
            {
                if (Quote.IsValidQuote)
                {
                    // Loading is flagged as soon as a valid quote arrives, before any request is
                    // made.
                    IsOptionAnalyticsLoading = true;

                    // A persisted underlying price survives only the first valid quote: the flag
                    // is cleared right after, so later quotes overwrite it. Example: no persisted
                    // price and LastPrice 101.5 give UnderlyingPrice "101.5" and TargetPrice1
                    // "101.5".
                    if (!_isUnderlyingPricePersisted)
                    {
                        UnderlyingPrice = Quote.LastPrice.ToString();
                    }
                    _isUnderlyingPricePersisted = false;
                    // TargetPrice1 copies UnderlyingPrice, which may be the persisted value rather
                    // than the quote's last price.
                    TargetPrice1 = UnderlyingPrice;

                    // The exchange name is compared with case ignored, so "pink sheets" also
                    // matches.
                    IsPinkSheets = Quote.PrimaryExchange.Equals("Pink Sheets", StringComparison.InvariantCultureIgnoreCase);

                    // Pink-sheet symbols skip both the fund check and the option chain request,
                    // but still reach the tab-specific work below.
                    if (!IsPinkSheets)
                    {
                        // A fund sets the selection error, marks the symbol non-optionable, stops
                        // streaming and returns, so none of the tab-specific requests run.
                        if (Quote.IsFund)
                        {
                            SetError("SelectionSymbol", MFsNotSupported);
                            IsNonOptionable = true;
                            StopStreaming();
                            return;
       
                        }
                        else
                        {
                            RequestOptionChain();
                        }
                    }

                    // Both calculator tabs reload accounts, rebuild the volatility presets and
                    // request summary data. Clearing the presets before repopulating keeps entries
                    // from an earlier quote from staying in the list.
                    if (this.SelectedTab == OptionAnalyticsTab.ProbabilityCalculator || this.SelectedTab == OptionAnalyticsTab.ProfitLossCalculator)
                    {
                        LoadAccounts();
                        if (VolatilityPresets != null)
                        {
                            VolatilityPresets.Clear();
                        }
                        PopulatePresetVolatility();

                        RequestOptionSummaryData();

                        // Only the probability tab draws its chart at this point.
                        if (this.SelectedTab == OptionAnalyticsTab.ProbabilityCalculator)
                        {
                            DisplayProbChart();
                        }
                    }
                    else if (this.SelectedTab == OptionAnalyticsTab.OptionStatistics|| this.SelectedTab == OptionAnalyticsTab.TodaysBiggestTrades)
                    {
                        RequestOptionStats();
                    }
                }
                else
                {
                    // An invalid quote reports an unknown symbol, marks it non-optionable and
                    // clears the probability chart; unlike the fund case, streaming is not stopped
                    // here.
                    SetError("SelectionSymbol", UnknownSymbolError);
                    IsNonOptionable = true;
                    ClearProbChart();
                }
            }
        }

        /// <summary>
        /// Performs actions related to change in symbol.
        /// </summary>
        protected override void GlobalSymbolChanged()
        {
            // The global symbol is copied into SelectionSymbol, so any reaction to the new symbol
            // comes from that property.
            SelectionSymbol = GlobalContext.Symbol;
        }

        /// <summary>
        /// Returns whatever LaunchTradeFromBidCommand holds when called, so a replaced command is
        /// picked up by later calls.
        /// </summary>
        private ICommand GetLaunchTradeFromBidCommand()
        {
            return this.LaunchTradeFromBidCommand;
        }

        /// <summary>
        /// Returns whatever LaunchTradeFromAskCommand holds when called, mirroring the bid accessor
        /// above.
        /// </summary>
        private ICommand GetLaunchTradeFromAskCommand()
        {
            return this.LaunchTradeFromAskCommand;
        }
    }
}
