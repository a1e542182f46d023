/*
 * Handles the chart view model's user commands and chart-view callbacks. Most handlers update the
 * shared CurrentChartState and ChartSettings, add or remove glyphs in ChartGlyphs, and then raise
 * ChartViewInteractions requests such as _regenerateChart. Each Can* method decides whether its
 * command is enabled. Some are tied to the RecogniaPreference show flags, so a command can only
 * modify or delete an overlay that is currently shown. Dialog handlers build a child view model,
 * pass it shared objects and act on the result in the Raise callback. Date-range handlers turn
 * StartBar and EndBar into ChartStartDate and ChartEndDate before publishing a time-scale change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using Tellevex.AdvancedChart.Common;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.AdvancedChart.Events;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.Properties;
using Tellevex.AdvancedChart.Subjects;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.ApplicationFramework;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Interactivity;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
using Tellevex.Ralrivik.Commons.Recognia.Interfaces;
using Tellevex.Ralrivik.Commons.Services.Omniture;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Events;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;

namespace Tellevex.AdvancedChart.ViewModels
{
    public partial class AdvancedChartViewModel : ViewModelValidationBase, IAdvancedChartViewModel
    {
        #region Methods

        #region Command Methods

        /// <summary>
        /// Opens the patterns-and-events dialog. The child view model gets the same
        /// RecogniaPreference object held by the chart state, plus a separate copy taken before the
        /// dialog opens, so the dialog can compare or restore the starting settings.
        /// </summary>
        private void OnPatternsAndEvents()
        {
            LogOmniture("Patterns and Events", OmnitureEventType.FunctionalSelection, "Technical Analysis");

            var vm = new PatternsAndEventsViewModel();
            ServiceManager.SatisfyImportsOnce(vm);
            vm.RecogniaDataProvider = RecogniaDataProvider;
            vm.IsTechnicalAnalysisNeverOpened = _technicalAnalysisNeverOpened;
            vm.RecogniaPreference = CurrentChartState.RecogniaPreference;
            vm.InitialRecogniaPreference = new RecogniaPreference();
            vm.InitialRecogniaPreference.CopyFrom(vm.RecogniaPreference);
            vm.IsTechnicalAnalysisOpened = IsTechnicalAnalysisOpened;

            ChartViewInteractions.PatternsAndEvents.Raise(vm, interaction =>
            {
                // Nothing is applied when the dialog is cancelled. On confirm, the technical
                // analysis pane is opened if it is closed. Events are then requested again, and
                // _technicalAnalysisNeverOpened is cleared so the restore command can become
                // enabled.
                if (vm.DialogResult)
                {
                    IsNoPatternsSelected = vm.IsNothingSelected;
                    PublishChartChangedEvent(ChartChangeType.RecogniaSettingsChanges);
                    if (!IsTechnicalAnalysisOpened)
                    {
                        OpenTechnicalAnalysisPane();
                        RaisePropertyChanged("IsTechnicalAnalysisOpened");
                    }

                    ProcessRecogniaEvents(GetRequestSymbol(), SelectedTimeFrequency, null, IsNoPatternsSelected);
                    _technicalAnalysisNeverOpened = false;
                    RestoreTechnicalAnalysisCommand.RaiseCanExecuteChanged();
                }
            });
        }

        private bool CanExecutePatternsAndEvents()
        {
            return true;
        }

        /// <summary>
        /// Acts on the current value of ShowStops: true adds a stop glyph and requests stop data,
        /// false removes all stop glyphs. Both paths then regenerate the chart and publish a
        /// settings change.
        /// </summary>
        private void OnShowStops()
        {
            LogOmniture("Stops", OmnitureEventType.FunctionalSelection, "Technical Analysis");

            if (CurrentChartState.RecogniaPreference.ShowStops)
            {
                // On an unsupported frequency the flag is turned back off and the method returns
                // early, so the chart is neither regenerated nor told of a change.
                if (!IsFrequencySupportedForStops(SelectedTimeFrequency, CustomFrequency))
                {
                    CurrentChartState.RecogniaPreference.ShowStops = false;
                    ShowNotSupportStopMessage();
                    return;
                }

                // The glyph receives the shared RecogniaTrendLines and the modify and delete
                // commands, so it draws the stops that RequestRecogniaStops loads and can trigger
                // those two commands.
                var glyph = new RecogniaStopGlyph(RecogniaTrendLines, ModifyStopsCommand, DeleteStopsCommand);
                ChartGlyphs.Add(glyph);
                RequestRecogniaStops(GetRequestSymbol(), SelectedTimeFrequency, CustomFrequency);
            }
            else
            {
                ChartGlyphs.Clear<RecogniaStopGlyph>();
            }
            ChartViewInteractions._regenerateChart.Raise();
            PublishChartChangedEvent(ChartChangeType.RecogniaSettingsChanges);
        }

        private bool CanShowStops()
        {
            return true;
        }

        /// <summary>
        /// Follows the same steps as OnShowStops, but uses the support-and-resistance flag,
        /// frequency check, glyph type and data request.
        /// </summary>
        private void OnShowSupportResistance()
        {
            LogOmniture("Support and Resistance", OmnitureEventType.FunctionalSelection, "Technical Analysis");

            if (CurrentChartState.RecogniaPreference.ShowSupportAndResistance)
            {
                if (!IsFrequencySupportedForSupportResistance(SelectedTimeFrequency, CustomFrequency))
                {
                    CurrentChartState.RecogniaPreference.ShowSupportAndResistance = false;
                    ShowNotSupportSupportResistanceMessage();
                    return;
                }

                var glyph = new RecogniaSupportResistanceGlyph(RecogniaTrendLines, ModifySupportResistanceCommand, DeleteSupportResistanceCommand);
                ChartGlyphs.Add(glyph);
                RequestRecogniaSupportResistance(GetRequestSymbol(), SelectedTimeFrequency, CustomFrequency);
            }
            else
            {
                ChartGlyphs.Clear<RecogniaSupportResistanceGlyph>();
            }
            ChartViewInteractions._regenerateChart.Raise();
            PublishChartChangedEvent(ChartChangeType.RecogniaSettingsChanges);
        }

        /// <summary>
        /// The three message builders differ only in the first line. Each shows an informational OK
        /// message box through ChartViewInteractions.
        /// </summary>
        private void ShowNotSupportSupportResistanceMessage()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Recognia support and resistance levels are not available for current frequency.");
            stringBuilder.AppendLine("Please change frequency to one of following:");
            stringBuilder.AppendLine("Daily, Weekly, Monthly.");
            ChartViewInteractions.ShowMessageBox.Raise(new MessageBoxEventArgs("NOT SUPPORTED", stringBuilder.ToString(),
                MessageBoxButtons.OK, MessageBoxIcon.Information));
        }

        private void ShowNotSupportStopMessage()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Recognia stops is not available for current frequency.");
            stringBuilder.AppendLine("Please change frequency to one of following:");
            stringBuilder.AppendLine("Daily, Weekly, Monthly.");
            ChartViewInteractions.ShowMessageBox.Raise(new MessageBoxEventArgs("NOT SUPPORTED", stringBuilder.ToString(),
                MessageBoxButtons.OK, MessageBoxIcon.Information));
        }

        private void ShowNotSupportSupportResistanceAndStopMessage()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Recognia support and resistance levels and stops are not available for current frequency.");
            stringBuilder.AppendLine("Please change frequency to one of following:");
            stringBuilder.AppendLine("Daily, Weekly, Monthly.");
            ChartViewInteractions.ShowMessageBox.Raise(new MessageBoxEventArgs("NOT SUPPORTED", stringBuilder.ToString(),
                MessageBoxButtons.OK, MessageBoxIcon.Information));
        }

        private bool CanShowSupportResistance()
        {
            return true;
        }

        /// <summary>
        /// The dialog gets the chart's regenerate request and the shared trend-line object, so it
        /// can redraw the chart directly. The close callback does nothing.
        /// </summary>
        private void OnModifyStops()
        {
            var vm = new ModifyStopsViewModel();
            ServiceManager.SatisfyImportsOnce(vm);
            vm.RegenerateChart = ChartViewInteractions._regenerateChart;
            vm.RecogniaTrendLines = RecogniaTrendLines;
            ChartViewInteractions.ModifyStops.Raise(vm, interaction =>
            {
            });
        }

        /// <summary>
        /// Enabled only while stops are shown, so there is always a stop overlay to modify.
        /// </summary>
        private bool CanModifyStops()
        {
            return CurrentChartState.RecogniaPreference.ShowStops;
        }

        /// <summary>
        /// The trading horizon is seeded from the saved preference before the dialog opens. The
        /// callback copies it back when the dialog closes, whatever the dialog result, so the saved
        /// preference keeps the last horizon set in the dialog.
        /// </summary>
        private void OnModifySupportResistance()
        {
            var vm = new ModifySupportResistanceViewModel();
            ServiceManager.SatisfyImportsOnce(vm);
            vm.RegenerateChart = ChartViewInteractions._regenerateChart;
            vm.RecogniaTrendLines = RecogniaTrendLines;
            vm.RecogniaTrendLines.TradingHorizon = CurrentChartState.RecogniaPreference.SupportAndResistanceTradingHorizon;
            ChartViewInteractions.ModifySupportResistance.Raise(vm, interaction =>
            {
                CurrentChartState.RecogniaPreference.SupportAndResistanceTradingHorizon = vm.RecogniaTrendLines.TradingHorizon;
            });
        }

        private bool CanModifySupportResistance()
        {
            return CurrentChartState.RecogniaPreference.ShowSupportAndResistance;
        }

        /// <summary>
        /// Clears the loaded stop data and the stop glyphs, then turns the flag off, which also
        /// disables the modify and delete stop commands through their Can methods. Unlike
        /// OnShowStops, this publishes no chart-changed event.
        /// </summary>
        private void OnDeleteStops()
        {
            RecogniaTrendLines.RecogniaStops.Clear();
            ChartGlyphs.Clear<RecogniaStopGlyph>();
            CurrentChartState.RecogniaPreference.ShowStops = false;
            ChartViewInteractions._regenerateChart.Raise();
        }

        private bool CanDeleteStops()
        {
            return CurrentChartState.RecogniaPreference.ShowStops;
        }

        /// <summary>
        /// Same steps as OnDeleteStops, applied to support and resistance data and glyphs.
        /// </summary>
        private void OnDeleteSupportResistance()
        {
            RecogniaTrendLines.RecogniaSupportResistances.Clear();
            ChartGlyphs.Clear<RecogniaSupportResistanceGlyph>();
            CurrentChartState.RecogniaPreference.ShowSupportAndResistance = false;
            ChartViewInteractions._regenerateChart.Raise();
        }

        private bool CanDeleteSupportResistance()
        {
            return CurrentChartState.RecogniaPreference.ShowSupportAndResistance;
        }

        private void OnShowTaxLots()
        {
            // When tax lots are turned off, the chart is regenerated only if a TLAGlyph is
            // actually present, which avoids a redraw when there is nothing to remove.
            if (!CurrentChartState.ShowTaxLots)
            {
                if (ChartGlyphs.Where(glyph => glyph is TLAGlyph).Count() > 0)
                {
                    ChartGlyphs.Clear<TLAGlyph>();
                    ChartViewInteractions._regenerateChart.Raise();
                }
            }
            else
            {
                // Falls back to CachedBars when Bars is null. CanShowTaxLots uses the same
                // fallback, so the enable check and the request look at the same bars.
                RequestTLAData(Bars ?? CachedBars);
            }
        }

        private bool CanShowTaxLots()
        {
            return CanRequestTLAData(Bars ?? CachedBars);
        }

        /// <summary>
        /// Currently performs exactly the tax-lot toggle.
        /// </summary>
        private void OnShowAllEvents()
        {
            OnShowTaxLots();
        }

        /// <summary>
        /// Applies the style only after three guards pass: a non-empty name, a name the style
        /// collection accepts, and CanChangeChartStyle. Otherwise the current style is left
        /// unchanged.
        /// </summary>
        private void OnChangeChartStyle(string styleName)
        {
            if (String.IsNullOrEmpty(styleName))
            {
                return;
            }

            if (!ChartStylesModelCollection.IsChartStyleNameValid(styleName))
            {
                return;
            }

            if (!CanChangeChartStyle(styleName))
            {
                return;
            }

            ChartSettings.ChartStyleName = styleName;
        }

        private bool CanChangeChartStyle(string styleName)
        {
            return true;
        }

        /// <summary>
        /// Resets ChartSettings by copying from a freshly constructed default instance rather than
        /// replacing the object. When a comparison is active the defaults switch to DualAxis, and
        /// mutual-fund symbols then get the mutual-fund default style.
        /// </summary>
        private void OnRestoreSettings()
        {
            if (CanRestoreSettings())
            {
                var defaultChartSettings = new ChartSettings();
                if (IsComparisonActive)
                {
                    defaultChartSettings.PricingAxis = ScaleModeType.DualAxis;
                }
                ChartSettings.CopyFrom(defaultChartSettings);

                if (GetRequestSymbol().IsMutualFund())
                {
                    ChartSettings.ChartStyleName = ChartStylesModelCollection.DefaultMutualFundChartStyleName;
                }
            }
        }

        private bool CanRestoreSettings()
        {
            return true;
        }

        /// <summary>
        /// The axis string is parsed again here without checking the case, matching the
        /// case-insensitive TryParse in CanChangePriceAxis.
        /// </summary>
        private void OnChangePriceAxis(string axis)
        {
            if (CanChangePriceAxis(axis))
            {
                ChartSettings.PricingAxis = (ScaleModeType)Enum.Parse(typeof(ScaleModeType), axis, true);
            }
        }

        /// <summary>
        /// Returns false for text that does not parse and for every point-and-figure chart.
        /// Otherwise the allowed modes depend on comparison: with a comparison only OnePercent or
        /// DualAxis, without one only Linear or Log. For example, "log" parses to Log and is
        /// accepted only when no comparison is active.
        /// </summary>
        private bool CanChangePriceAxis(string axis)
        {
            ScaleModeType requestedScaledMode;
            if (!Enum.TryParse(axis, true, out requestedScaledMode))
            {
                return false;
            }

            if (!ChartSettings.IsPnFChart)
            {
                if (IsComparisonActive)
                {
                    return requestedScaledMode == ScaleModeType.OnePercent || requestedScaledMode == ScaleModeType.DualAxis;
                }
                else
                {
                    return requestedScaledMode == ScaleModeType.Linear || requestedScaledMode == ScaleModeType.Log;
                }
            }

            return false;
        }

        /// <summary>
        /// Reopens the pane and refreshes its notifications and events. CanRestoreTechnicalAnalysis
        /// is raised again after opening, so the command becomes disabled while the pane stays
        /// open.
        /// </summary>
        private void OnRestoreTechnicalAnalysis()
        {
            if (!IsTechnicalAnalysisOpened)
            {
                OpenTechnicalAnalysisPane();
                RaisePropertyChanged("IsTechnicalAnalysisOpened");
                RestoreTechnicalAnalysisCommand.RaiseCanExecuteChanged();
                ProcessRecogniaEvents(GetRequestSymbol(), SelectedTimeFrequency, null, IsNoPatternsSelected);
            }
        }

        /// <summary>
        /// True only after the pane has been opened at least once through the patterns-and-events
        /// dialog and is currently closed.
        /// </summary>
        private bool CanRestoreTechnicalAnalysis()
        {
            return !_technicalAnalysisNeverOpened && !IsTechnicalAnalysisOpened;
        }

        public void OnChartMouseMovedBar()
        {
        }

        public void OnChartMouseMoved()
        {
        }

        public void OnChartModeChanged()
        {
        }

        public void OnUpdateFromToDates()
        {
            SetChartDisplayDates(StartBar, EndBar);
        }

        /// <summary>
        /// A negative end position means the last bar and a negative start position means the first
        /// bar. A position at or past Bars.Count leaves that date unchanged. For example, with 100
        /// bars, start -1 and end 40 give dates from bar 0 to bar 40. Validation and both property
        /// notifications run even when there are no bars.
        /// </summary>
        private void SetChartDisplayDates(int startPosition, int endPosition)
        {
            if (Bars != null && Bars.Count > 0)
            {
                if (endPosition < Bars.Count)
                {
                    endPosition = endPosition >= 0 ? endPosition : Bars.Count - 1;
                    // Assigning null first means the next assignment is always a change from the
                    // previous value, even if the date is the same.
                    ChartEndDate = null;
                    ChartEndDate = Bars.Date[endPosition];
                }

                if (startPosition < Bars.Count)
                {
                    startPosition = startPosition >= 0 ? startPosition : 0;
                    ChartStartDate = null;
                    // The start date goes through GetIntervalStartDate, while the end date is read
                    // directly from Bars.Date.
                    ChartStartDate = GetIntervalStartDate(startPosition);
                }
            }

            ValidateChartDisplayDates();
            RaisePropertyChanged("ChartStartDate");
            RaisePropertyChanged("ChartEndDate");
        }

        /// <summary>
        /// Refreshes the history bar and stores the new visible range after the user scrolls.
        /// </summary>
        public void OnChartScrolled()
        {
            ChartViewInteractions._refreshHistory.Raise();
            CaptureDateRange();
        }

        /// <summary>
        /// Records the new width and unlocks the enforced start bar. When a custom range or zoom is
        /// active, the bar spacing is refitted to the stored start and end dates; otherwise the
        /// chart is re-rendered for its new size. Display dates are recalculated last so they match
        /// the resized chart.
        /// </summary>
        public void OnChartSizeChanged()
        {
            try
            {
                _lastWidth = ChartActualWidth;
                ChartViewInteractions._unlockEnforcedStartBar.Raise();
                if (Bars != null)
                {
                    if (SelectedTimePeriod == TimePeriodType.Select || _zoomOffsets.Count > 0)
                    {
                        var currentOffset = Offset;
                        ChartViewInteractions._setBarSpacingForRange.Raise(new SetBarSpacingEventArgs(_chartStartDate, _chartEndDate, true));
                        Offset = currentOffset;   // Since setting of BarSpacing sets the offset to 0, we need to put back on Date Range basis it was previously
                    }
                    else
                    {
                        ReRenderForChartSizeChange();
                    }
                }
                ChartViewInteractions._regenerateChart.Raise();

                if (AdvancedChartOptions.Visibilities.IsHistoryBarVisible)
                {
                    ChartViewInteractions._refreshHistory.Raise();
                }

                SetChartDisplayDates(StartBar, EndBar);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The rule's check always returns false, so calling this always records the
        /// too-many-comparisons error under the CompareSymbols key, and the notification makes the
        /// view show it.
        /// </summary>
        public void OnTooManyComparisonsAdded()
        {
            ValidationHandler.ValidateRule(
                "CompareSymbols",                                                                // Key
                "The number of symbols to be compared cannot be greater than 25",                // Display Message
                () => false);                                                                    // Validation Logic
            RaisePropertyChanged("CompareSymbols");
        }

        /// <summary>
        /// Only the new height of the root element is kept.
        /// </summary>
        public void PageSizeChanged(SizeChangedEventArgs args)
        {
            _rootActualHeight = args.NewSize.Height;
        }

        /// <summary>
        /// "A-Z" shows every indicator and "Recently Used" shows only recent ones. Any other value
        /// leaves the visibility flags as they are, and the paging list is rebuilt in every case.
        /// </summary>
        public void SetIndicatorList(string sortBy)
        {
            switch (sortBy)
            {
                case "A-Z":
                    DisplayAllIndicators();
                    break;
                case "Recently Used":
                    HideUnusedIndicators();
                    break;
            }
            SetIndicatorList();
        }

        /// <summary>
        /// Hides every indicator first, then shows those whose helper friendly name matches the
        /// friendly name of a recent indicator. When RecentIndicators is null, all indicators stay
        /// hidden.
        /// </summary>
        public void HideUnusedIndicators()
        {
            IndicatorList.ToList().ForEach(ind => ind.IsVisible = false);
            if(RecentIndicators != null)
            {
                IEnumerable<string> recentNames = RecentIndicators.Select(ri => ri.Helper.FriendlyName);
                var indicatorInfos = from indicatorInfo in IndicatorList
                                     where indicatorInfo.IndicatorHelper != null && recentNames.Contains(indicatorInfo.IndicatorHelper.FriendlyName)
                                     select indicatorInfo;
                indicatorInfos.ToList().ForEach(indicatorInfo => indicatorInfo.IsVisible = true);
            }
        }

        public void DisplayAllIndicators()
        {
            foreach (IndicatorInfo indicator in IndicatorList)
            {
                if (indicator != null)
                {
                    indicator.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds IndicatorListForPaging from scratch with only the visible indicators, keeping
        /// their order in IndicatorList.
        /// </summary>
        public void SetIndicatorList()
        {
            IndicatorListForPaging.Clear();
            IEnumerable<IndicatorInfo> vis = from items in IndicatorList
                                             where items.IsVisible
                                             select items;

            vis.ToList().ForEach(item => IndicatorListForPaging.Add(item));
        }

        /// <summary>
        /// Returns an empty string when no bars are available. A preset period produces
        /// "Shortcut|period|". A custom selection produces frequency header, bar spacing, offset,
        /// start-date ticks and end-date ticks, each followed by "|".
        /// </summary>
        public string GetStateString()
        {
            Bars bars = (Bars == null) ? CachedBars : Bars;

            if (bars == null || bars.Count == 0)
            {
                return String.Empty;
            }

            StringBuilder stringBuilder = new StringBuilder();

            if (SelectedTimePeriod != TimePeriodType.Select)
            {
                stringBuilder.Append("Shortcut");
                stringBuilder.Append("|");
                stringBuilder.Append(SelectedTimePeriod.ToString());
                stringBuilder.Append("|");
            }
            else
            {
                stringBuilder.Append(FrequencyHeader);
                stringBuilder.Append("|");
                stringBuilder.Append(BarSpacing.ToString());
                stringBuilder.Append("|");
                stringBuilder.Append(Offset.ToString());
                stringBuilder.Append("|");
                // A start bar that is negative or past the end falls back to the first bar; an end
                // bar that is negative or past the end falls back to the last.
                int startPosition = (StartBar >= 0 && StartBar < bars.Count) ? StartBar : 0;
                DateTime startDate = bars.Date[startPosition];
                stringBuilder.Append(startDate.Ticks.ToString());
                stringBuilder.Append("|");
                // For example, with 100 bars, EndBar 150 is out of range and falls back to bar 99.
                int endPosition = (EndBar >= 0 && EndBar < bars.Count) ? EndBar : bars.Count - 1;
                DateTime endDate = bars.Date[endPosition];
                stringBuilder.Append(endDate.Ticks.ToString());
                stringBuilder.Append("|");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Moving the history scroller turns the chart into a custom date selection via
        /// UpdateChartDisplayDateRange.
        /// </summary>
        public void OnHistoryScrollerChanged()
        {
            UpdateChartDisplayDateRange();
        }

        public void OnChartPaddingChanged()
        {
            // Synthetic bars are captured only for non-intraday data that is present.
            if (Bars != null && !Bars.IsIntraday)
            {
                _syntheticBars = Bars.SyntheticBars;
            }
            ChartViewInteractions._refreshHistory.Raise();
            UpdateChartDisplayDateRange();
        }

        /// <summary>
        /// Requires ChartStartDate and ChartEndDate to have values after SetChartDisplayDates,
        /// because .Value throws when either is null. Order matters: dates are set first, then the
        /// time scale, then the period changes to Select so the captured range and primary
        /// frequencies reflect the custom span, and subscribers are told last.
        /// </summary>
        private void UpdateChartDisplayDateRange()
        {
            SetChartDisplayDates(StartBar, EndBar);
            CurrentTimeScale.SetDateSpan(ChartStartDate.Value, ChartEndDate.Value);
            SelectedTimePeriod = TimePeriodType.Select;
            CaptureDateRange();
            SetPrimaryFrequencies(SelectedTimePeriod, SelectedTimeFrequency, Symbol);
            PublishChartChangedEvent(ChartChangeType.TimeScaleChanged);
        }

        /// <summary>
        /// Stores only the latest pane count.
        /// </summary>
        public void OnChartPaneCountChanged()
        {
            int currenCount = ChartPanes.Count();

            _lastPaneCount = currenCount;
        }

        /// <summary>
        /// Publishes a change only for indicators the user really added. Descriptors from the
        /// mouse-over preview are recognised through _currentIndicators or the preview flag and are
        /// skipped. External-symbol helpers also request their data and start streaming, and
        /// comparison helpers refresh the comparison flags and axis command whether or not the add
        /// was published.
        /// </summary>
        public void OnChartAddedIndicator(IndicatorEventArgs e)
        {
            if (!_currentIndicators.Contains(e.Descriptor) && !IndicatorPreviewOperationUnderway)
            {
                if (e.Helper is RecogniaEventsHelper)
                {
                    PublishChartChangedEvent(ChartChangeType.IndicatorAdded);
                }
                else if (e.Helper is ComparisonIndicatorHelper)
                {
                    PublishChartChangedEvent(ChartChangeType.ComparisonAdded);
                }
                else
                {
                    PublishChartChangedEvent(ChartChangeType.IndicatorAdded);
                }
            }

            if (e.Helper is ExternalSymbolIndicatorHelper)
            {
                var helper = e.Helper as ExternalSymbolIndicatorHelper;
                var externalSymbol = helper.Symbol;
                helper.MakeRequest(e.Descriptor);
                StartStreamingForComparison(externalSymbol);
            }

            if (e.Helper is ComparisonIndicatorHelper)
            {
                UpdateComparisionStatus();
                RaisePropertyChanged("IsComparisonActive");
                ChangePriceAxisCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Each flag is true when any comparison descriptor in Indicators.ComparisonList has that
        /// exact symbol. The dual-axis option follows IsComparisonActive only while CompareSymbols
        /// is blank.
        /// </summary>
        private void UpdateComparisionStatus()
        {
            IEnumerable<IndicatorDescriptor> indicatorDescriptors = Indicators.ComparisonList;
            AdvancedChartOptions.IsDowJonesChecked = indicatorDescriptors.Where(indDesc => indDesc.Helper is ComparisonIndicatorHelper && ComparisonIndicatorHelperBase.GetSymbol(indDesc) == ".DJI").Count() > 0;
            AdvancedChartOptions.IsNasdaqChecked = indicatorDescriptors.Where(indDesc => indDesc.Helper is ComparisonIndicatorHelper && ComparisonIndicatorHelperBase.GetSymbol(indDesc) == ".IXIC").Count() > 0;
            AdvancedChartOptions.IsSP500Checked = indicatorDescriptors.Where(indDesc => indDesc.Helper is ComparisonIndicatorHelper && ComparisonIndicatorHelperBase.GetSymbol(indDesc) == ".SPX").Count() > 0;
            if (String.IsNullOrWhiteSpace(CompareSymbols))
            {
                AdvancedChartOptions.IsDualAxisComparisonEnabled = IsComparisonActive;
            }
        }

        /// <summary>
        /// The text used for logging is the group name up to its last hyphen, trimmed. For example,
        /// "Trend - Averages" gives "Trend", and a name without a hyphen is used whole. Preview
        /// indicators are removed before the real one is plotted.
        /// </summary>
        public void OnIndicatorAdded(IndicatorInfo info)
        {
            int lastHyphen = info.GroupName.LastIndexOf('-');
            var trigger = lastHyphen == -1 ? info.GroupName : info.GroupName.Substring(0, lastHyphen);
            LogOmniture(trigger.Trim(), OmnitureEventType.FunctionalSelection, "Indicators");
            RemovePreviewIndicators();

            var descriptors = Indicators.PlotIndicator(info.IndicatorHelper);

            // The loop looks only at the first plotted descriptor. If an entry with the same text
            // already exists it stops, otherwise it inserts a restored copy at the front. The copy
            // is rebuilt from the persisted helper state, so the recent entry is separate from the
            // plotted descriptor.
            foreach (IndicatorDescriptor newDescriptor in descriptors)
            {
                string descriptorText = newDescriptor.ToString();
                bool exists = RecentIndicators.Any(recent => recent.ToString() == descriptorText);

                if (exists)
                    break;

                RecentIndicators.Insert(0, IndicatorDescriptor.Restore(
                            newDescriptor.Helper.Persist(newDescriptor.Parameters, newDescriptor.UniqueID), Indicators));
                break;
            }

            // Keeps at most five recent indicators by removing entries from index 5 onward, which
            // drops the oldest ones.
            while (RecentIndicators.Count > 5)
            {
                RecentIndicators.RemoveAt(5);
            }
            info.IsRecentlySelected = true;

            ChangePriceAxisCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Removes the previous preview first, so only one preview exists at a time. The flag is
        /// set during plotting so OnChartAddedIndicator publishes no change for the preview. The
        /// finally block resets it even when plotting throws, otherwise later real additions would
        /// go unpublished.
        /// </summary>
        public void OnIndicatorMouseOver(IndicatorHelper helper)
        {
            RemovePreviewIndicators();

            IndicatorPreviewOperationUnderway = true;
            try
            {
                _currentIndicators = Indicators.PlotIndicator(helper);
            }
            finally
            {
                IndicatorPreviewOperationUnderway = false;
            }
        }

        /// <summary>
        /// Every tab is logged, but a user-action event is published only for "Chart_Draw" and
        /// "Chart_Indicator". Other tool names raise no event.
        /// </summary>
        public void OnTabMenuOpened(string tool)
        {
            LogOmniture(tool.Trim(), OmnitureEventType.FunctionalSelection, "chart_menu_tabs");

            if ("Chart_Draw" == tool)
            {
                PublishUserActionEvent(new AdvancedChartUserActionSubject { AdvancedChartViewModel = this, ActionType = UserActionType.MenuOpen, MenuType = ChartViewMenuType.DrawMenu });
            }
            else
            {
                if ("Chart_Indicator" == tool)
                {
                    PublishUserActionEvent(new AdvancedChartUserActionSubject { AdvancedChartViewModel = this, ActionType = UserActionType.MenuOpen, MenuType = ChartViewMenuType.IndicatorsMenu });
                }
            }
        }

        #endregion

        #endregion
    }
}
