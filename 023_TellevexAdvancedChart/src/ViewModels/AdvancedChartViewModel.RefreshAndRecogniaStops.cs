/*
 * Takes a completed bar request and turns it into the displayed chart. RequestCompleted adjusts
 * the bars and updates the time scale, then either caches the bars while the chart has no size or
 * hands them to Refresh. Refresh swaps in the new Bars, re-requests comparison and external
 * indicator data, and drives the view through ChartViewInteractions. The remaining members support
 * that flow: symbol and mutual-fund checks, showing and hiding panes, tax lot glyphs, and stop
 * requests whose callbacks move glyph and stop updates onto the UI thread. RestoreSyntheticBars
 * must run while Bars still holds the previous series, before Refresh replaces it.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Tellevex.AdvancedChart.Common;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.AdvancedChart.Events;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.Subjects;
using Tellevex.AdvancedChart.Views;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
using Tellevex.Ralrivik.Commons.Reactive;
using Tellevex.Ralrivik.Commons.Services;
using Tellevex.Ralrivik.Commons.Services.Account;
using Tellevex.Ralrivik.Commons.Services.Omniture;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using Tellevex.Ralrivik.Commons.Services.TLA;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Indicators;
using Tellevex.Ralrivik.Commons.ApplicationFramework;
using Tellevex.WealthLab;

#endregion

namespace Tellevex.AdvancedChart.ViewModels {
    public partial class AdvancedChartViewModel : ViewModelValidationBase, IAdvancedChartViewModel {
        /// <summary>
        /// Entry point once bars for a period and frequency have arrived. The order of steps
        /// matters: the bars are padded and patched before the time scale reads their date span,
        /// and Refresh runs last so it sees the final series.
        /// </summary>
        private void RequestCompleted(TimePeriodType period, FrequencyScaleType frequency, int customFrequency, Bars bars) {
            // Event names can only be updated once security types are loaded; otherwise the update
            // is deferred to the load-completed event with the same bars captured in the handler.
            if (SecurityTypeService.IsSecurityTypeReady) {
                UpdateEventNames(bars);
            } else {
                EventHandler<EventArgs> onLoadSecurityTypeCompleted = (s, e) => UpdateEventNames(bars);
                SecurityTypeService.LoadSecurityTypeCompleted -= onLoadSecurityTypeCompleted;
                SecurityTypeService.LoadSecurityTypeCompleted += onLoadSecurityTypeCompleted;
            }

            // An intraday option series with no bars on a working day gets a single placeholder
            // bar so the chart has something to anchor to.
            if (NeedAddAnEmptyBarForIntradayOption(bars)) {
                var date = DateTime.Now;
                // After the market close no bar is added, but the flag below is still set. Before
                // the open the bar is placed one minute after the open time.
                if (date <= date.MarketCloseTime(false)) {
                    if (date <= date.MarketOpenTime(false)) {
                        date = date.MarketOpenTime(false).AddMinutes(1);
                    }

                    // Seconds and sub-second parts are dropped so the bar sits on a whole minute,
                    // e.g. 10:37:42.5 becomes 10:37:00.
                    date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
                    bars.Add(date, 0, 0, 0, 0, 0);
                }

                _addedAnEmptyBarForOptionIntraday = true;
            }

            AddPaddingForIntraday(bars);
            ChartViewInteractions._unlockEnforcedStartBar.Raise();
            Symbol = bars.Symbol;

            RestoreSyntheticBars(bars);

            SelectedTimePeriod = period;
            SelectedTimeFrequency = frequency;

            if (!TimeScale.IsPrimaryAlternative(period, frequency)) {
                UnselectTimePeriods();
            }

            // The current scale is copied before it is changed so the comparison below can detect
            // any difference. Without the copy, both sides of the comparison would be the same
            // object.
            TimeScale oldTimeScale = new TimeScale();
            oldTimeScale.CopyFrom(CurrentTimeScale);

            CurrentTimeScale.TimePeriod = SelectedTimePeriod;
            CurrentTimeScale.FrequencyScale = frequency;
            CurrentTimeScale.CustomFrequency = customFrequency;

            CurrentTimeScale.SetDateSpan(bars);

            if (oldTimeScale.TimePeriod != CurrentTimeScale.TimePeriod ||
                oldTimeScale.FrequencyScale != CurrentTimeScale.FrequencyScale ||
                oldTimeScale.CustomFrequency != CurrentTimeScale.CustomFrequency ||
                oldTimeScale.StartDate != CurrentTimeScale.StartDate ||
                oldTimeScale.EndDate != CurrentTimeScale.EndDate) {
                // The event is published only when one of the five compared values actually
                // changed.
                PublishChartChangedEvent(ChartChangeType.TimeScaleChanged);
            }

            // With a zero width or height the chart cannot lay out, so the bars are kept in
            // CachedBars and only the preference state string is updated. With a real size the
            // cache is cleared and the bars are rendered at once.
            if (ChartActualHeight == 0 || ChartActualWidth == 0) {
                CachedBars = bars;
                UpdateStateStringInPreference();
            } else {
                CachedBars = null;
                Refresh(bars);
            }

            ChartCursor = Cursors.Arrow;
            EnableTimeScalePanel(true);
        }

        /// <summary>
        /// True only for an intraday option series with zero bars, and only when today equals the
        /// date LatestWorkDay returns for today.
        /// </summary>
        private static bool NeedAddAnEmptyBarForIntradayOption(Bars bars) {
            return bars.IsIntraday && bars.Symbol.IsOption() && bars.Count <= 0 &&
                DateTime.Today.LatestWorkDay().Date == DateTime.Today;
        }

        /// <summary>
        /// Replaces the displayed series and re-renders. A null or empty series leaves Bars null,
        /// which skips every later step that needs data.
        /// </summary>
        private void Refresh(Bars bars) {
            ChartViewInteractions._unlockEnforcedStartBar.Raise();

            var oldBars = Bars;
            // Number of bars visible before the swap. StartBar -1 means nothing was shown, giving
            // 0; StartBar 10 and EndBar 59 give 50.
            var oldBarCount = StartBar == -1 ? 0 : EndBar - StartBar + 1;
            if (bars == null || bars.Count == 0) {
                Bars = null;
            } else {
                // Old comparison and external indicator data is cleared before Bars is replaced,
                // and new requests are made after, so those helpers request data for the new
                // series.
                if (ComparisonIndicatorHelper != null) {
                    ComparisonIndicatorHelper.ClearData();
                }

                ClearExternlaIndicatorData();

                Bars = bars;

                RequestDataForComparisons();
                RequestDataForExternalIndicator();
            }

            ReRender();

            // When no highlighted time period is selected and fewer bars arrive than were visible,
            // the bar spacing is stretched over the first-to-last date range. For example, 50 bars
            // were visible and 30 arrive. The same happens when nothing was shown and the chart is
            // wider than BarSpacing times the bar count.
            if (!IsHighlighted(SelectedTimePeriod) && Bars != null && Bars.CountActual > 0) {
                if (!Bars.IsIntraday || !Bars.Symbol.IsOption()) {
                    // If the new data is smaller than the old data, then try to stretch the bar spacing
                    //      so the chart is filling up the screen as much as possible
                    if (oldBars != null && oldBarCount > Bars.CountActual ||
                        oldBars == null && ChartActualWidth > BarSpacing * Bars.CountActual) {
                        var firstDate = Bars.Date[0];
                        var lastDate = Bars.Date[Bars.CountActual - 1];

                        ChartViewInteractions._setBarSpacingForRange.Raise(new SetBarSpacingEventArgs(firstDate, lastDate, true));
                    }
                }
            }

            // If the start bar now lies past the last actual bar, Offset becomes the gap between
            // Count and CountActual, e.g. 110 and 100 give 10. Intraday options are left as they
            // are.
            if (Bars != null && Bars.CountActual > 0 && StartBar >= Bars.CountActual) {
                if (!Bars.IsIntraday || !Bars.Symbol.IsOption()) {
                    Offset = Bars.Count - Bars.CountActual;
                }
            }

            ChartCursor = Cursors.Arrow;
            ChartViewInteractions._connectChartToHistory.Raise();
            ChartViewInteractions._regenerateChart.Raise();
            ChartViewInteractions._refreshHistory.Raise();

            // Runs after the interactions so StartBar and EndBar reflect the regenerated chart.
            CaptureDateRange();
            SetChartDisplayDates(StartBar, EndBar);

            if (Bars != null) {
                // Custom frequency is turned off for mutual funds, which only accept daily or
                // coarser frequencies.
                EnableCustomFrequency(!Bars.Symbol.IsMutualFund());
                SymbolSwitch(Bars.Symbol);
            }
        }

        /// <summary>
        /// The default mutual-fund chart style is applied only on a switch from a non-fund symbol
        /// to a fund. Moving between two funds keeps the user's current style.
        /// </summary>
        private void SymbolSwitch(string newSymbol) {
            if (newSymbol.IsMutualFund() && !_lastSymbol.IsMutualFund()) {
                ChartSettings.ChartStyleName = ChartStylesModelCollection.DefaultMutualFundChartStyleName;
            }

            _lastSymbol = newSymbol;
        }

        /// <summary>
        /// Clears data on every indicator whose helper is an ExternalSymbolIndicatorHelper; all
        /// other descriptors are skipped.
        /// </summary>
        private void ClearExternlaIndicatorData() {
            foreach (var descriptor in Indicators.Descriptors
                      .Where(item => item.Helper != null && (item.Helper as ExternalSymbolIndicatorHelper) != null)) {
                (descriptor.Helper as ExternalSymbolIndicatorHelper).ClearData();
            }
        }

        /// <summary>
        /// ToList takes a snapshot of the comparison list, so the loop runs over a fixed set even
        /// if a request changes the list.
        /// </summary>
        private void RequestDataForComparisons() {
            Indicators.ComparisonList.ToList().ForEach(desc => {
                var compHelper = desc.Helper as ComparisonIndicatorHelperBase;
                compHelper.MakeRequest(desc);
            });
        }

        /// <summary>
        /// Asks each external-symbol helper to fetch data for its descriptor, using the same filter
        /// as the clearing method above.
        /// </summary>
        private void RequestDataForExternalIndicator() {
            foreach (var descriptor in Indicators.Descriptors
                      .Where(item => item.Helper != null && (item.Helper as ExternalSymbolIndicatorHelper) != null)) {
                (descriptor.Helper as ExternalSymbolIndicatorHelper).MakeRequest(descriptor);
            }
        }

        /// <summary>
        /// Synthetic bars carry over only when both the old and the new series are non-intraday.
        /// Bars here is still the previous series.
        /// </summary>
        private void RestoreSyntheticBars(Bars newBars) {
            if (Bars != null && !Bars.IsIntraday && !newBars.IsIntraday) {
                newBars.SyntheticBars = Bars.SyntheticBars;
            }
        }

        /// <summary>
        /// Moves a weekend date to a weekday. A Saturday goes forward two days to Monday, unless
        /// that Monday is still in the future, in which case it goes back one day to Friday. A
        /// Sunday goes forward one day, or back two days to Friday. Parsing uses Convert.ToDateTime
        /// with the current culture.
        /// </summary>
        private static string CheckDateEnterIsWeekend(string date) {
            DateTime enteredDate = Convert.ToDateTime(date);
            if (enteredDate.DayOfWeek == DayOfWeek.Saturday) {
                if (enteredDate.AddDays(2) > DateTime.Now)
                    enteredDate = enteredDate.AddDays(-1);
                else
                    enteredDate = enteredDate.AddDays(2);
            } else if (enteredDate.DayOfWeek == DayOfWeek.Sunday) {
                if (enteredDate.AddDays(1) > DateTime.Now)
                    enteredDate = enteredDate.AddDays(-2);
                else
                    enteredDate = enteredDate.AddDays(1);
            }
            // The output is always formatted as month/day/year, whatever the input format was.
            return enteredDate.ToString("MM/dd/yyyy");
        }

        private void InvokeSymbolPopup(IEnumerable<SymbolInfo> symbols) {
            // The popup is created once and then reused. Each call only replaces the list box
            // items with the given symbols.
            if (_symbolPopup == null) {
                _symbolPopup = new Popup {Child = new SymbolPopup(this)};
            }

            var popup = _symbolPopup.Child as SymbolPopup;
            popup.lbSymbol.Items.Clear();
            foreach (var item in symbols) {
                popup.lbSymbol.Items.Add(item);
            }
        }

        private void CaptureDateRange() {
            // To avoid index overflow
            if (Bars == null || StartBar >= Bars.Count || StartBar < 0 || EndBar >= Bars.Count || EndBar < 0) return;

            // Saves the dates of the visible range so it can be reused after later changes.
            _chartStartDate = Bars.Date[StartBar];
            _chartEndDate = Bars.Date[EndBar];
        }

        /// <summary>
        /// Each bar added by streaming refreshes the history view.
        /// </summary>
        private void ChartStreamingBarAdded(object sender, EventArgs e) {
            ChartViewInteractions._refreshHistory.Raise();
        }

        /// <summary>
        /// Unchecks every period button and sets the Select period. The header property is raised
        /// so its binding refreshes.
        /// </summary>
        private void UnselectTimePeriods() {
            TimePeriodList.ToList().ForEach(a => a.IsChecked = false);
            SelectedTimePeriod = TimePeriodType.Select;
            RaisePropertyChanged("TimePeriodHeader");
        }

        private void PositionTrackBallAtStart() {
            if (Bars != null) {
                // Puts the trackball on the last actual bar, at index CountActual - 1.
                TrackBallBar = Bars.CountActual - 1;
            }
        }

        private void CheckTimePeriodAndFrequency(string newSymbol) {
            // A mutual fund with an intraday frequency is reset to one year of daily bars.
            if (newSymbol.IsMutualFund() && !CanBeUsedForMutualFund(SelectedTimeFrequency)) {
                SelectedTimePeriod = TimePeriodType.OneYear;
                SelectedTimeFrequency = FrequencyScaleType.Daily;
            }
        }

        /// <summary>
        /// This relies on enum order: every frequency below Daily, plus the custom one (a number of
        /// minutes, so custom minutes and hours alike), is intraday and not allowed for mutual funds.
        /// </summary>
        private static bool CanBeUsedForMutualFund(FrequencyScaleType frequency) {
            if (frequency < FrequencyScaleType.Daily || frequency == FrequencyScaleType.Customized)
                return false;

            return true;
        }

        /// <summary>
        /// Collapses every pane that is neither the price pane nor the volume pane. Each pane's row
        /// height is first saved under its Monikor so ShowVolumeIndicatorPanes can restore it.
        /// </summary>
        private void HideVolumeIndicatorPanes() {
            ChartSettings.ShowVolume = false;
            if (ChartPanes != null) {
                foreach (var cp in ChartPanes) {
                    if (!cp.IsPricePane && !cp.IsVolumePane) {
                        _oldPaneHeights[cp.Monikor] = cp.ParentRowDef.Height;
                        cp.Visibility = Visibility.Collapsed;
                        cp.ParentRowDef.Height = new GridLength(0);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the heights saved by HideVolumeIndicatorPanes, so that method must already have
        /// run for the same panes.
        /// </summary>
        private void ShowVolumeIndicatorPanes() {
            ChartSettings.ShowVolume = true;
            if (ChartPanes != null) {
                foreach (var cp in ChartPanes) {
                    if (!cp.IsPricePane && !cp.IsVolumePane) {
                        cp.Visibility = Visibility.Visible;
                        cp.ParentRowDef.Height = _oldPaneHeights[cp.Monikor];
                    }
                }
            }
        }

        /// <summary>
        /// Publishes a record subject through the subscription service only when one exists. The
        /// URL and channel are read from the "Chart" configuration container.
        /// </summary>
        private void LogOmniture(string description, OmnitureEventType omnitureEvent, string module) {
            if (SubjectSubscriptionService != null) {
                SubjectSubscriptionService.Publish(new OmnitureSubject {
                    OmnitureRecord = new OmnitureRecord {
                        Url = ConfigurationService.GetContainer("Chart").GetValue<string>("omniture"),
                        Page = "SOLVENOR_Chart",
                        Module = module,
                        Event = omnitureEvent,
                        Description = description,
                        Channel = ConfigurationService.GetContainer("Chart").GetValue<string>("applicationName")
                    }
                });
            }
        }

        private void ShowHideTLAGlyphs() {
            // Records whether tax lot glyphs were present before clearing. Removing them alone
            // still needs a redraw.
            bool refresh = ChartGlyphs.ChartGlyphs.Where(glyph => glyph is TLAGlyph).Count() > 0;
            ChartGlyphs.Clear<TLAGlyph>();
            if (CurrentChartState.ShowTaxLots) {
                var glyphs = new List<ChartGlyph>();
                TaxLots.ForEach(lot => {
                    // If the TaxLotStatus is closed then we use the Close Date for the Tax Dot, otherwise we use the Acquisition Date.
                    DateTime date = lot.Status == TaxLotStatus.Closed ? lot.ClosedDate : lot.AcquisitionDate;
                    glyphs.Add(new TLAGlyph(lot) {
                        Location = new GlyphLocation(date, YCoordinateType.LowHigh) {
                            PreferredYOffset = -20
                        }
                    });
                    // Any glyph that is added also forces a redraw. If no glyph existed before and
                    // none is added, the chart is not regenerated.
                    refresh = true;
                });

                ChartGlyphs.AddRange(glyphs);
            }

            if (refresh) {
                ChartViewInteractions._regenerateChart.Raise();
            }
        }

        /// <summary>
        /// Requires the services, actual bars, a CUSIP, and at least one tradable account, and the
        /// feature must be enabled. If any of these is missing, no request is made.
        /// </summary>
        private bool CanRequestTLAData(Bars bars) {
            if (TLAService == null || ConfigurationService == null || bars == null || bars.CountActual <= 0
                || string.IsNullOrWhiteSpace(bars.CUSIP) || UserInfo == null || UserInfo.Accounts == null
                || !UserInfo.Accounts.Any(account => account.Tradable) || !_isTLAEnabled) return false;

            return true;
        }

        private void RequestTLAData(Bars bars) {
            if (!CanRequestTLAData(bars)) return;

            // The request range runs from the first to the last actual bar, reduced to dates only.
            DateTime startDate = bars.Date[0].Date;
            DateTime endDate = bars.Date[bars.CountActual - 1].Date;

            TLAService.GetTLAData(
                new TLARequest {
                    Accounts = UserInfo.Accounts.Where(account => account.Tradable).Select(account => account.Number).ToList(),
                    StartDate = startDate,
                    EndDate = endDate,
                    SecurityType = TLASecurityType.Sec,
                    SecurityId = bars.CUSIP,
                    ProductId = ConfigurationService.GetContainer("Chart").GetValue<string>("productId"),
                    EndPoint = ConfigurationService.GetContainer("Chart").GetValue<string>("taxLotURL")
                },
                taxLots => {
                    // The lots from the response replace the current list. The glyphs are then
                    // rebuilt on the UI thread.
                    TaxLots.Clear();
                    taxLots.ForEach((TaxLot lot) => TaxLots.Add(lot));

                    DispatcherHelper.ExecuteOnUiThread(() => ShowHideTLAGlyphs());
                },
                error => {
                    DispatcherHelper.ExecuteOnUiThread(() => {
                        // A failure is shown to the user as a message box on the UI thread.
                        ChartViewInteractions.ShowMessageBox.Raise(new MessageBoxEventArgs("ERROR", string.Format("TLA Error: {0}", error.Message),
                                                                 MessageBoxButtons.OK, MessageBoxIcon.Error));
                    });
                });
        }

        /// <summary>
        /// Existing stops are always cleared first. Every path ends by regenerating the chart, so
        /// stale stops disappear even when no request is made.
        /// </summary>
        private void RequestRecogniaStops(string symbol, FrequencyScaleType frequency, int customFrequency) {
            RecogniaTrendLines.RecogniaStops.Clear();
            if (CurrentChartState.RecogniaPreference.ShowStops && IsFrequencySupportedForStops(frequency, customFrequency) &&
                RecogniaDataProvider != null && ConfigurationService != null && !string.IsNullOrWhiteSpace(symbol)) {
                // ConvertToStopPricePeriod throws for other frequencies, but the guard above
                // admits only the same three: Daily, Weekly and Monthly.
                RecogniaDataProvider.GetStops(symbol, GetExchangeSymbol(symbol), ConvertToStopPricePeriod(frequency, customFrequency),
                                              stops => DispatcherHelper.ExecuteOnUiThread(() => {
                                                  // The preference and the current
                                                  // SelectedTimeFrequency are checked again, because
                                                  // either may change while the request is pending.
                                                  // Late results are then dropped but the chart is
                                                  // still redrawn.
                                                  if (CurrentChartState.RecogniaPreference.ShowStops &&
                                                      IsFrequencySupportedForStops(SelectedTimeFrequency, customFrequency)) {
                                                      stops.ForEach(stop => { RecogniaTrendLines.RecogniaStops.Add(stop); });
                                                  }

                                                  ChartViewInteractions._regenerateChart.Raise();
                                              }),
                                              error => DispatcherHelper.ExecuteOnUiThread(() => {
                                                  ChartViewInteractions._regenerateChart.Raise();
                                              }));
            } else {
                DispatcherHelper.ExecuteOnUiThread(() => { ChartViewInteractions._regenerateChart.Raise(); });
            }
        }

        /// <summary>
        /// The exchange comes from the first technical event, or else from the first anticipated
        /// event, and only if that event's symbol matches regardless of case. In every other case
        /// the fixed default is kept.
        /// </summary>
        private string GetExchangeSymbol(string symbol) {
            var exchangeSymbol = "US";
            if (RecogniaTechnicalEvents.Count > 0) {
                var instrument = RecogniaTechnicalEvents[0].RecogniaEvent.Instrument;
                // When technical events exist but the symbol does not match, the anticipated
                // events are not consulted.
                if (string.Compare(symbol, instrument.Symbol, StringComparison.CurrentCultureIgnoreCase) == 0) {
                    exchangeSymbol = instrument.ExchangeSymbol;
                }
            } else if (RecogniaAnticipatedEvents.Count > 0) {
                var instrument = RecogniaAnticipatedEvents[0].RecogniaEvent.Instrument;
                if (string.Compare(symbol, instrument.Symbol, StringComparison.CurrentCultureIgnoreCase) == 0) {
                    exchangeSymbol = instrument.ExchangeSymbol;
                }
            }

            return exchangeSymbol;
        }

        /// <summary>
        /// Accepts Daily, Weekly and Monthly. This must stay in step with ConvertToStopPricePeriod,
        /// which throws for anything else.
        /// </summary>
        private bool IsFrequencySupportedForStops(FrequencyScaleType frequency, int customFrequency) {
            switch (frequency) {
                case AdvancedChart.Common.Enums.FrequencyScaleType.Daily:
                case AdvancedChart.Common.Enums.FrequencyScaleType.Weekly:
                case AdvancedChart.Common.Enums.FrequencyScaleType.Monthly:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Admits the same three frequencies that ConvertToSupportResistancePricePeriod can map.
        /// </summary>
        private bool IsFrequencySupportedForSupportResistance(FrequencyScaleType frequency, int customFrequency) {
            switch (frequency) {
                case FrequencyScaleType.Daily:
                case FrequencyScaleType.Weekly:
                case FrequencyScaleType.Monthly:
                    return true;
                default:
                    return false;
            }
        }

        private bool IsFrequencySupportedForRecogniaEvent(FrequencyScaleType frequency) {
            // Unlike the stop and support/resistance checks, Monthly is not accepted here.
            if (frequency == FrequencyScaleType.Daily || frequency == FrequencyScaleType.Weekly)
                return true;

            return false;
        }

        /// <summary>
        /// Maps a chart frequency to a stop period. It throws ArgumentOutOfRangeException for every
        /// frequency outside Daily, Weekly and Monthly.
        /// </summary>
        private RecogniaStopPricePeriod ConvertToStopPricePeriod(FrequencyScaleType frequency, int customFrequency) {
            switch (frequency) {
                case FrequencyScaleType.Daily:
                    return RecogniaStopPricePeriod.Daily;
                case FrequencyScaleType.Weekly:
                    return RecogniaStopPricePeriod.Weekly;
                case FrequencyScaleType.Monthly:
                    return RecogniaStopPricePeriod.Monthly;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private RecogniaSupportResistancePricePeriod ConvertToSupportResistancePricePeriod(FrequencyScaleType frequency,
                                                                                           int customFrequency) {
            switch (frequency) {
                case FrequencyScaleType.Daily:
                    return RecogniaSupportResistancePricePeriod.Daily;
                case FrequencyScaleType.Weekly:
                    return RecogniaSupportResistancePricePeriod.Weekly;
                case FrequencyScaleType.Monthly:
                    return RecogniaSupportResistancePricePeriod.Monthly;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The previous symbol comes from the first technical event, or else from the first
        /// anticipated event. With neither list populated the comparison is made against an empty
        /// string.
        /// </summary>
        private bool NeedRequestRecogniaData(string symbol) {
            string oldSymbol = string.Empty;

            if (RecogniaTechnicalEvents.Count > 0)
                oldSymbol = RecogniaTechnicalEvents[0].RecogniaEvent.Instrument.Symbol;
            else if (RecogniaAnticipatedEvents.Count > 0)
                oldSymbol = RecogniaAnticipatedEvents[0].RecogniaEvent.Instrument.Symbol;

            // A request is needed only while the analysis panel is open and the symbol differs
            // from the one already loaded, ignoring case.
            if (IsTechnicalAnalysisOpened && string.Compare(symbol, oldSymbol, StringComparison.CurrentCultureIgnoreCase) != 0)
                return true;

            return false;
        }
    }
}
