/*
 * Applies a saved chart preference to the live chart and writes the chart's current state back
 * into that preference. ApplyPreference copies a preference into CurrentChartState with the change
 * handlers detached. It then rebuilds drawing objects and indicators from their persisted strings,
 * reconciles the time period and frequency, and adds or clears the Recognia stop and
 * support/resistance glyphs. Finally it either issues a new data request or refreshes the existing
 * view. UpdatePreferenceIndicatorString and UpdatePreferenceDrawingObjects do the reverse,
 * serializing the chart into CurrentChartState. The public methods scroll the visible range,
 * accept externally pushed bars, export prices and indicator values, manage comparisons and
 * indicators, and bound the price axis, while OnImportsSatisfied and Dispose open and close the
 * tooltip subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Tellevex.AdvancedChart.Common;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Enums;
using Tellevex.AdvancedChart.Events;
using Tellevex.AdvancedChart.Extensions;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.Subjects;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Composition.Attributes;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Chart;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.AdvancedChart.Common.ExportModels;
using Tellevex.AdvancedChart.Common.Extensions;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Tellevex.Ralrivik.Commons.Recognia.Interfaces;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Extensions;

namespace Tellevex.AdvancedChart.ViewModels
{
    public partial class AdvancedChartViewModel : ViewModelValidationBase, IAdvancedChartViewModel, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Ends the live stream for one compared symbol; nothing happens when there is no streaming
        /// provider, the symbol is blank, or the symbol is not being streamed.
        /// </summary>
        private void StopStreamingForComparison(string symbol)
        {
            if (StreamingDataProvder != null && !string.IsNullOrWhiteSpace(symbol))
            {
                if (_streamingSymbols.Contains(symbol))
                {
                    _streamingSymbols.Remove(symbol);
                    // After one removal the symbol is checked again, so if the collection allows
                    // it to be held more than once the subscription stays open until the last
                    // entry is removed. The dictionary entry is removed before Dispose is called,
                    // so a failing Dispose cannot leave a disposed subscription registered.
                    if (!_streamingSymbols.Contains(symbol) && _streamingSubscriptions.ContainsKey(symbol))
                    {
                        var subscription = _streamingSubscriptions[symbol];
                        _streamingSubscriptions.Remove(symbol);
                        if (subscription != null)
                        {
                            subscription.Dispose();
                        }
                    }
                }
            }
        }

        private void ApplyIndicatorsPreference(Preference preference)
        {
            // Indicators are read from the preference's IndicatorsStr, the same ~-delimited text
            // that UpdatePreferenceIndicatorString produces.
            ApplyIndicators(preference.IndicatorsStr);
        }

        private void ApplyIndicators(string indicators)
        {
            //Clear out Recognia Pattern markup
            RecogniaTechnicalEvents.ForEach(evt => evt.IsAddedToChart = false);
            // Every Recognia event is unflagged first because the indicator descriptors that drew
            // them are about to be removed.
            RecogniaAnticipatedEvents.ForEach(evt => evt.IsAddedToChart = false);

            // Each plot is removed through its own helper before the collection is cleared, so the
            // chart does not keep drawings whose descriptors are gone.
            Indicators.Descriptors.ForEach(des => des.Helper.RemovePlot(des));
            Indicators.Descriptors.Clear();

            if (!string.IsNullOrEmpty(indicators))
            {
                try
                {
                    // A string that fails to restore is ignored, which leaves the chart with
                    // whatever descriptors were restored before the failure, or with none.
                    Indicators.Restore(indicators);
                }
                catch (Exception)
                { 
                }
            }
            // Restored Recognia event descriptors do not carry the current Recognia preference or
            // trend lines, so both are attached here after the restore.
            foreach (var descriptor in Indicators.Descriptors.OfType<RecogniaEventsDescriptor>())
            {
                descriptor.RecogniaPreference = CurrentChartState.RecogniaPreference;
                descriptor.RecogniaTrendLines = RecogniaTrendLines;
            }
            // Keeps the price axis consistent with comparison mode. With a comparison active,
            // AbsoluteValue or Percent becomes IndexedToFirstVisible. Without one,
            // IndexedToFirstVisible or DualAxis falls back to AbsoluteValue. Other modes are left
            // as they are.
            if (IsComparisonActive)
            {
                if (ChartSettings.PricingAxis == ScaleModeType.AbsoluteValue || ChartSettings.PricingAxis == ScaleModeType.Percent)
                {
                    ChartSettings.PricingAxis = ScaleModeType.IndexedToFirstVisible;
                }
                IsDualAxisComparisonChecked = ChartSettings.PricingAxis == ScaleModeType.DualAxis;
            }
            else
            {
                if (ChartSettings.PricingAxis == ScaleModeType.IndexedToFirstVisible || ChartSettings.PricingAxis == ScaleModeType.DualAxis)
                {
                    ChartSettings.PricingAxis = ScaleModeType.AbsoluteValue;
                }
                IsDualAxisComparisonChecked = false;
            }
            // Once technical analysis shows as open, the never-opened flag is cleared for good;
            // nothing here sets it back.
            if (_technicalAnalysisNeverOpened && IsTechnicalAnalysisOpened)
            {
                _technicalAnalysisNeverOpened = false;
            }
            // The change notices and command re-evaluation come before RefreshView, so bindings
            // and command states already match the new indicators and axis mode when the view
            // redraws.
            RaisePropertyChanged("IsComparisonActive");
            ChangePriceAxisCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged("IsTechnicalAnalysisOpened");
            RestoreTechnicalAnalysisCommand.RaiseCanExecuteChanged();

            RefreshView();
        }

        private void ApplyDrawingObjectsPreference(Preference preference)
        {
            if (DrawingObjects != null)
            {
                // The current drawing objects are always cleared, so an empty or unreadable
                // DrawingObjects string in the preference leaves the chart with none.
                DrawingObjects.Clear();
                if (!string.IsNullOrEmpty(preference.DrawingObjects))
                {
                    try
                    {
                        DrawingObjects.Restore(preference.DrawingObjects);
                    }
                    catch (Exception)
                    { }
                }

                // The chart is regenerated even when nothing was restored, so cleared drawings
                // disappear from the view.
                ChartViewInteractions._regenerateChart.Raise();
            }
        }

        /// <summary>
        /// Serializes the plotted indicators into CurrentChartState.IndicatorsStr. Recognia markup
        /// descriptors, and any descriptor that a markup lists among its indicators, are left out.
        /// </summary>
        internal void UpdatePreferenceIndicatorString()
        {
            var recogniaMarkups = Indicators.Descriptors.OfType<RecogniaEventMarkupDescriptor>();
            IEnumerable<IndicatorDescriptor> nonMarkupIndicators =
                Indicators.Descriptors.Where(desc => !(desc.Helper is RecogniaEventMarkupHelper));

            var builder = new StringBuilder();
            // Example: with descriptors A, B and a markup M that references B, only A is written,
            // giving A's persisted text followed by a single ~. Each written entry gets a trailing
            // ~, including the last one.
            foreach (var desc in nonMarkupIndicators)
            {
                if (!IsReferencedByRecogniaEventMarkup(desc, recogniaMarkups))
                {
                    builder.Append(desc.Helper.Persist(desc.Parameters, desc.UniqueID));
                    builder.Append("~"); // WL stores everything on a single line delimited by ~
                }
            }
            CurrentChartState.IndicatorsStr = builder.ToString();
        }

        /// <summary>
        /// Linear search across all markups: true as soon as any markup's Indicators list contains
        /// this descriptor, false for an empty markup sequence.
        /// </summary>
        private bool IsReferencedByRecogniaEventMarkup(IndicatorDescriptor desc, IEnumerable<RecogniaEventMarkupDescriptor> markups)
        {
            foreach (var m in markups)
            {
                if (m.Indicators.Contains(desc))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A missing drawing-object collection is stored as an empty string rather than null, so
        /// the preference always holds a string.
        /// </summary>
        internal void UpdatePreferenceDrawingObjects()
        {
            if (DrawingObjects == null)
            {
                CurrentChartState.DrawingObjects = string.Empty;
            }
            else
            {
                CurrentChartState.DrawingObjects = DrawingObjects.Persist();
            }
        }

        public Preference CurrentChartState
        {
            get { return _currentChartState; }
        }

        public IAdvancedChartVisibility Visibilities
        {
            get
            {
                return AdvancedChartOptions.Visibilities;
            }
        }

        /// <summary>
        /// Undefined values, such as an integer cast to the enum, are silently ignored and the
        /// current period stays in place.
        /// </summary>
        public TimePeriodType TimePeriod
        {
            get
            {
                return SelectedTimePeriod;
            }
            set
            {
                if (Enum.IsDefined(typeof(TimePeriodType), value))
                {
                    SetTimePeriod(value);
                }
            }
        }

        /// <summary>
        /// As with TimePeriod, values outside the enum's defined members are dropped without an
        /// error.
        /// </summary>
        public FrequencyScaleType TimeFrequency
        {
            get
            {
                return SelectedTimeFrequency;
            }
            set
            {
                if (Enum.IsDefined(typeof(FrequencyScaleType), value))
                {
                    SetTimeFrequency(value);
                }
            }
        }

        public int CustomIntraday
        {
            get
            {
                return CustomFrequency;
            }
            set
            {
                SetCustomFrequency(value);
            }
        }

        public ChartSettings ChartSettings
        {
            get
            {
                return _currentChartState.ChartSettings;
            }
        }

        public string Symbol
        {
            get
            {
                return _symbol;
            }
            // The setter is private; SetSourceBars uses this property so listeners get a Symbol
            // change notice.
            private set
            {
                _symbol = value;
                RaisePropertyChanged("Symbol");
            }
        }

        /// <summary>
        /// The getter reflects the settings flag, but the setter only acts while a comparison is
        /// active: true selects DualAxis and false selects IndexedToFirstVisible. Without a
        /// comparison the assignment is ignored.
        /// </summary>
        public bool DualAxisComparison
        {
            get
            {
                return ChartSettings.IsDualAxisChecked;
            }
            set
            {
                if (IsComparisonActive)
                {
                    ChartSettings.PricingAxis = value ? ScaleModeType.DualAxis : ScaleModeType.IndexedToFirstVisible;
                }
            }
        }

        public bool IsDistributions
        {
            get
            {
                return _isDistributions;
            }
            set
            {
                if (_isDistributions != value)
                {
                    _isDistributions = value;
                    RaisePropertyChanged("IsDistributions");
                }
            }
        }

        public bool IsDualAxisComparisonChecked
        {
            get
            {
                return _isDualAxisComparisonChecked;
            }
            set
            {
                if (_isDualAxisComparisonChecked != value)
                {
                    _isDualAxisComparisonChecked = value;
                    RaisePropertyChanged("IsDualAxisComparisonChecked");
                }
            }
        }

        /// <summary>
        /// Gets the used Chart Glyphs
        /// </summary>
        public ChartGlyphManager ChartGlyphs { get; internal set; }

        /// <summary>
        /// Reads and writes go to the shared expanded-state object; the value is written only when
        /// it differs.
        /// </summary>
        public bool IsChartMiniature
        {
            get { return ChartViewExpandedState.IsChartMiniature; }
            set
            {
                if (ChartViewExpandedState.IsChartMiniature != value)
                {
                    ChartViewExpandedState.IsChartMiniature = value;
                }
            }
        }

        public DelegateCommand<string> ChangeChartStyleCommand 
        { get; private set; }

        public DelegateCommand RestoreSettingsCommand 
        { get; private set; }

        public DelegateCommand<string> ChangePriceAxisCommand
        { get; private set; }

        public DelegateCommand RestoreTechnicalAnalysisCommand
        { get; private set; }

        #region Public Methods


        /// <summary>
        /// Center the chart at the specified bar.
        /// </summary>
        /// <param name="bar">The bar to center on.</param>
        public void ScrollToCenter(int bar)
        {
            // Bars, StartBar and EndBar are read once into locals so the checks and arithmetic
            // below all use the same snapshot.
            var bars = Bars;
            var startBar = StartBar;
            var endBar = EndBar;

            if (bars == null || bar < 0 || bar >= bars.Count || startBar == -1 || endBar == -1)
            { return; }

            // The width of the current visible window is kept, and only its position moves.
            int range = endBar - startBar + 1;
            if (range <= 0 || range > bars.Count)
            { return; }

            // Example: 100 bars with StartBar 10 and EndBar 29 give range 20. Centering on bar 50
            // gives startRange 40 and endRange 59. With an odd range of 21, both sides get 10
            // bars.
            int startRange = (bar - range / 2);
            int endRange = bar + (range - range / 2 - 1);

            // The window is clamped at the edges without shrinking. Centering on bar 5 with range
            // 20 gives 0 to 19, and centering on bar 95 with 100 bars gives 80 to 99.
            if (startRange < 0)
            {
                endRange = range - 1;
                startRange = 0;
            }
            else if (endRange >= bars.Count)
            {
                startRange = bars.Count - range;
                endRange = bars.Count - 1;
            }

            //If the new bar doesn't move the data, don't go any further.
            if (endRange == EndBar && startRange == StartBar)
            { return; }



            // Setting the period to Select marks the chart as showing a custom span, not a preset
            // period.
            SelectedTimePeriod = TimePeriodType.Select;
            CurrentTimeScale.SetDateSpan(bars.Date[startRange], bars.Date[endRange]);
            // The time scale span, the bar spacing and the stored start/end dates are updated
            // first. The chart is then reconnected to history, regenerated and the history
            // refreshed, in that order.
            ChartViewInteractions._setBarSpacingForRange.Raise(
                new SetBarSpacingEventArgs(CurrentTimeScale.StartDate, CurrentTimeScale.EndDate, true));

            _chartStartDate = bars.Date[startRange];
            _chartEndDate = bars.Date[endRange];
            ChartViewInteractions._connectChartToHistory.Raise();
            ChartViewInteractions._regenerateChart.Raise();
            ChartViewInteractions._refreshHistory.Raise();
        }

        /// <summary>
        /// Center the chart at the provided date, this will be in line 
        /// with the nearest date in the series.
        /// </summary>
        /// <param name="dt">Datetime to move the chart to</param>
        public void ScrollToCenter(DateTime dt)
        {
            var bs = Bars;
            if (bs == null)
            { return; }

            // A result of -1 means the date could not be mapped to a bar, and the chart is left
            // where it is.
            int index = bs.ConvertDateToBar(dt);
            if (index != -1)
            {
                ScrollToCenter(index);
            }
        }

        /// <summary>
        /// Sets the source bar object manually. This should be used when source bars are pushed from an external source.
        /// </summary>
        /// <param name="bars">The bars.</param>
        public void SetSourceBars(Bars bars)
        {

            // Pushing the same Bars reference again does nothing, which stops repeated pushes from
            // triggering new requests.
            if (BarsDataProvider == null || BarsDataProvider.PreferredBars == bars)
            {
                return;
            }

            BarsDataProvider.PreferredBars = bars;
            if (bars == null)
            {
                // A null push clears the chart and writes the symbol's backing field directly, so
                // no Symbol change notice is raised on this path.
                Bars = null;
                _symbol = string.Empty;

                ChartViewInteractions._clearChart.Raise();
                ChartViewInteractions._connectChartToHistory.Raise();
                ChartViewInteractions._refreshHistory.Raise();

                return;
            }

            // The default period is chosen from the bar frequency. Weekly and monthly bars map to
            // TwoDays, and every frequency not listed maps to Today. Fifteen-minute bars show the
            // last trading day, which is what Today covers.
            var timeScale = TimeScale.FromBarDataScale(bars.DataScale);

            switch (timeScale.FrequencyScale)
            {
                case FrequencyScaleType.FiveMinute:
                case FrequencyScaleType.TenMinute:
                    SelectedTimePeriod = TimePeriodType.Today;
                    break;
                case FrequencyScaleType.FifteenMinute:
                    SelectedTimePeriod = TimePeriodType.Today;
                    break;
                case FrequencyScaleType.Weekly:
                case FrequencyScaleType.Monthly:
                    SelectedTimePeriod = TimePeriodType.TwoDay;
                    break;
                default:
                    SelectedTimePeriod = TimePeriodType.Today;
                    break;
            }

            // The frequency comes from the bars' own data scale, and the request uses the pushed
            // symbol with the chosen period, the frequency, the current custom frequency and the
            // extended-hours setting.
            SelectedTimeFrequency = timeScale.FrequencyScale;
            Symbol = bars.Symbol;
            MakeRequest(bars.Symbol, SelectedTimePeriod, SelectedTimeFrequency, CustomFrequency, ChartSettings.ShowExtendedHours);
        }

        /// <summary>
        /// Refreshes the current chart
        /// </summary>
        public void Refresh()
        {
            // Refresh re-requests data for the current chart rather than only redrawing what is
            // already loaded.
            RequestData();
        }

        public void RequestData(string symbol)
        {
            // Equivalent to calling the two-argument overload with null as the second argument.
            RequestData(symbol, null);
        }

        public void Export(Stream fileStream, ExportFileType fileType)
        {
            // A null stream returns silently with nothing written.
            if (fileStream == null)
            {
                return;
            }

            // Disposing the StreamWriter also closes the stream passed in, so the caller cannot
            // keep using it after Export returns.
            using (var file = new StreamWriter(fileStream))
            {
                // The stamp is the current time converted from UTC to Eastern and adjusted by
                // MarketTimeStamp, which is told whether extended hours apply. Rows come from
                // BuildHistoricalPriceItems and columns from BuildIndicatorHeaders, built in the
                // same descriptor and series order.
                var fileContents = PriceHistoryExportService.CreateExportText(
                    BuildHistoricalPriceItems(),
                    Bars.IsIntraday,
                    DateTime.Now.ToUniversalTime().UTCToESTTime().MarketTimeStamp(ExtendedHoursAvailable()),
                    fileType,
                    "Historical Data",
                    BuildIndicatorHeaders());

                file.WriteLine(fileContents);
                file.Flush();
                file.Close();
            }
        }

        private bool ExtendedHoursAvailable()
        {
            // Extended hours count only when the setting is on and the loaded bars are intraday;
            // daily and longer bars never use them.
            return ChartSettings.ShowExtendedHours && Bars.IsIntraday;
        }

        public string GenerateMarketTimeStampForSaveAsImage()
        {
            var localTime = DateTime.Now.ToUniversalTime().UTCToESTTime();
            // Both parts come from the same Eastern market timestamp: the time as h:mm tt, then
            // the date as MM/dd/yyyy, after the fixed "AS OF" and "ET" text.
            return string.Format("AS OF {0} ET {1}", localTime.MarketTimeStamp(ExtendedHoursAvailable()).ToString("h:mm tt"), localTime.MarketTimeStamp(ExtendedHoursAvailable()).ToString("MM/dd/yyyy"));
        }

        private List<string> BuildIndicatorHeaders()
        {
            // Point-and-figure charts export no indicator columns, and null is returned instead of
            // an empty list.
            if (ChartSettings.IsPnFChart)
                return null;
            var headers = new List<string>();
            for (var i = 0; i < Indicators.Descriptors.Count; i++)
            {
                if (Indicators.Descriptors[i].Indicators.Count > 0)
                {
                    // One header per series, named "FriendlyName - series description". A
                    // descriptor with two series adds two columns, in the same order that
                    // BuildHistoricalPriceItems adds their values.
                    foreach (var serie in Indicators.Descriptors[i].Indicators)
                    {

                        // The cast requires every descriptor's helper to be a HelperBase.
                        var indicatorHeader = ((HelperBase)Indicators.Descriptors[i].Helper).FriendlyName + " - " + serie.Description;
                        headers.Add(indicatorHeader);
                    }
                }
            }
            return headers;
        }

        private IEnumerable<PriceItem> BuildHistoricalPriceItems()
        {
            IList<PriceItem> returnResult = new List<PriceItem>();

            // Builds one row per bar, in bar order, with the date and the time formatted
            // separately for the export text.
            for (var i = 0; i < Bars.Count; i++)
            {
                returnResult.Add(new PriceItem
                {
                    DateTime = Bars.Date[i],
                    Date = Bars.Date[i].ToString("MM/dd/yyyy"),
                    Time = Bars.Date[i].ToString("h:mm tt"),
                    Open = Bars.Open[i],
                    High = Bars.High[i],
                    Low = Bars.Low[i],
                    Close = Bars.Close[i],
                    Volume = Bars.Volume[i],
                    IndicatorData = new List<double>(),
                });

                // Indicator values are gathered only for non-PnF charts, which matches
                // BuildIndicatorHeaders returning null for PnF.
                if (!ChartSettings.IsPnFChart)
                {
                    for (var j = 0; j < Indicators.Descriptors.Count; j++)
                    {
                        if (Indicators.Descriptors[j].Indicators.Count > 0)
                        {
                            var dataseries = Indicators.Descriptors[j].Indicators;
                            foreach (var item in dataseries)
                            {
                                // Each series is read at bar index i, so every plotted series must
                                // have at least as many values as Bars has bars.
                                returnResult[i].IndicatorData.Add(item[i]);
                            }
                        }
                    }
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Adds an active compare symbols to the chart.
        /// The charts active symbol will be the last added empty compare comparison symbol.
        /// If the given compare symbol is empty then the chart ticker will be replaced.
        /// </summary>
        /// <param name="symbols">The symbols to compare</param>
        public void AddCompare(string symbols)
        {
            // The raw symbol string is stored before OnCompare runs, so the comparison handling
            // sees the new value through CompareSymbols.
            CompareSymbols = symbols;
            OnCompare(symbols);
        }

        /// <summary>
        /// Removes the chart comparison symbol from the chart.
        /// </summary>
        /// <param name="symbol">The symbol to be removed</param>
        public void RemoveCompare(string symbol)
        {
            OnRemoveCompare(symbol);
        }


        public void SetFromToDate(DateTime fromDate, DateTime toDate)
        {
            // Both dates are stored before ChangeChartDates runs, which receives this view model
            // as its argument.
            _chartStart = fromDate;
            _chartEnd = toDate;
            ChangeChartDates(this);
        }


        public IList<IndicatorDescriptor> AddIndicator(string indicatorName)
        {
            if (!String.IsNullOrWhiteSpace(indicatorName) && Indicators != null)
            {
                // Helpers are matched by GroupName, not by a display name, and the first match
                // wins when several share it.
                var indicatorHelper = Indicators.Helpers.Where(indHelper => indHelper.GroupName == indicatorName).FirstOrDefault();

                if (indicatorHelper != null)
                {
                    return Indicators.PlotIndicator(indicatorHelper);
                }
            }

            // A blank name, a missing indicator manager or an unknown group all return an empty
            // list from this method, not null.
            return new List<IndicatorDescriptor>();
        }

        public void RemoveIndicator(IndicatorDescriptor indicatorDescriptor)
        {
            if (Indicators != null)
            {
                // Removal is skipped without error when there is no indicator manager.
                Indicators.DeleteIndicator(indicatorDescriptor, true);
            }
        }

        public void RemoveDrawingObject(ChartDrawingObject drawingObject)
        {
            if (DrawingObjects != null)
            {
                DrawingObjects.Remove(drawingObject);
            }
        }

        public void ApplyPreference(Preference preference, SaveOptions saveOptions)
        {
            // IsRequestDataNeeded compares the old state with the incoming preference, so it has
            // to run before CopyFrom overwrites CurrentChartState.
            var requestNeeded = IsRequestDataNeeded(CurrentChartState, preference, saveOptions);
            // The previous Recognia and tax-lot flags are kept so that, after the copy, only newly
            // switched-on features trigger their follow-up requests.
            var showStops = CurrentChartState.RecogniaPreference.ShowStops;
            var showSupportAndResistance = CurrentChartState.RecogniaPreference.ShowSupportAndResistance;
            var showTaxLots = CurrentChartState.ShowTaxLots;

            var originalChartStyleName = CurrentChartState.ChartSettings.ChartStyleName;

            // The handlers are detached during CopyFrom so the many property changes it makes do
            // not each fire the settings and state handlers; they are attached again right after.
            ChartSettings.PropertyChanged -= OnChartSettingsPropertyChanged;
            CurrentChartState.PropertyChanged -= OnCurrentChartStatePropertyChanged;

            CurrentChartState.CopyFrom(preference, saveOptions);
            CurrentChartState.Name = preference.Name;

            var updatedChartStyleName = CurrentChartState.ChartSettings.ChartStyleName;
            // The style name is compared explicitly because its change notice was suppressed
            // during the copy, so OnChartStyleNameChanged runs once and only when the name
            // actually changed.
            if (updatedChartStyleName != originalChartStyleName)
            {
                OnChartStyleNameChanged();
            }

            ChartSettings.PropertyChanged += OnChartSettingsPropertyChanged;
            CurrentChartState.PropertyChanged += OnCurrentChartStatePropertyChanged;

            // Drawing objects are applied from the incoming preference whatever the save options
            // say.
            ApplyDrawingObjectsPreference(preference);

            // Mutual funds always get the default mutual fund style when chart settings are
            // applied, overriding the copied style name.
            if (saveOptions.SaveChartSettings && Symbol.IsMutualFund())
            {
                CurrentChartState.ChartSettings.ChartStyleName = ChartStylesModelCollection.DefaultMutualFundChartStyleName;
            }

            if (saveOptions.SaveIndicators)
            {
                // CurrentChartState is passed here rather than preference, so the indicators come
                // from the state after CopyFrom has merged it under the save options.
                ApplyIndicatorsPreference(CurrentChartState);
            }
            else
            {
                // When indicators are not applied but the new settings are point-and-figure, the
                // Recognia event descriptors are dropped from the collection.
                if (preference.ChartSettings.IsPnFChart)
                    this.RemoveRecogniaEventsDescriptors();
            }


            // For a mutual fund whose saved frequency cannot be used, the copy is reversed: the
            // time scale takes the current selection. Otherwise the selection takes the saved time
            // scale.
            if (saveOptions.SaveTimeFrequency)
            {
                //If it is a mutual fund, the time scale from preferences is available
                // for the mutual fund
                if (Symbol.IsMutualFund() && CanBeUsedForMutualFund(CurrentTimeScale.FrequencyScale) ||
                    !Symbol.IsMutualFund())
                {
                    SelectedTimePeriod = CurrentTimeScale.TimePeriod;
                    SelectedTimeFrequency = CurrentTimeScale.FrequencyScale;
                }
                else
                {
                    CurrentTimeScale.FrequencyScale = SelectedTimeFrequency;
                    CurrentTimeScale.TimePeriod = SelectedTimePeriod;
                }

                CustomFrequency = CurrentTimeScale.CustomFrequency;
                // The period/frequency check may change the selection, which is why the comparison
                // below against CurrentTimeScale happens after it.
                CheckTimePeriodAndFrequency(_lastSymbol);

                // Combinations that are not a primary alternative leave no period button selected;
                // otherwise the matching period is highlighted.
                bool needToUnselctTimePeriods = !TimeScale.IsPrimaryAlternative(SelectedTimePeriod, SelectedTimeFrequency);
                if (needToUnselctTimePeriods)
                    UnselectTimePeriods();
                else
                    SelectTimePeriod(SelectedTimePeriod);

                // Any difference between the reconciled selection and the saved time scale forces
                // a new data request, even if the earlier comparison said none was needed.
                if (SelectedTimePeriod != CurrentTimeScale.TimePeriod ||
                    SelectedTimeFrequency != CurrentTimeScale.FrequencyScale)
                {
                    requestNeeded = true;
                }
            }

            // At most one stop glyph is added, and only when none exists. Turning stops off clears
            // both the stop data and every stop glyph.
            if (CurrentChartState.RecogniaPreference.ShowStops)
            {
                var existingStops = ChartGlyphs.OfType<RecogniaStopGlyph>();
                if (existingStops.Count() <= 0)
                {
                    var stopGlyph = new RecogniaStopGlyph(
                        RecogniaTrendLines, ModifyStopsCommand, DeleteStopsCommand);
                    ChartGlyphs.Add(stopGlyph);
                }
            }
            else
            {

                RecogniaTrendLines.RecogniaStops.Clear();
                ChartGlyphs.Clear<RecogniaStopGlyph>();
            }

            // The trading horizon is taken from the incoming preference and not from the merged
            // state. As with stops, the glyph is added only once and cleared together with its
            // data when the feature is off.
            if (CurrentChartState.RecogniaPreference.ShowSupportAndResistance)
            {
                RecogniaTrendLines.TradingHorizon = preference.RecogniaPreference.SupportAndResistanceTradingHorizon;
                var existingSupportResistance = ChartGlyphs.OfType<RecogniaSupportResistanceGlyph>();
                if (existingSupportResistance.Count() <= 0)
                {
                    var srGlyph = new RecogniaSupportResistanceGlyph(
                        RecogniaTrendLines, ModifySupportResistanceCommand, DeleteSupportResistanceCommand);
                    ChartGlyphs.Add(srGlyph);
                }
            }
            else
            {
                RecogniaTrendLines.RecogniaSupportResistances.Clear();
                ChartGlyphs.Clear<RecogniaSupportResistanceGlyph>();

            }

            // With no loaded bars a request is always made; otherwise the existing data is reused
            // and only the view and dependent data are refreshed.
            if (requestNeeded || Bars == null)
            {
                MakeRequest(GetRequestSymbol(), SelectedTimePeriod, SelectedTimeFrequency, CustomFrequency, ChartSettings.ShowExtendedHours);
            }
            else
            {
                RefreshView();

                // Comparisons, the external indicator and Recognia events are re-requested for the
                // current symbol and frequency only when some bars, live or cached, are present.
                if (Bars != null || CachedBars != null)
                {
                    RequestDataForComparisons();
                    RequestDataForExternalIndicator();
                    ProcessRecogniaEvents(GetRequestSymbol(), SelectedTimeFrequency, null, IsNoPatternsSelected);

                    // Stops and support/resistance are fetched only on an off-to-on change, using
                    // the flags captured before the copy; keeping them on does not re-request
                    // them.
                    if (CurrentChartState.RecogniaPreference.ShowStops &&
                        !showStops)
                    {
                        RequestRecogniaStops(GetRequestSymbol(), SelectedTimeFrequency, CustomFrequency);
                    }
                    if (CurrentChartState.RecogniaPreference.ShowSupportAndResistance &&
                        !showSupportAndResistance)
                    {
                        RequestRecogniaSupportResistance(GetRequestSymbol(), SelectedTimeFrequency, CustomFrequency);
                    }

                    // Tax lots are handled on any change of the flag, in either direction.
                    if (CurrentChartState.ShowTaxLots != showTaxLots)
                    {
                        OnShowTaxLots();
                    }
                }
            }

            // Runs on both paths, after either the request or the refresh has been started.
            UpdateComparisionStatus();
        }

        private void RemoveRecogniaEventsDescriptors()
        {
            // The matching descriptors are copied into a list before any removal, so the
            // collection is not changed while it is being enumerated.
            var reDescs = (from desc in Indicators.Descriptors.OfType<RecogniaEventsDescriptor>() select desc).ToList();
            if (reDescs.Count != 0)
            {
                foreach (var desc in reDescs)
                    Indicators.Descriptors.Remove(desc);
            }
        }

        public void SetMinMaxPrice(double minPrice, double maxPrice)
        {
			// An exact repeat of the current pair returns early, before validation, so repeating
			// the current values never throws.
			if (MinPrice == minPrice && MaxPrice == maxPrice)
            { return; }

			// Valid input needs a non-negative minimum and a maximum strictly above it. For
			// example (0, 100) is applied and the view refreshed, while (10, 5) or (-1, 5) throws.
			if (minPrice >= 0 && maxPrice > minPrice)
            {
				MinPrice = minPrice;
				MaxPrice = maxPrice;
				RefreshView();
            }
            else
            {
				throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region IPartImportsSatisfiedNotification

        public void OnImportsSatisfied()
        {
            // The null check on the subscription makes the tooltip subscription happen once, even
            // if imports are satisfied more than once.
            if (SubjectSubscriptionService != null && RecogniaTooltipSubscription == null)
            {
                // Each tooltip event from the subject service is forwarded to the chart view as a
                // Recognia tooltip request.
                RecogniaTooltipSubscription =
                    SubjectSubscriptionService.GetEvent<RecogniaTooltipSubject>().Subscribe(
                        subject => ChartViewInteractions.ShowRecogniaTooltip.Raise(subject));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Streaming is stopped before the tooltip subscription is disposed and the base class
            // disposes.
            this.StopStreaming();

            if (RecogniaTooltipSubscription != null)
            {
                RecogniaTooltipSubscription.Dispose();
                // The subscription reference is cleared so a second Dispose call does not dispose
                // it again.
                RecogniaTooltipSubscription = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Holds a single offset value for positioning a ribbon popup.
        /// </summary>
        public class RibbonPopupOffset
        {
            public double RibbonOffset { get; set; }
        }

        #endregion


        /// <summary>
        /// Determines whether the period containing the first actual bar starts on or before the chart start date.
        /// </summary>
        /// <returns>True if the first bar's period starts on or before the chart start date; false otherwise or when no start date is set.</returns>
        private bool IsFirstBarOnOrBeforeChartStart()
        {
            // The first actual bar's date is moved to the start of the period that bar covers
            // before it is compared with ChartStartDate.
            var bt = Bars.Date[Bars.FirstActualBar];

            switch (Bars.Scale)
            {
                case BarScaleType.Weekly:
                    {
                        var btw = bt.MondayOfWeek();
                        return btw <= this.ChartStartDate;
                    }
                case BarScaleType.Monthly:
                    {
                        // Example: a monthly bar stamped on the 20th counts as starting on the
                        // 1st, so the method returns true for a chart that starts on the 5th of
                        // that month. Building a new DateTime also drops the bar's time of day.
                        var btm = new DateTime(bt.Year, bt.Month, 1);
                        return btm <= this.ChartStartDate;
                    }
                case BarScaleType.Quarterly:
                    {
                        var btq = bt.FirstDayOfQuarter();
                        return btq <= this.ChartStartDate;
                    }
                case BarScaleType.Yearly:
                    {
                        var bty = new DateTime(bt.Year, 1, 1);
                        return bty <= this.ChartStartDate;
                    }
                default:
                    {
                        // Daily, intraday and any other scale compare the bar's exact date and
                        // time with no period adjustment.
                        var btd = Bars.Date[Bars.FirstActualBar];
                        return btd <= this.ChartStartDate;
                    }
            }
        }
    }
}
