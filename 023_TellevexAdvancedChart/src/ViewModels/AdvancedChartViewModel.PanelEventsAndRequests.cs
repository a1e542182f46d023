/*
 * Handles chart-panel UI events and turns user choices of symbol, time period, frequency, custom
 * frequency and date range into bar-data requests. Most paths end in MakeRequest, which drops a
 * repeat request for the same symbol within two seconds, sets IsBusy and disables the time-scale
 * panel, then calls BarsDataProvider.LoadBars with a success and a failure callback that each hand
 * their work to the UI thread. Loaded bars are read from Bars or, failing that, CachedBars, which
 * OnChartLoaded passes to Refresh and then clears. The validation helpers record each result in
 * ValidationHandler under a property name and raise PropertyChanged so bindings can show the
 * message. The view is driven through ChartViewInteractions events such as _setBarSpacingForRange
 * and _refreshHistory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;

using Tellevex.AdvancedChart.Common;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Events;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.Services;
using Tellevex.AdvancedChart.Views;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.ApplicationFramework;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Interactivity;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.Ralrivik.Commons.Services.Omniture;
using Tellevex.Ralrivik.Commons.Theming;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Exceptions;
using Tellevex.WealthLab.Indicators;

using DateRange = Tellevex.AdvancedChart.Models.DateRange;
using IAdvancedChartViewModel = Tellevex.AdvancedChart.Common.Contracts.IAdvancedChartViewModel;
using IndicatorDescriptor = Tellevex.WealthLab.Chart.Models.IndicatorDescriptor;
using Preference = Tellevex.AdvancedChart.Common.Models.Preference;
using SaveOptions = Tellevex.AdvancedChart.Common.Models.SaveOptions;
using TimeScale = Tellevex.AdvancedChart.Common.Models.TimeScale;

namespace Tellevex.AdvancedChart.ViewModels
{
    /// <summary>
    /// AdvancedChart ViewModel
    /// </summary>
    public partial class AdvancedChartViewModel : ViewModelValidationBase, IAdvancedChartViewModel
    {
        #region Panel Event Handlers...

        #region chart control
        /// <summary>
        /// Applies saved drawing objects from CurrentChartState before calling Refresh on
        /// CachedBars. CachedBars is then set to null, so a later load event does nothing unless
        /// new bars have been cached in the meantime.
        /// </summary>
        public void OnChartLoaded(RoutedEventArgs args)
        {
            if (CachedBars != null)
            {
                if (!string.IsNullOrWhiteSpace(this.CurrentChartState.DrawingObjects))
                {
                    ApplyDrawingObjectsPreference(this.CurrentChartState);
                }

                Refresh(CachedBars);
                CachedBars = null;
            }
        }

        public void OnHistoryScrollerLoaded(RoutedEventArgs args)
        {
            // Intentionally empty
        }

        /// <summary>
        /// Logs the trimmed button text first. The period is reapplied when it differs from the
        /// current one, or when the current frequency is not the primary alternative for it.
        /// Clicking the same period while a non-primary frequency is selected therefore re-derives
        /// the frequency and requests new data.
        /// </summary>
        public void OnTimePeriod(TimePeriodInfo tpInfo)
        {
            LogOmniture(tpInfo.Content.Trim(), OmnitureEventType.Track, "timeframe");

            if (((tpInfo.TimePeriod != this.SelectedTimePeriod) ||
                 !TimeScale.IsPrimaryAlternative(tpInfo.TimePeriod, this.SelectedTimeFrequency)))
            {
                // SetTimePeriod can return without changing the period for mutual funds, so the
                // old value is compared afterwards. PeriodFrequencyChangedByUser is set only when
                // the period really changed. A frequency-only change through this path leaves the
                // flag as it was.
                var oldPeriod = SelectedTimePeriod;
                this.SetTimePeriod(tpInfo.TimePeriod);
                if (oldPeriod != SelectedTimePeriod)
                {
                    PeriodFrequencyChangedByUser = true;
                }
            }
        }

        /// <summary>
        /// A Eraser handler
        /// </summary>
        public void OnEraser()
        {
            // The mode is switched before the tracking call.
            ChartMode = ChartMode.EraserTools;
            LogOmniture("Eraser", OmnitureEventType.Track, "Draw");
        }

        /// <summary>
        /// Turn dual axis comparison on with comparison chart.
        /// </summary>
        public void OnDualAxisComparisonChecked()
        {
            // Acts only while a comparison is active and the axis is not already dual, so a
            // repeated check publishes no extra ChartSettingsChanged event.
            if (IsComparisonActive && this.ChartSettings.PricingAxis != Tellevex.WealthLab.Chart.Enums.ScaleModeType.DualAxisComparison)
            {
                this.ChartSettings.PricingAxis = Tellevex.WealthLab.Chart.Enums.ScaleModeType.DualAxisComparison;
                PublishChartChangedEvent(ChartChangeType.ChartSettingsChanged);
            }
        }

        /// <summary>
        /// Turn dual axis comparison off with comparison chart.
        /// </summary>
        public void OnDualAxisComparisonUnchecked()
        {
            // Mirror of the checked handler: falls back to the Price scale only when a comparison
            // is active and the axis differs.
            if (IsComparisonActive && this.ChartSettings.PricingAxis != Tellevex.WealthLab.Chart.Enums.ScaleModeType.Price)
            {
                this.ChartSettings.PricingAxis = Tellevex.WealthLab.Chart.Enums.ScaleModeType.Price;
                PublishChartChangedEvent(ChartChangeType.ChartSettingsChanged);
            }
        }

        /// <summary>
        /// The _drawExpand flag makes this a one-shot step, even though layout updates can fire
        /// many times. The bar spacing is fitted to the pending range and the stored offset is
        /// restored. If the first visible bar is still later than the wanted start and an earlier
        /// bar exists, _drawStartBar moves back one bar and the fit is repeated. Example: with
        /// _drawStartBar 10 and StartBar's date after _drawExpandStartDate, the index becomes 9 and
        /// the start date becomes Bars.Date[9]. At most one step back happens per call.
        /// </summary>
        public void ChartContainerLayoutUpdated()
        {
            if (_drawExpand)
            {
                // Cleared before any event is raised, so later layout passes skip this block
                // unless the flag is set again.
                _drawExpand = false;

                // drawing expanded start row, setting bar spacing to fit everything
                ChartViewInteractions._setBarSpacingForRange.Raise(new SetBarSpacingEventArgs(_drawExpandStartDate, _drawExpandEndDate, true));
                // The offset is reapplied after each spacing change, here and after the second
                // fit.
                this.Offset = _drawOffset;

                if (Bars.Date[this.StartBar] > _drawExpandStartDate && _drawStartBar > 0)
                {
                    _drawStartBar--;
                    _drawExpandStartDate = Bars.Date[_drawStartBar];
                    ChartViewInteractions._setBarSpacingForRange.Raise(new SetBarSpacingEventArgs(_drawExpandStartDate, _drawExpandEndDate, true));
                    this.Offset = _drawOffset;
                }
            }
        }

        /// <summary>
        /// Applies the dates typed into the start and end pickers, but only when both validations
        /// pass. The end date is widened to the end of its bar period and capped at the last bar.
        /// The period is marked as Select, then the spacing is fitted and the history refreshed.
        /// The picker dates are then re-derived from the bars actually shown, the range is
        /// captured, the trackball reset, the frequencies updated and TimeScaleChanged published,
        /// in that order.
        /// </summary>
        public void ChangeChartDates(object sender)
        {
            if (ValidateChartDisplayDates())
            {
                // Passing validation means both dates have values and Bars holds at least one
                // actual bar. That is what makes the .Value reads here and the Bars access in
                // CalculateEndDate work.
                var newEndDate = CalculateEndDate(ChartEndDate.Value.Date);
                CurrentTimeScale.SetDateSpan(ChartStartDate.Value.Date, newEndDate);
                SelectTimePeriod(TimePeriodType.Select);
                ChartViewInteractions._setBarSpacingForRange.Raise(new SetBarSpacingEventArgs(ChartStartDate.Value.Date, newEndDate, true));
                ChartViewInteractions._refreshHistory.Raise();
                // StartBar and EndBar are read after the spacing change, so the pickers show the
                // dates of the bars that are displayed rather than the raw input.
                SetChartDisplayDates(this.StartBar, this.EndBar);
                CaptureDateRange();
                PositionTrackBallAtStart();
                SetPrimaryFrequencies(this.SelectedTimePeriod, this.SelectedTimeFrequency, Symbol);
                PublishChartChangedEvent(ChartChangeType.TimeScaleChanged);
            }
        }

        /// <summary>
        /// called before chart zoom change
        /// </summary>
        public void OnChartBeforeZoom()
        {
            // With no bars nothing is recorded and the zoom buttons are left unchanged.
            if(Bars == null)
            { return; }
            // The range and the offset are pushed together, so the two stacks always keep the same
            // depth, entry for entry.
            _zoomRanges.Push(new DateRange(Bars.Date[this.StartBar], Bars.Date[this.EndBar]));
            _zoomOffsets.Push(this.Offset);

            // Enable zoom out and off zoom in.
            this.AdvancedChartOptions.IsZoomOutEnabled = true;
            this.AdvancedChartOptions.IsZoomInChecked = false;
            this.AdvancedChartOptions.IsNormalChecked = true;
        }

        /// <summary>
        /// called after chart zoom change
        /// </summary>
        public void OnChartAfterZoom()
        {
            // Assign History's TotalSpan to be the same as chart's.
            ChartViewInteractions._refreshHistory.Raise();

            // The range is captured after the history refresh.
            CaptureDateRange();
        }

        #endregion

        #endregion

        /// <summary>
        /// Sets the flag back to true only when it is currently false and the technical-analysis
        /// panel is closed. The cast requires RestoreTechnicalAnalysisCommand to be a
        /// DelegateCommandBase. RaiseCanExecuteChanged makes bound controls re-query whether the
        /// restore command is enabled.
        /// </summary>
        internal void ResetTechnicalAnalysisNeverOpened()
        {
            if (_technicalAnalysisNeverOpened == false && !IsTechnicalAnalysisOpened)
            {
                _technicalAnalysisNeverOpened = true;
                ((DelegateCommandBase)RestoreTechnicalAnalysisCommand).RaiseCanExecuteChanged();
            }
        }

        #region event handlers...
        /// <summary>
        /// Respond to selection of a symbol from the symbol popup as well as the RequestData event
        /// </summary>
        /// <param name="symbol">the selected symbol</param>
        internal void SymbolSelected(string symbol)
        {
            // Symbol must be set before RequestData, because the parameterless RequestData reads
            // the Symbol property rather than taking an argument.
            if (_symbolPopup != null) _symbolPopup.IsOpen = false;
            this.Symbol = symbol;
            this.RequestData();
        }

        /// <summary>
        /// Re-requests the current Symbol with no completion callback.
        /// </summary>
        internal void RequestData()
        {
            this.OnSymbolSearch(Symbol, null);
        }

        /// <summary>
        /// Streaming is stopped and all chart state is emptied before the view events are raised.
        /// Clearing, reconnecting and refreshing the history therefore act on an empty model.
        /// </summary>
        internal void Clear()
        {
            StopStreamingForAllSymbols();
            MaxPrice = 0;
            MinPrice = 0;
            CachedBars = null;
            this.Bars = null;
            this.Symbol = string.Empty;
            this.Indicators.Descriptors.Clear();
            DrawingObjects.Clear();
            ChartGlyphs.Clear();
            ChartViewInteractions._clearChart.Raise();
            ChartViewInteractions._connectChartToHistory.Raise();
            ChartViewInteractions._refreshHistory.Raise();
        }

        /// <summary>
        /// The callback gets false when the symbol is rejected or the request is skipped. Otherwise
        /// it gets true or false depending on whether the load succeeded.
        /// </summary>
        internal void RequestData(string symbol, Action<bool> requestCompleted = null)
        {
            this.OnSymbolSearch(symbol, requestCompleted);
        }

        /// <summary>
        /// An empty string or a symbol failing IsSymbolValid reports false and sends no request. A
        /// null symbol passes both tests here, because IsExpressionValid accepts null. MakeRequest
        /// then rejects it through its IsNullOrEmpty check, which also reports false.
        /// </summary>
        private void OnSymbolSearch(string symbol, Action<bool> requestCompleted = null)
        {
            if (symbol == string.Empty || !IsSymbolValid(symbol))
            {
                if (requestCompleted != null)
                    requestCompleted(false);
                return;
            }

            // Receives the new symbol while the Symbol property still holds the old value.
            CheckTimePeriodAndFrequency(symbol);

            this.Symbol = symbol;
            this.MakeRequest(symbol, this.SelectedTimePeriod, this.SelectedTimeFrequency, this.CustomFrequency, this.ChartSettings.ShowExtendedHours, requestCompleted);
        }
        #endregion

        #region private methods...

        /// <summary>
        /// Uses the displayed bars, or the cached ones if none are displayed. When both are null
        /// the saved state is left unchanged.
        /// </summary>
        private void UpdateStateStringInPreference()
        {
            Bars currentBarSeries = Bars ?? CachedBars;
            if (currentBarSeries != null)
            {
                this.CurrentChartState.BarScaleValue = currentBarSeries.Scale;
                this.CurrentChartState.BarInterval = currentBarSeries.BarInterval;
                this.CurrentChartState.TimeScale.StateString = GetStateString();
            }
        }

        /// <summary>
        /// Rescale the watermark as the chart changes size.
        /// </summary>
        private void RescaleWatermark()
        {
            // The smaller of the two ratios is used, so the watermark scales evenly. Example: a
            // 1200 by 600 chart gives 1.5 and 1.0, so the scale is 1.0. A zero width or height
            // gives 0.
            var widthScale  = this.ChartActualWidth / 800.0;
            var heightScale = this.ChartActualHeight / 600.0;

            WatermarkScale = widthScale < heightScale ? widthScale : heightScale;
        }

        /// <summary>
        /// validate the requested period against the current frequency and update if necessary
        /// </summary>
        /// <param name="period">the requested time period</param>
        private void SetTimePeriod(TimePeriodType period)
        {
            // Uses the symbol of the loaded bars, not the text being typed. A mutual fund accepts
            // only periods whose primary alternative is Daily, plus Max. For any other period, the
            // current period's button is checked again and no request is made.
            var symbol = GetRequestSymbol();
            if (symbol.IsMutualFund() && !TimeScale.IsPrimaryAlternative(period, FrequencyScaleType.Daily) && period != TimePeriodType.Max)
            {
                SelectTimePeriod(SelectedTimePeriod);
                return;
            }
            SelectedTimePeriod = period;
            // The new frequency is derived from the new period together with the current
            // frequency.
            SelectedTimeFrequency = TimeScale.GetFrequencyScale(SelectedTimePeriod, SelectedTimeFrequency);

            // A mutual fund cannot use frequencies ordered below Daily, so these are raised to
            // Daily before the request.
            if (symbol.IsMutualFund() && SelectedTimeFrequency < FrequencyScaleType.Daily)
            {
                SelectedTimeFrequency = FrequencyScaleType.Daily;
            }
            this.MakeRequest(symbol, SelectedTimePeriod, SelectedTimeFrequency, CustomFrequency, this.ChartSettings.ShowExtendedHours);
        }

        /// <summary>
        /// set the active time frequency.
        /// </summary>
        /// <param name="newFrequency">the new time frequency type</param>
        private void SetTimeFrequency(FrequencyScaleType newFrequency)
        {
            // A mutual fund silently ignores frequencies below Daily. An unchanged frequency sends
            // no request.
            var symbol = GetRequestSymbol();

            if (symbol.IsMutualFund() && newFrequency < FrequencyScaleType.Daily)
                return;

            if (this.SelectedTimeFrequency != newFrequency)
            {
                this.SelectedTimeFrequency = newFrequency;
                this.MakeRequest(symbol, this.SelectedTimePeriod, newFrequency, this.CustomFrequency, this.ChartSettings.ShowExtendedHours);
            }
        }

        /// <summary>
        /// set a custom frequency in minutes
        /// </summary>
        /// <param name="customFrequency">frequency in minutes</param>
        private bool SetCustomFrequency(int customFrequency)
        {
            // The value is stored before validation, so an out-of-range entry stays in
            // _customFrequency while the validation error is shown. Returns true only when a
            // request was actually sent. Example: 400 fails the range check. 5 while the loaded
            // bars already have BarInterval 5 returns false with no request. Any value for a
            // mutual fund returns false.
            _customFrequency = customFrequency;
            if(!ValidateCustomFrequency(customFrequency))
            { return false; }

            if(Bars != null && customFrequency == Bars.BarInterval)
            { return false; }

            var symbol = GetRequestSymbol();

            if (symbol.IsMutualFund())
                return false;

            SelectedTimeFrequency = FrequencyScaleType.Customized;
            this.MakeRequest(symbol, SelectedTimePeriod, SelectedTimeFrequency, customFrequency, ChartSettings.ShowExtendedHours);
            return true;
        }

        /// <summary>
        /// Any parse failure, including a null argument, is caught and returns false. The parse
        /// follows the current culture.
        /// </summary>
        private static bool ValidateDate(string date)
        {
            try
            {
                DateTime.Parse(date);
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Reload is needed in three cases. First, a symbol is set but no bars are loaded or
        /// cached. Second, chart settings are being saved and the extended-hours flag changed.
        /// Third, time settings are being saved and the period or frequency scale changed. A
        /// changed custom value counts only when the new scale is Customized. Example: Customized 5
        /// to Customized 10 returns true, while Daily with custom 5 to Daily with custom 10 returns
        /// false.
        /// </summary>
        private bool IsRequestDataNeeded(Preference oldSettings, Preference newSettings, SaveOptions saveOptions)
        {
            if (!string.IsNullOrWhiteSpace(Symbol) && Bars == null && CachedBars == null)
            {
                return true;
            }
            if (saveOptions.SaveChartSettings &&
                oldSettings.ChartSettings.ShowExtendedHours != newSettings.ChartSettings.ShowExtendedHours)
            {
                return true;
            }

            if (saveOptions.SaveTimeFrequency &&
                (oldSettings.TimeScale.TimePeriod != newSettings.TimeScale.TimePeriod
                 || oldSettings.TimeScale.FrequencyScale != newSettings.TimeScale.FrequencyScale
                 || (newSettings.TimeScale.FrequencyScale == FrequencyScaleType.Customized &&
                     oldSettings.TimeScale.CustomFrequency != newSettings.TimeScale.CustomFrequency)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// validate the value as a valid symbol
        /// </summary>
        /// <param name="value">value to validate</param>
        /// <returns></returns>
        private bool IsSymbolValid(string value)
        {
            // Read from the "Chart" configuration container, defaulting to false when the key is
            // absent.
            bool allowInternational = ((IDictionary<string, object>)ConfigurationService.GetContainer("Chart")).GetValue("allowInternational", false);

            // Matches the whole value when it has the form: an optional leading '-' or '.', then
            // word characters, a colon, alphanumerics and optional trailing whitespace, such as
            // "ABC:DE". A match means rejection, so this exchange-qualified form is refused unless
            // allowInternational is set.
            const string currRegExPattern = "^[-.]?[0-9a-zA-Z_]+:[0-9a-zA-Z]+\\s*$";

            if (!allowInternational && !IsExpressionValid(value, currRegExPattern, "Symbol", "Multi currencies not supported"))
            {
                return false;
            }

            // Finds any character other than letters, digits and . : / = _ -. A single such
            // character rejects the symbol. For example, "AB C" fails on the space while "BRK.B"
            // passes.
            const string RegExPattern = "[^0-9a-zA-Z.:/=_-]";

            if (!IsExpressionValid(value, RegExPattern, "Symbol", "Invalid character entered"))
            { return false; }

            // A rule that always passes, with an empty message, removes any Symbol error left by
            // an earlier check.
            ValidationHandler.ValidateRule("Symbol", string.Empty, () => true);
            return true;
        }

        /// <summary>
        /// The logic is inverted: a regex match means the value is invalid. In that case a failing
        /// rule is recorded with the message, PropertyChanged is raised, and false is returned.
        /// Null or empty values always return true. On success no error is cleared here;
        /// IsSymbolValid does that after all its checks.
        /// </summary>
        private bool IsExpressionValid(string value, string expresssion, string property, string message)
        {
            if (!String.IsNullOrEmpty(value) && Regex.Match(value, expresssion).Success)
            {
                ValidationHandler.ValidateRule(property, message, () => false);
                RaisePropertyChanged(property);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determine if we need to request new data...
        /// </summary>
        /// <returns></returns>
        private bool RequestOverContinuous(string symbol, int interval)
        {
            // Returns true when the same symbol (compared case-sensitively) was requested less
            // than interval seconds ago. MakeRequest passes 2, so a same-symbol request 1.5
            // seconds after the last one is dropped, while one at 2.5 seconds proceeds.
            // EnableTimeScalePanel(true) resets _lastRequest to DateTime.MinValue, which ends the
            // window at once.
            if (_lastRequestSymbol == symbol)
            {
                if ((DateTime.Now - _lastRequest).TotalSeconds < interval)
                {
                    return true;
                }
            }
            return false;
        }

        private bool ValidateChartDisplayDates()
        {
            // The && short-circuits, so the end date is checked only when the start date passes.
            return ValidateChartStartDate() && ValidateChartEndDate();
        }

        private bool ValidateChartStartDate()
        {
            // With no start date or no bars, any error is cleared but false is returned. The dates
            // are then not applied and no message is shown.
            if (!this.ChartStartDate.HasValue || Bars == null || Bars.CountActual <= 0)
            {
                ValidationHandler.ValidateRule("ChartStartDate", string.Empty, () => true);
                return false;
            }

            // Two rules run in order under the same "ChartStartDate" key. The first requires start
            // to be no later than end when an end date exists. The second, evaluated only if the
            // first passes, rejects an end date after the last bar's date.
            bool result = ValidationHandler.ValidateRule("ChartStartDate",
                                                         "Start date should not be later than end date.",
                                                         () =>
                                                         {
                                                             if (ChartEndDate != null)
                                                             {
                                                                 return ChartStartDate.Value.Date <=
                                                                        ChartEndDate.Value.Date;
                                                             }
                                                             else
                                                             {
                                                                 return true;
                                                             }
                                                         });
            if (result)
            {
                result = ValidationHandler.ValidateRule("ChartStartDate",
                                                        "You requested more data than is available. Adjust the timeframe or frequency.", () =>
                                                        {
                                                            // An empty ChartEndDate is left to
                                                            // ValidateChartEndDate in
                                                            // ValidateChartDisplayDates.
                                                            if (Bars != null && ChartEndDate.HasValue && ChartEndDate.Value.Date > Bars.Date[Bars.Count - 1]) return false;
                                                            return true;
                                                        });
            }

            return result;
        }

        private bool ValidateChartEndDate()
        {
            // A missing end date clears the error and returns false, like a missing start date.
            if (!this.ChartEndDate.HasValue)
            {
                ValidationHandler.ValidateRule("ChartEndDate", string.Empty, () => true);
                return false;
            }

            // The end date must not be earlier than the start date. Only when that holds is it
            // checked against the last bar's date. With Bars null the second rule passes.
            bool result = ValidationHandler.ValidateRule("ChartEndDate", "End date should not be earlier than start date.", () =>
                                                                                                                      {
                                                                                                                          if (ChartStartDate != null)
                                                                                                                          {
                                                                                                                              return ChartStartDate.Value.Date <= ChartEndDate.Value.Date;
                                                                                                                          }
                                                                                                                          else
                                                                                                                          {
                                                                                                                              return true;
                                                                                                                          }
                                                                                                                      });
            if (result)
            {
                result = ValidationHandler.ValidateRule("ChartEndDate", "The end date is invalid.", () => Bars == null || ChartEndDate.Value.Date <= Bars.Date[Bars.Count - 1]);
            }

            return result;
        }

        private bool ValidateCustomFrequency(int customerFrequency)
        {
            // The range is inclusive: 1 and 360 pass, while 0 and 361 fail. The result also
            // enables or disables the frequency command through EnableFrequencyExecute. The change
            // notification lets the input show the message.
            var result = ValidationHandler.ValidateRule("CustomFrequency", "Min limit 1 minute and Max limit 360 minutes", () => 1 <= customerFrequency && customerFrequency <= 360);
            EnableFrequencyExecute(result);
            RaisePropertyChanged("CustomFrequency");
            return result;
        }

        /// <summary>
        /// Priority is displayed bars, then cached bars, then the Symbol text. Period and frequency
        /// changes therefore re-request the symbol that is actually loaded.
        /// </summary>
        private string GetRequestSymbol()
        {
            if (Bars != null)
            {
                return Bars.Symbol;
            }
            if (CachedBars != null)
            {
                return CachedBars.Symbol;
            }
            return Symbol;
        }

        /// <summary>
        /// Unchecks the currently checked entry and checks the one whose Tag equals the enum name.
        /// If no Tag matches, the old entry is still unchecked and none is checked. The backing
        /// field is written directly instead of the SelectedTimePeriod property, and
        /// SelectedTimePeriod is raised by hand. TimePeriodHeader is raised on every call.
        /// </summary>
        private void SelectTimePeriod(TimePeriodType timePeriod)
        {
            TimePeriodInfo oldSelection = TimePeriodList.Where(a => a.IsChecked).FirstOrDefault();
            TimePeriodInfo newSelection = TimePeriodList.Where(a => a.Tag == timePeriod.ToString()).FirstOrDefault();
            if (oldSelection != null && oldSelection != newSelection)
            {
                oldSelection.IsChecked = false;
            }

            if (newSelection != null && oldSelection != newSelection)
            {
                newSelection.IsChecked = true;
            }

            if (SelectedTimePeriod != timePeriod)
            {
                _selectedTimePeriod = timePeriod;
                RaisePropertyChanged("SelectedTimePeriod");
            }

            RaisePropertyChanged("TimePeriodHeader");
        }

        private void OnSortIndicatorsBySelection(string sortBy)
        {
            SetIndicatorList(sortBy);
        }

        /// <summary>
        /// Returns the earlier of the two times.
        /// </summary>
        private DateTime CutTime(DateTime time, DateTime endTime)
        {
            if (time > endTime)
                time = endTime;
            return time;
        }

        /// <summary>
        /// Widens the chosen end date to the end of the bar period that contains it, so the last
        /// bar is included. The result is then capped at the last loaded bar's date. Daily,
        /// Customized and any other unlisted scales keep the date unchanged before the cap.
        /// Requires Bars to be non-null and non-empty.
        /// </summary>
        private DateTime CalculateEndDate(DateTime selectedEndDate)
        {
            DateTime newEndDate = selectedEndDate;
            DateTime lastBarDate = this.Bars.Date[this.Bars.Count - 1];

            switch (this.SelectedTimeFrequency)
            {
                case FrequencyScaleType.Weekly:
                    // The date is moved forward one week and passed to MondayOfWeek.
                    newEndDate = newEndDate.AddDays(7).MondayOfWeek();
                    break;

                case FrequencyScaleType.Monthly:
                    newEndDate = newEndDate.AddMonths(1);
                    // Taking the first day of the following month and subtracting one day gives
                    // the last day of the chosen month. This still holds when AddMonths clamps a
                    // day such as the 31st.
                    newEndDate = new DateTime(newEndDate.Year, newEndDate.Month, 1).AddDays(-1);
                    break;

                case FrequencyScaleType.Quarterly:
                    // Subtracting one day from FirstDayOfQuarter of the date three months on gives
                    // the day before the following quarter starts.
                    newEndDate = newEndDate.AddMonths(3);
                    DateTime firstDayOfQuarter = newEndDate.FirstDayOfQuarter(); // Make capture local var type so for easy debugging.
                    newEndDate = firstDayOfQuarter.AddDays(-1);
                    break;

                case FrequencyScaleType.Yearly:
                    newEndDate = newEndDate.AddYears(1);
                    // The first day of the next year minus one day gives the last day of the
                    // chosen year.
                    newEndDate = new DateTime(newEndDate.Year, 1, 1).AddDays(-1);
                    break;

                case FrequencyScaleType.OneMinute:
                case FrequencyScaleType.FiveMinute:
                case FrequencyScaleType.TenMinute:
                case FrequencyScaleType.FifteenMinute:
                case FrequencyScaleType.ThirtyMinute:
                case FrequencyScaleType.Hourly:
                    // The input is a midnight date, so adding a day moves the end to the next
                    // midnight and covers that whole trading day.
                    newEndDate = newEndDate.AddDays(1);
                    break;
            }

            return CutTime(newEndDate, lastBarDate);
        }

        /// <summary>
        /// Request the data for a given instrument set for a given time-period and time frequency
        /// </summary>
        /// <param name="symbol">required instrument ticker symbol</param>
        /// <param name="period">the immediately previous time-period</param>
        /// <param name="frequency">the immediately previous time frequency</param>
        private void MakeRequest(string symbol, TimePeriodType period, FrequencyScaleType frequency, int customFrequency, bool showExtendedHours, Action<bool> requestCompleted = null)
        {
            // Returns early for an empty symbol, a repeat within the two-second window, or a
            // missing provider, reporting false to the callback. The completion source passed to
            // ProcessRecogniaEvents is completed by the callbacks: true on success, false on
            // failure if it is not already set.
            if (string.IsNullOrEmpty(symbol) || this.RequestOverContinuous(symbol, 2) || this.BarsDataProvider == null)
            {
                if (requestCompleted != null)
                    requestCompleted(false);
                return;
            }

            // If mutual fund and frequency is below daily threshold, set it to daily.
            if (symbol.IsMutualFund() && frequency < FrequencyScaleType.Daily)
            {
                frequency = FrequencyScaleType.Daily;
            }

            // process recognia events
            var tcsProcessRecognia = new TaskCompletionSource<bool>();
            ProcessRecogniaEvents(symbol, frequency, tcsProcessRecognia, IsNoPatternsSelected);

            // Case-insensitive, and computed before _lastRequestSymbol is overwritten. It decides
            // whether all event markups are removed, or only those that do not match the new
            // frequency.
            bool isNewSymbol = (string.Compare(symbol, _lastRequestSymbol, true) != 0);

            _lastRequestSymbol = symbol;
            _lastRequest = DateTime.Now;

            this.EnableTimeScalePanel(false);
            // IsBusy is cleared in the finally block of both callbacks, so an exception in the UI
            // work cannot leave the busy state set.
            this.IsBusy = true;
            IsMessageVisiable = false;

            this.BarsDataProvider.LoadBars(symbol, period, frequency, customFrequency, showExtendedHours, (bars) =>
                {
                    DispatcherHelper.ExecuteOnUiThread(() =>
                        {
                            try
                            {
                                // A response is applied only if Symbol still equals the requested
                                // symbol, using a case-sensitive comparison. A result that arrives
                                // after the user has switched symbols is dropped, but IsBusy is
                                // still cleared.
                                if (!String.IsNullOrEmpty(Symbol) && string.Compare(Symbol, symbol) == 0)
                                {
                                    this.StartStreaming(Symbol);
                                    if (this.CurrentChartState.ShowTaxLots)
                                    {
                                        // The previous tax lots and TLAGlyph glyphs are removed
                                        // before RequestTLAData, so lots from two loads never
                                        // appear together.
                                        this.TaxLots.Clear();
                                        this.ChartGlyphs.Clear<TLAGlyph>();
                                        RequestTLAData(bars);
                                    }

                                    if (this.CurrentChartState.RecogniaPreference.ShowStops)
                                    {
                                        RequestRecogniaStops(symbol, frequency, customFrequency);
                                    }

                                    if (this.CurrentChartState.RecogniaPreference.ShowSupportAndResistance)
                                    {
                                        RequestRecogniaSupportResistance(symbol, frequency, customFrequency);
                                    }

                                    RequestCompleted(period, frequency, customFrequency, bars);

                                    // A new symbol discards every event markup. The same symbol
                                    // keeps the markups that still match the new frequency.
                                    if (isNewSymbol)
                                    {
                                        RemoveAllRecogniaEventMarkups();
                                    }
                                    else
                                    {
                                        RemoveUnmatchedMarkups(frequency);
                                    }

                                    tcsProcessRecognia.SetResult(true);

                                    // Clears any Symbol error left by an earlier failed request.
                                    ValidationHandler.ValidateRule("Symbol", string.Empty, () => true);
                                    RaisePropertyChanged("Symbol");
                                }
                            }
                            finally
                            {
                                this.IsBusy = false;
                            }
                        }

                        );

                    // Called with true once the success work has been handed to the UI thread,
                    // even when that work drops the response as stale.
                    if (requestCompleted != null)
                        requestCompleted(true);
                }, (e) =>
                   {
                       DispatcherHelper.ExecuteOnUiThread(() =>
                            {
                                try
                                {
                                    if (!String.IsNullOrEmpty(Symbol) && string.Compare(Symbol, symbol) == 0)
                                    {
                                        // If the displayed bars belong to another symbol, the
                                        // failed request was for a new symbol, so the old bars are
                                        // dropped and streaming stops. If they belong to the same
                                        // symbol, the selectors return to CurrentTimeScale. With
                                        // no bars, neither branch runs.
                                        Bars bars = Bars ?? CachedBars;
                                        if (bars != null && bars.Symbol != Symbol)
                                        {
                                            if (CurrentChartState.ShowTaxLots)
                                            {
                                                TaxLots.Clear();
                                                ChartGlyphs.Clear<TLAGlyph>();
                                            }


                                            TimeScale.GetBarDataScale(this.SelectedTimeFrequency, this.CustomFrequency);

                                            //if this is the initial request and initial request failed then update UI

                                            if (Bars != null)
                                            {
                                                // Displayed bars are cleared through the view
                                                // events. Bars that were only cached are simply
                                                // discarded.
                                                Bars = null;
                                                ChartViewInteractions._clearChart.Raise();
                                                ChartViewInteractions._connectChartToHistory.Raise();
                                                ChartViewInteractions._refreshHistory.Raise();
                                            }
                                            else
                                            {
                                                CachedBars = null;
                                            }

                                            StopStreaming();
                                        }
                                        else if (bars != null)
                                        {
                                            this.SelectedTimePeriod = CurrentTimeScale.TimePeriod;
                                            this.SelectedTimeFrequency = CurrentTimeScale.FrequencyScale;
                                            this.CustomFrequency = CurrentTimeScale.CustomFrequency;
                                            // After rolling back, no period button stays checked
                                            // when the restored frequency is not the primary
                                            // alternative for the restored period.
                                            if (!TimeScale.IsPrimaryAlternative(this.SelectedTimePeriod, this.SelectedTimeFrequency))
                                            {
                                                UnselectTimePeriods();
                                            }
                                        }

                                        SetPrimaryFrequencies(this.SelectedTimePeriod, this.SelectedTimeFrequency, GetRequestSymbol());

                                        if (isNewSymbol)
                                        {
                                            RemoveAllRecogniaEventMarkups();
                                        }

                                        // Guarded because SetResult throws if the task has already
                                        // completed.
                                        if (!tcsProcessRecognia.Task.IsCompleted)
                                        {
                                            tcsProcessRecognia.SetResult(false);
                                        }

                                        // Only a HistoricalDataException inner exception supplies
                                        // its own message; every other failure shows the generic
                                        // text.
                                        string errmsg = e.InnerException is HistoricalDataException ? e.InnerException.Message : "Failed to retrieve data.";
                                        ValidationHandler.ValidateRule("Symbol", errmsg, () => false);
                                        RaisePropertyChanged("Symbol");
                                        ErrorMessage = errmsg;
                                        // The message overlay is shown only when no bars remain
                                        // displayed.
                                        IsMessageVisiable = Bars == null;
                                        RequestFailed(e.InnerException, e.Symbol);
                                    }
                                }
                                finally
                                {
                                    this.IsBusy = false;
                                }

                            }
                       );

                       if (requestCompleted != null)
                           requestCompleted(false);
                   });
        }

        /// <summary>
        /// Enabling resets _lastRequest to DateTime.MinValue. This ends the RequestOverContinuous
        /// window, so the next same-symbol request is not dropped.
        /// </summary>
        private void EnableTimeScalePanel(bool enable)
        {
            TimePeriodList.ToList().ForEach(a => a.IsEnabled = enable);
            AdvancedChartOptions.IsFrequencyMenuEnabled = enable;
            AdvancedChartOptions.IsFromDateEnabled = enable;
            AdvancedChartOptions.IsToDateEnabled = enable;
            if (enable)
            {
                _lastRequest = DateTime.MinValue;
            }
        }

        /// <summary>
        /// The sender must be a ListBoxItem; its content text is the sort key. Marking the event
        /// handled stops it from routing further.
        /// </summary>
        private void SortItemKeyDownHandler(object sender, System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Controls.ListBoxItem listBoxItem = (System.Windows.Controls.ListBoxItem)sender;
            SetIndicatorList(listBoxItem.Content.ToString());
            e.Handled = true;
        }

        private double GetChartWidth(string widthName)
        {
            double width = 0;
            // A missing key or unparsable text leaves width at 0, because TryParse sets its out
            // value to 0 on failure. Parsing follows the current culture.
            Double.TryParse(((IDictionary<string, object>)ConfigurationService.GetContainer("Chart")).GetValue<string>(widthName, null), out width);
            return width;
        }

        /// <summary>
        /// Snaps to the selected period's range only when that period's button is checked.
        /// Otherwise the current view is kept. The remaining steps refresh the history, the
        /// trackball, the picker dates, the frequencies and the custom-frequency check.
        /// </summary>
        private void ReRender()
        {
            if (IsHighlighted(SelectedTimePeriod))
            {
                SetDisplayRangeToSelectedTimePeriod();
            }
            ChartViewInteractions._refreshHistory.Raise();
            PositionTrackBallAtStart();
            SetChartDisplayDates(this.StartBar, this.EndBar);
            SetPrimaryFrequencies(this.SelectedTimePeriod, this.SelectedTimeFrequency, Bars == null ? string.Empty : Bars.Symbol);
            ValidateCustomFrequency(CustomFrequency);
        }

        private void SetDisplayRangeToSelectedTimePeriod()
        {
            DateTime end = CurrentTimeScale.EndDate;
            // For scales from Daily upward, the end's time of day is dropped. Intraday scales keep
            // the time. Customized is excluded explicitly, wherever it falls in the ordering.
            if (CurrentTimeScale.FrequencyScale >= FrequencyScaleType.Daily && CurrentTimeScale.FrequencyScale != FrequencyScaleType.Customized)
            {
                end = new DateTime(CurrentTimeScale.EndDate.Year, CurrentTimeScale.EndDate.Month,
                                   CurrentTimeScale.EndDate.Day);
            }
            ChartViewInteractions._setBarSpacingForRange.Raise(new SetBarSpacingEventArgs(CurrentTimeScale.StartDate, end, true));
            // Offset resets to 0 for every period except Select, which keeps the user's own
            // position.
            if (this.SelectedTimePeriod != TimePeriodType.Select)
            {
                Offset = 0;
            }
        }

        private void ReRenderForChartSizeChange()
        {
            // Dates from the pickers win when both are set, and their time parts are kept.
            // Otherwise the selected period's range is used if its button is checked.
            if (ChartStartDate != null && ChartEndDate != null)
            {
                ChartViewInteractions._setBarSpacingForRange.Raise(new SetBarSpacingEventArgs(ChartStartDate.Value, ChartEndDate.Value, true));
            }
            else if (IsHighlighted(SelectedTimePeriod))
            {
                SetDisplayRangeToSelectedTimePeriod();
            }
            ChartViewInteractions._refreshHistory.Raise();
            PositionTrackBallAtStart();
            SetChartDisplayDates(this.StartBar, this.EndBar);
            SetPrimaryFrequencies(this.SelectedTimePeriod, this.SelectedTimeFrequency, Bars == null ? string.Empty : Bars.Symbol);
            ValidateCustomFrequency(CustomFrequency);
        }

        /// <summary>
        /// is the provided time frequency highlighted?
        /// </summary>
        /// <param name="period">the time frequency to evaluate</param>
        /// <returns></returns>
        private bool IsHighlighted(TimePeriodType period)
        {
            // Uses the first entry with that period. It is false when no entry matches or the
            // entry is unchecked.
            TimePeriodInfo periodInfo = TimePeriodList.Where(pi => pi.TimePeriod == period).FirstOrDefault();
            return periodInfo != null && periodInfo.IsChecked;
        }

        /// <summary>
        /// Gets the date to use as the start date when displaying the captions for an indicator value
        /// at point, barIndex.
        /// </summary>
        /// <param name="bar">Index of the bar upon entry, gets updated to stay within range.</param>
        /// <returns>The date to use as the start of the period captions should cover.</returns>
        private DateTime GetIntervalStartDate(int bar)
        {
            // An index past the end is clamped to the last bar. For example, with 50 bars, index
            // 60 reads bar 49.
            bar = bar < this.Bars.Count ? bar : Bars.Count - 1;
            DateTime date = this.Bars.Date[bar];

            // Intraday bars and scales not listed, such as Daily, return the bar's own date.
            // Monthly, quarterly and yearly bars start at their period's first day, moved by
            // NextWorkdDay.
            if (this.Bars.IsIntraday)
                return date;

            switch (this.Bars.Scale)
            {
                case BarScaleType.Weekly:
                    return date.MondayOfWeek();
                case BarScaleType.Monthly:
                    return new DateTime(date.Year, date.Month, 1).NextWorkdDay();
                case BarScaleType.Quarterly:
                    return date.FirstDayOfQuarter().NextWorkdDay();
                case BarScaleType.Yearly:
                    return new DateTime(date.Year, 1, 1).NextWorkdDay();
                default:
                    return date;
            }
        }

        /// <summary>
        /// PeriodFrequencyChangedByUser is set only when SetCustomFrequency actually sent a
        /// request. Invalid, unchanged or mutual-fund cases leave it untouched.
        /// </summary>
        private void OnCustomFrequency()
        {
            LogOmniture("Custom", OmnitureEventType.Track, "frequency");
            if (SetCustomFrequency(CustomFrequency))
            {
                PeriodFrequencyChangedByUser = true;
            }
        }

        #endregion
    }
}
