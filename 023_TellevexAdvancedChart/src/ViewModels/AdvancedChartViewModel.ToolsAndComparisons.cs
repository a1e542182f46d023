/*
 * Handles the chart's toolbar and menu actions: adding and removing comparison symbols, drawing
 * tools, cursor and zoom modes, time frequency, and the chart-settings dialog, along with the
 * rules that keep related settings consistent. Comparison symbols pass through CompareQueue.
 * ProcessNextCompare plots one symbol at a time and records it in ComparisonsInAir.
 * OnComparisonAdded and OnAddComparisonFailed remove that symbol and resume the queue once nothing
 * else is in flight. Settings changes come back through OnChartSettingsPropertyChanged, where PnF
 * style switches, extended-hours reloads and pricing-axis changes are turned into data requests,
 * glyph changes and ChartChanged events.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Input;
using Tellevex.AdvancedChart.Common;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.Subjects;
using Tellevex.Components;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.Ralrivik.Commons.Services;
using Tellevex.Ralrivik.Commons.Services.Omniture;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Exceptions;
using Tellevex.WealthLab.Extensions;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab;
using Tellevex.AdvancedChart.Enums;
using Tellevex.Ralrivik.Commons;
using ChartMode = Tellevex.WealthLab.Chart.UserControls.ChartMode;
using Tellevex.Ralrivik.Commons.Recognia.Interfaces;
using Tellevex.Ralrivik.Commons.Recognia;
using System.Xml.Linq;
using Tellevex.Ralrivik.Commons.Reactive;
using Tellevex.Ralrivik.Commons.ValidationHandler;
using Microsoft.Win32;

namespace Tellevex.AdvancedChart.ViewModels
{
    public partial class AdvancedChartViewModel : ViewModelValidationBase, IAdvancedChartViewModel
    {
        /// <summary>
        /// Deletes the comparison plot for a symbol through the first descriptor stored for it by
        /// ProcessNextCompare, but only while that descriptor is still among the plotted
        /// indicators; blank or unknown symbols do nothing. The map entry itself is left in place.
        /// </summary>
        private void OnRemoveCompare(string symbol)
        {            
            if (!string.IsNullOrWhiteSpace(symbol))
            {
                if (_compareItemDescriptors.ContainsKey(symbol))
                {
                    var descriptor = _compareItemDescriptors[symbol] as IndicatorDescriptor;
                    if (descriptor != null && this.Indicators.Descriptors.Contains(descriptor))
                    {
                        this.Indicators.DeleteIndicator(descriptor);
                    }
                }
            }
        }
        private void OnCompare(string symbols)
        {
            // Refuses the whole request up front when the comparison limit is already reached,
            // before the invalid-symbol cache or the queue is touched.
            if (Indicators.ComparisonList.Count() >= MaxComparisons)
            {
                OnTooManyComparisonsAdded();
                return;
            }

            // Invalid symbols are collected per request, so the error message built in
            // OnAddComparisonFailed lists only failures from this request.
            InvalidComparisonCache.Clear();
            var symbolList = SplitToList(symbols);
            // Drops symbols that already have a comparison indicator, so the text shown in
            // CompareSymbols and the queue hold only new symbols. Example: with IBM already
            // compared, "IBM,MSFT" leaves just MSFT.
            RemoveExistComparison(symbolList);
            CompareSymbols = symbolList.ToString(" ");
            lock (LockCompare)
            {
                // The queue is rebuilt from scratch under LockCompare, so symbols still waiting
                // from an earlier request are discarded. Symbols already requested and not yet
                // answered are skipped so the same symbol is never requested twice at once.
                CompareQueue.Clear();
                foreach (var item in symbolList)
                {
                    // The pattern lists every character that is not a letter, digit or one of . :
                    // / = _ -; a symbol is queued only when IsExpressionValid returns true for it.
                    if (IsExpressionValid(item, "[^0-9a-zA-Z.:/=_-]", "CompareSymbols", string.Format(CultureInfo.CurrentCulture, "The symbol {0} contains invalid characters", item)))
                    {
                        if (!CompareQueue.Contains(item) && !ComparisonsInAir.Contains(item))
                        {
                            CompareQueue.Enqueue(item);
                        }
                    }
                }
            }

            ProcessNextCompare();
        }
        private void OnDrawingObject(string  tool)
        {
            // The tool name is logged before it is validated, so unknown names are still recorded
            // as clicks.
            LogOmniture(tool.Trim(), OmnitureEventType.Click, "Draw");


            DrawingToolType jtool;

            // Enum.IsDefined with a string matches member names exactly, so only exact tool names
            // get past this check to the parse below.
            if (!Enum.IsDefined(typeof(DrawingToolType), tool))
            {
                return;
            }
            jtool = (DrawingToolType)Enum.Parse(typeof(DrawingToolType), tool, true);
            string helperName = jtool.GetDescription();
            // The helper is found by matching the enum member's description to a helper's
            // FriendlyName. The cursor is reset to that name even when no helper matches.
            if (helperName != string.Empty)
            {
                var helper = _drawingObjectManager.Helpers.FirstOrDefault(help => help.FriendlyName == helperName);
                if (helper != null)
                {
                    _drawingObjectManager.DrawObject(helper);
                }
                ChartViewInteractions._clearCustomCursors.Raise();
                ChartViewInteractions._setCustomCursor.Raise(new Events.CustomCursorEventArgs(helperName));
            }
        }
        private void OnFrequency(string sender)
        {
            // Unknown frequency names are ignored silently and are not logged.
            if (!Enum.IsDefined(typeof(FrequencyScaleType), sender))
            {
                return;
            }
            LogOmniture(sender.Trim(), OmnitureEventType.Click, "frequency");

            var newFrequency = (FrequencyScaleType)Enum.Parse(typeof(FrequencyScaleType), sender, true);
            var oldFrequency = SelectedTimeFrequency;
           
            SetTimeFrequency(newFrequency);

            // The flag is raised only when SetTimeFrequency actually changed the selection, so
            // picking the current frequency again, or a frequency that SetTimeFrequency does not
            // apply, leaves it alone. It is never cleared here.
            if (oldFrequency != SelectedTimeFrequency)
            {
                PeriodFrequencyChangedByUser = true;
            }
        }
        /// <summary>
        /// Switches the chart mode through OnCursor (the tool string must name a ChartMode), then
        /// reapplies the current StartBar..EndBar window as the display dates.
        /// </summary>
        private void OnZoomIn(string tool)
        {
            OnCursor(tool);
            SetChartDisplayDates(this.StartBar, this.EndBar);
        }
        /// <summary>
        /// Zooming is allowed only once price bars are loaded; the argument is ignored.
        /// </summary>
        private Boolean CanZoomIn(string tool)
        {
            return Bars != null;
        }
        private void OnZoomOut()
        {         
            // _zoomRanges and _zoomOffsets are popped together, so each saved range must have a
            // matching saved offset. The bar spacing for the range is restored first, then the
            // offset, and only then are the display dates recomputed from StartBar/EndBar.
            if (_zoomRanges.Count > 0)
            {
                var range = _zoomRanges.Pop();
                ChartViewInteractions._setBarSpacingForRange.Raise(new Events.SetBarSpacingEventArgs(range.StartDate, range.EndDate, true));

                this.Offset = _zoomOffsets.Pop();

                SetChartDisplayDates(this.StartBar, this.EndBar);
            }
            // Once the stack is empty the zoom-out option is disabled. The mode reset, history
            // refresh and date capture below run even when there was nothing to pop.
            if (_zoomRanges.Count == 0)
            {
                AdvancedChartOptions.IsZoomOutEnabled = false;
            }
            

            AdvancedChartOptions.IsNormalChecked = true;
            ChartViewInteractions._refreshHistory.Raise();
            CaptureDateRange();
        }
        private Boolean CanZoomOut()
        {
            return Bars != null;
        }
        private void OnCursor(string tool)
        {
            // The name must match a ChartMode member exactly; the category logged here is "Draw",
            // the same as for drawing tools.
            if (!Enum.IsDefined(typeof(ChartMode), tool))
            {
                return;
            }
            LogOmniture(tool.Trim(), OmnitureEventType.Click, "Draw");

            var chartMode = (ChartMode)Enum.Parse(typeof(ChartMode), tool, true);

            this.ChartMode = chartMode;
        }
        private void OnChartSettings()
        {
            LogOmniture("Chart_Settings",OmnitureEventType.Click, "chart_menu_tabs");
            this.PublishUserActionEvent(new AdvancedChartUserActionSubject()
            {
                AdvancedChartViewModel = this,
                ActionType = UserActionType.MenuClick,
                MenuType = ChartViewMenuType.SettingsMenu,
                MenuItemType = ChartMenuItemType.Settings
            });
            // The settings view model is created and given its imports only once, then reused. On
            // reuse its ChartSettings is cleared before the current state and indicator manager
            // are handed over again.
            if (_chartSettingsViewModel == null)
            {
                _chartSettingsViewModel = new ChartSettingsViewModel();
                ServiceManager.SatisfyImportsOnce(_chartSettingsViewModel);
            }
            else
            {
                _chartSettingsViewModel.ChartSettings = null;
            }
            _chartSettingsViewModel.CurrentViewState = this.CurrentChartState;
            _chartSettingsViewModel.IndicatorManager = Indicators;
            _chartSettingsViewModel.IsShowTabsVisible = this.ConfigurationService.GetContainer("Chart").GetValue("IsShowTabsVisible", true);
            // A copy of the settings is taken before the dialog opens. While
            // _isChartSettingsActive is true, ShowVolume changes do not publish events on their
            // own. When the dialog closes, one ChartSettingsChanged event is published, and only
            // if a compared property differs from the copy.
            var oldSettings = new ChartSettings(ChartSettings);
            _isChartSettingsActive = true;
            ChartViewInteractions.ChartSettings.Raise(_chartSettingsViewModel, interaction =>
            {
                _isChartSettingsActive = false;
                if (IsSettingsChanged(oldSettings, ChartSettings))
                {
                    PublishChartChangedEvent(ChartChangeType.ChartSettingsChanged);
                }
                return;
            });
        }
        /// <summary>
        /// Returns true when any of the twelve listed properties differs between the two instances.
        /// Changes to any other property of ChartSettings do not count as a change here.
        /// </summary>
        private bool IsSettingsChanged(ChartSettings settings1, ChartSettings settings2)
        {
            return settings1.ChartStyleName != settings2.ChartStyleName
                   || settings1.DownBarsBrush != settings2.DownBarsBrush
                   || settings1.GridLineOpacity != settings2.GridLineOpacity
                   || settings1.PricingAxis != settings2.PricingAxis
                   || settings1.ShowChartTabs != settings2.ShowChartTabs
                   || settings1.ShowExtendedHours != settings2.ShowExtendedHours
                   || settings1.ShowPreviousClose != settings2.ShowPreviousClose
                   || settings1.ShowPriceVolumeDistribution != settings2.ShowPriceVolumeDistribution
                   || settings1.ShowVolume != settings2.ShowVolume
                   || settings1.ShowWatermark != settings2.ShowWatermark
                   || settings1.UpBarsBrush != settings2.UpBarsBrush
                   || settings1.WatermarkOpacity != settings2.WatermarkOpacity;
        }

        private void OnChartStyleNameChanged()
        {
            // When the style changes before the dialog has ever been opened, the settings view
            // model is created here and, unlike in OnChartSettings, also calls
            // InitializeChartSettings.
            if (_chartSettingsViewModel == null)
            {
                _chartSettingsViewModel = new ChartSettingsViewModel();
                ServiceManager.SatisfyImportsOnce(_chartSettingsViewModel);
                _chartSettingsViewModel.CurrentViewState = this.CurrentChartState;
                _chartSettingsViewModel.IndicatorManager = Indicators;
                _chartSettingsViewModel.IsShowTabsVisible = this.ConfigurationService.GetContainer("Chart").GetValue("IsShowTabsVisible", true);
                _chartSettingsViewModel.InitializeChartSettings();
            }

            this.RaisePropertyChanged("IsPnFChartStyle");
            ChangePriceAxisCommand.RaiseCanExecuteChanged();

            // This must run before _lastStyleIsPnf is updated at the end, because both it and the
            // glyph logic below use the previous style to detect a switch out of PnF.
            UpdateChartSettingsItemsForSwitchingChartStyle();
          
            if (IsPnFChartStyle)
            {
                //Support and Resistance and stops indicator in Pnf have no meaning, so remove it from PnF style
                ChartGlyphs.Clear<RecogniaSupportResistanceGlyph>();
                ChartGlyphs.Clear<RecogniaStopGlyph>();
            }
            else
            {
                // Glyphs are re-added only when leaving PnF, and only those that the Recognia
                // preferences ask for, so switching between two non-PnF styles does not add
                // duplicates.
                if (this._lastStyleIsPnf)
                {
                    if (CurrentChartState.RecogniaPreference.ShowSupportAndResistance)
                    {
                        ChartGlyphs.Add(new RecogniaSupportResistanceGlyph(this.RecogniaTrendLines, ModifySupportResistanceCommand, DeleteSupportResistanceCommand));
                    }
                    if (CurrentChartState.RecogniaPreference.ShowStops)
                    {
                        ChartGlyphs.Add(new RecogniaStopGlyph(this.RecogniaTrendLines, ModifyStopsCommand, DeleteStopsCommand));
                    }
                }
            }

            _lastStyleIsPnf = IsPnFChartStyle;
        }

        private void UpdateChartSettingsItemsForSwitchingChartStyle()
        {
            // When switching into PnF, the user's price-volume distribution, extended-hours and
            // volume choices are stored in the temp fields and then forced off. When leaving PnF,
            // those stored values are put back. Between two non-PnF styles nothing changes.
            if (ChartSettings.IsPnFChart)
            {
                _isShowPriceVolumeDistributionTemp = ChartSettings.ShowPriceVolumeDistribution;
                _isShowExtendedHoursTemp = ChartSettings.ShowExtendedHours;
                _isShowVolumeTemp = ChartSettings.ShowVolume;

                ChartSettings.ShowPriceVolumeDistribution = false;
                ChartSettings.ShowExtendedHours = false;
                ChartSettings.ShowVolume = false;                
            }
            else
            {
                if (_lastStyleIsPnf)
                {
                    ChartSettings.ShowPriceVolumeDistribution = _isShowPriceVolumeDistributionTemp;
                    ChartSettings.ShowExtendedHours = _isShowExtendedHoursTemp;
                    ChartSettings.ShowVolume = _isShowVolumeTemp;
                }
            }
            
        }

        private void OnChartSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ChartStyleName is checked on its own, so a style change also runs the checks below.
            // Those checks are independent of each other, except that ShowExtendedHours and
            // ShowVolume are mutually exclusive.
            if (e.PropertyName == "ChartStyleName")
            {
                OnChartStyleNameChanged();
            }
            if (e.PropertyName == "ShowExtendedHours")
            {
                // Turning extended hours on or off reloads the current symbol with the same
                // period, frequency and custom frequency, since the flag changes which bars are
                // requested.
                if (this.Bars != null)
                {
                    MakeRequest(this.Bars.Symbol, this.SelectedTimePeriod, this.SelectedTimeFrequency, this.CustomFrequency, this.ChartSettings.ShowExtendedHours);
                }
            }
            else if (e.PropertyName == "ShowVolume")
            {
                // While the settings dialog is open, the event is published once when the dialog
                // closes, so it is held back here.
                if (!_isChartSettingsActive)
                {
                    PublishChartChangedEvent(ChartChangeType.ChartSettingsChanged);
                }
            }
            if (e.PropertyName == "PricingAxis")
            {
                // On a plain Normal or Linear axis with no comparison symbols typed in, the
                // dual-axis option is disabled and unchecked. With a comparison axis and an active
                // comparison, the checkbox follows whether the axis is DualAxisComparison.
                if (ChartSettings.PricingAxis == ScaleModeType.Normal 
                    || ChartSettings.PricingAxis == ScaleModeType.Linear)
                {
                    if (string.IsNullOrWhiteSpace(CompareSymbols))
                    {
                        AdvancedChartOptions.IsDualAxisComparisonEnabled = false;
                        IsDualAxisComparisonChecked = false;
                    }
                }
                else
                {
                   if(IsComparisonActive)
                    {
                        IsDualAxisComparisonChecked = ChartSettings.PricingAxis == ScaleModeType.DualAxisComparison;
                    }
                }              
            }
        }
        private void OnCurrentChartStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these four event-marker flags publish ShowEventSettingsChanged; any other
            // property of the chart state is ignored here.
            if (e.PropertyName == "ShowSplits" ||
                e.PropertyName == "ShowEarnings" ||
                e.PropertyName == "ShowDividends" ||
                e.PropertyName == "ShowTaxLots")
            {                
                this.PublishChartChangedEvent(ChartChangeType.ShowEventSettingsChanged);
            }
        }

        /// <summary>
        /// Takes one symbol off the queue, marks it as in flight, plots its comparison descriptors
        /// and requests their data, then recurses. This way a single call drains the queue until it
        /// is empty, the comparison limit is hit, or ComparisonIndicatorHelper is null.
        /// </summary>
        private void ProcessNextCompare()
        {
            if (CompareQueue.Count <= 0)
            {
                return;
            }
            if (Indicators.ComparisonList.Count() >= MaxComparisons)
            {
                OnTooManyComparisonsAdded();
                return;
            }

            var item = string.Empty;
            // The count is checked again under the lock because the earlier check was made without
            // it; if the queue emptied in between, item stays empty and nothing is done.
            lock (LockCompare)
            {
                if (CompareQueue.Count != 0)
                {
                    item = CompareQueue.Dequeue();
                }
            }
            if (!string.IsNullOrWhiteSpace(item) && this.ComparisonIndicatorHelper != null)
            {
                ComparisonsInAir.Add(item);

                // The shared helper is pointed at this symbol before descriptors are generated, so
                // each descriptor is built for the item just dequeued.
                ComparisonIndicatorHelper.SetSymbol(item);

                var indicatorDescriptors = ComparisonIndicatorHelper.GenerateDescriptors(ComparisonIndicatorHelper.ParamDefaults);
                indicatorDescriptors.ForEach(desc => 
                {
                    this.Indicators.PlotIndicator(desc, true);
                    ComparisonIndicatorHelper.MakeRequest(desc);
                });
                if (indicatorDescriptors.Count > 0)
                {
                    // Remove before Add, so requesting a symbol again replaces its stored
                    // descriptor instead of colliding with the old entry. Only the first
                    // descriptor is kept, and OnRemoveCompare deletes through it.
                    _compareItemDescriptors.Remove(item);
                    _compareItemDescriptors.Add(item, indicatorDescriptors[0]);
                    AdvancedChartOptions.IsDualAxisComparisonEnabled = true;
                    // The first successful comparison switches the axis to a comparison scale:
                    // DualAxisComparison if the user checked dual axis, otherwise
                    // AlignedComparison. An axis already on DualAxisComparison is left as it is.
                    if (this.ChartSettings.PricingAxis != ScaleModeType.DualAxisComparison)
                    {
                        if (IsDualAxisComparisonChecked)
                        {
                            ChartSettings.PricingAxis = ScaleModeType.DualAxisComparison;
                        }
                        else
                        {
                            ChartSettings.PricingAxis = ScaleModeType.AlignedComparison;
                        }
                    }
                }

                ProcessNextCompare();
            }
        }

        private void OnAddComparisonFailed(HistoricalDataException faultException)
        {

            string comparisonSymbol = faultException.Symbol;
            InvalidComparisonCache.Add(comparisonSymbol);
            // The wording depends on how many symbols have failed in this request. With two
            // failures, for example, the plural text is used and both symbols are listed
            // comma-separated.
            string text = InvalidComparisonCache.Count > 1 ? "The symbols {0} are not valid" : "The symbol {0} is not valid";
            string errorString = string.Format(CultureInfo.CurrentCulture, text, InvalidComparisonCache.ToString(","));
            // The rule for CompareSymbols is given a predicate that returns false and the error
            // text. The property change is raised so bound views pick up the validation result.
            base.ValidationHandler.ValidateRule("CompareSymbols", errorString, () => false);
            this.RaisePropertyChanged("CompareSymbols");

            if (ComparisonsInAir.Contains(comparisonSymbol))
            {
                ComparisonsInAir.Remove(comparisonSymbol);
            }
            // The queue resumes only when no other symbol is still in flight and the limit is not
            // reached. Otherwise, the reply for the symbol still in flight resumes it.
            if (Indicators.ComparisonList.Count() < MaxComparisons && ComparisonsInAir.Count <= 0)
            {
                if (CompareQueue.Count > 0)
                {
                    ProcessNextCompare();
                }
            }
        }
        private void OnComparisonAdded(Bars bars)
        {
            if (this.CompareSymbols != null)
            {
                List<string> compareSymbolList = SplitToList(this.CompareSymbols);
                // The bar symbol is upper-cased before lookup, so it matches only entries typed in
                // upper case. The matched symbol is taken out of the pending CompareSymbols text
                // through the backing field, and the change is raised by hand.
                var barSymbol = bars.Symbol.ToUpper();
                if (compareSymbolList.Contains(barSymbol))
                {
                    compareSymbolList.Remove(barSymbol);
                    _compareSymbols = JoinToString(compareSymbolList);
                    this.RaisePropertyChanged("CompareSymbols");
                }

                if (ComparisonsInAir.Contains(barSymbol))
                {
                    ComparisonsInAir.Remove(barSymbol);
                }
            }
            // Same resume rule as for a failed request: continue with the queue only when nothing
            // is in flight and there is room for more comparisons.
            if (Indicators.ComparisonList.Count() < MaxComparisons && ComparisonsInAir.Count <= 0)
            {
                if (CompareQueue.Count > 0)
                {
                    ProcessNextCompare();
                }
            }
            // Streaming starts for every comparison that arrives, including when CompareSymbols is
            // null.
            StartStreamingForComparison(bars.Symbol);
        }
        /// <summary>
        /// Rebuilds the selectable indicator list from the sorted helpers. Comparison helpers and
        /// helpers without a group name are left out, and every entry starts visible and not
        /// recently selected.
        /// </summary>
        private void UpdateIndicatorlist()
        {
            Indicators.Helpers.Sort();
            this.IndicatorList.Clear();

            foreach (IndicatorHelper helper in Indicators.Helpers)
            {
                if (helper is Tellevex.AdvancedChart.Models.ComparisonIndicatorHelper || string.IsNullOrWhiteSpace(helper.GroupName))
                {
                    continue;
                }
                IndicatorList.Add(new IndicatorInfo()
                {
                    IsVisible = true,
                    GroupName = helper.GroupName,
                    IndicatorHelper = helper,
                    IsRecentlySelected = false
                });
            }
            SetIndicatorList();
        }

        private void RegisterExternalSymbolHelpers()
        {
            // Adds three indicators that plot other symbols' data, each with its own short name,
            // display name and colour. Calling this twice would add the helpers again.
            var externalSymbolIndicatorHelper = new ExternalSymbolIndicatorHelper(".STI.N", "AI",
                                                                                  "Arms Index - AI") { Color = ColorComboBox.Red };
            Indicators.Helpers.Add(externalSymbolIndicatorHelper);

            externalSymbolIndicatorHelper = new ExternalSymbolIndicatorHelper(".VIX", "VIX",
                                                                              "CBOE Market Volatility Index - VIX") { Color = ColorComboBox.Purple };
            Indicators.Helpers.Add(externalSymbolIndicatorHelper);

            externalSymbolIndicatorHelper = new ExternalSymbolIndicatorHelper(".VXN", "VXN",
                                                                                  "CBOE Nasdaq Market Volatility - VXN") { Color = ColorComboBox.Pink };
            Indicators.Helpers.Add(externalSymbolIndicatorHelper);
        }
        private static void AddPaddingForIntraday(Bars bars)
        {
            // Applies only to non-international intraday bars whose last bar falls on today's
            // date.
            if (bars.IsIntraday && bars.Count > 0 && !bars.IsInternational)
            {
                DateTime lastDate = bars.Date[bars.Count - 1];
                if (lastDate.Date == DateTime.Today)
                {
                    // A last bar before 9:31 counts as before the open: 8:59 and 9:30 count, 9:31
                    // and 10:05 do not. In those cases no synthetic bars are added.
                    bool zeroBefore930 = bars.Date[bars.Count - 1].Hour <= 8;
                    if (!zeroBefore930)
                    {
                        if (bars.Date[bars.Count - 1].Hour == 9 && bars.Date[bars.Count - 1].Minute < 31)
                        {
                            zeroBefore930 = true;
                        }
                    }
                    if (!zeroBefore930)
                    {
                        DateTime ldt = bars.Date[bars.Count - 1];
                        int pad_from_day = ldt.Day;
                        while (bars.Date[bars.Count - 1].Day == pad_from_day)
                        {
                            bars.SyntheticBars++;
                        }
                        bars.SyntheticBars--;
                    }
                }
            }
        }

        private void SetPrimaryFrequencies(TimePeriodType timePeriod, FrequencyScaleType frequency, string symbol)
        {
            //Mutual Fund supports Daily, Weekly, Monthly, Quarterly and Annual only.
            if (symbol.IsMutualFund())
            {
                this.PrimaryFrequencies.IsOneMinutePrimary = false;
                this.PrimaryFrequencies.IsFiveMinutePrimary = false;
                this.PrimaryFrequencies.IsTenMinutePrimary = false;
                this.PrimaryFrequencies.IsFifteenMinutePrimary = false;
                this.PrimaryFrequencies.IsThirtyMinutePrimary = false;
                this.PrimaryFrequencies.IsSixtyMinutePrimary = false;
                this.PrimaryFrequencies.IsDailyPrimary = true;
                this.PrimaryFrequencies.IsWeeklyPrimary = true;
                this.PrimaryFrequencies.IsMonthlyPrimary = true;
                this.PrimaryFrequencies.IsQuarterlyPrimary = true;
                this.PrimaryFrequencies.IsYearlyPrimary = true;
                this.PrimaryFrequencies.HasSecondaryOptions = true;
                return;
            }
            // The entry is looked up by time period. Its flags are copied only when the period and
            // frequency pair is a primary alternative and the time-period list is not fully
            // deselected. Every other case, including no entry, falls through to all frequencies
            // primary with no secondary options.
            var frequenceyInfo = this ._freqInformations.Where(a => a.Frequency == timePeriod).FirstOrDefault();
            if (frequenceyInfo != null)
            {
                 if (TimeScale.IsPrimaryAlternative(timePeriod,frequency) && !this.TimePeriodList.UnselectedAll)
                {
                    this.PrimaryFrequencies.IsOneMinutePrimary = frequenceyInfo.IsOneMinutePrimary;
                    this.PrimaryFrequencies.IsFiveMinutePrimary = frequenceyInfo.IsFiveMinutePrimary;
                    this.PrimaryFrequencies.IsTenMinutePrimary = frequenceyInfo.IsTenMinutePrimary;
                    this.PrimaryFrequencies.IsFifteenMinutePrimary = frequenceyInfo.IsFifteenMinutePrimary;
                    this.PrimaryFrequencies.IsThirtyMinutePrimary = frequenceyInfo.IsThirtyMinutePrimary;
                    this.PrimaryFrequencies.IsSixtyMinutePrimary = frequenceyInfo.IsSixtyMinutePrimary;
                    this.PrimaryFrequencies.IsDailyPrimary = frequenceyInfo.IsDailyPrimary;
                    this.PrimaryFrequencies.IsWeeklyPrimary = frequenceyInfo.IsWeeklyPrimary;
                    this.PrimaryFrequencies.IsMonthlyPrimary = frequenceyInfo.IsMonthlyPrimary;
                    this.PrimaryFrequencies.IsQuarterlyPrimary = frequenceyInfo.IsQuarterlyPrimary;
                    this.PrimaryFrequencies.IsYearlyPrimary = frequenceyInfo.IsYearlyPrimary;
                    this.PrimaryFrequencies.HasSecondaryOptions = frequenceyInfo.HasSecondaryOptions;
                    return;
                }
            }
            this.PrimaryFrequencies.IsOneMinutePrimary = true;
            this.PrimaryFrequencies.IsFiveMinutePrimary = true;
            this.PrimaryFrequencies.IsTenMinutePrimary = true;
            this.PrimaryFrequencies.IsFifteenMinutePrimary = true;
            this.PrimaryFrequencies.IsThirtyMinutePrimary = true;
            this.PrimaryFrequencies.IsSixtyMinutePrimary = true;
            this.PrimaryFrequencies.IsDailyPrimary = true;
            this.PrimaryFrequencies.IsWeeklyPrimary = true;
            this.PrimaryFrequencies.IsMonthlyPrimary = true;
            this.PrimaryFrequencies.IsQuarterlyPrimary = true;
            this.PrimaryFrequencies.IsYearlyPrimary = true;
            this.PrimaryFrequencies.HasSecondaryOptions = false;
        }
        private void DrawingObjectChanged(object sender, EventArgs e)
        {
            // Any drawing change returns the chart to normal mode and publishes
            // DrawingObjectsChanged after the drawings are updated.
            UpdateDrawings();
            AdvancedChartOptions.IsNormalChecked = true;
            PublishChartChangedEvent(ChartChangeType.DrawingObjectsChanged);
        }
        private void RemovePreviewIndicators()
        {
            // The flag is set while preview indicators are deleted, and the finally block resets
            // it and clears _currentIndicators even if a deletion throws. This keeps the flag from
            // being left set and the list from holding descriptors of deleted plots.
            IndicatorPreviewOperationUnderway = true;
            try
            {
                foreach (IndicatorDescriptor descriptor in _currentIndicators)
                {
                    Indicators.DeleteIndicator(descriptor, false);
                }
            }
            finally
            {
                IndicatorPreviewOperationUnderway = false;
                _currentIndicators.Clear();
            }
        }

        private static  string JoinToString(IEnumerable<string> list)
        {
            // Blank entries are dropped and the rest are joined with single spaces. For example,
            // IBM, blank, MSFT gives "IBM MSFT", and an empty input gives string.Empty.
            var result = list
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Aggregate(string.Empty, (current, item) => !string.IsNullOrWhiteSpace(current) ? string.Format("{0} {1}", current, item) : item);
            return result;
        }
        private List<string> SplitToList(string value)
        {
            // Splits on spaces and commas, drops blank pieces and removes exact duplicates,
            // keeping the first occurrence. For example, "ibm,msft  ibm" gives ibm and msft.
            // Distinct is case-sensitive, so "IBM ibm" stays two items.
            char[] delimiters = new char[] { ' ', ',' };
            var itemList = value.Split(delimiters).Where(symbol => !string.IsNullOrWhiteSpace(symbol)).Distinct().ToList();
            return itemList;
        }

        private void RemoveExistComparison(List<string> symbols)
        {
            // Changes the caller's list in place, removing each symbol whose text exactly equals
            // the symbol of an existing comparison indicator.
            var items = symbols.Select(
                item => new { item, query = Indicators.ComparisonList.Where(element => ComparisonIndicatorHelperBase.GetSymbol(element) == item) })
                .Where(a => a.query.Count() != 0).Select(a => a.item).ToList();
            foreach (var item in items)
            {
                symbols.Remove(item);
            }
        }
        /// <summary>
        /// Only restores the arrow cursor and re-enables the time-scale panel; the exception and
        /// symbol are not used here.
        /// </summary>
        private void RequestFailed(Exception ex, string symbol)
        {
            ChartCursor = Cursors.Arrow;
            this.EnableTimeScalePanel(true);
        }
        private void UpdateEventNames(Bars bars)
        {
            string secType = SecurityTypeService.GetSecurityType(bars.Symbol);
            // Closed-end funds, ETFs and mutual funds report distributions, so every Event
            // fundamental item on their bars is flagged as a distribution. For any other security
            // type, only IsDistributions is cleared, and item flags are left untouched.
            if (secType == "CEF" || secType == "ETF" || bars.Symbol.IsMutualFund())
            {
                IsDistributions = true;
                foreach (var item in bars.FundamentalItems)
                {
                    if (item.Type == Tellevex.WealthLab.Enums.FundamentalItemType.Event)
                    {
                        item.IsDistribution = true;
                    }
                }
            }
            else
            {
                IsDistributions = false;
            }
        }
    }

}
