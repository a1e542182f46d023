/*
 * Holds the bindable face of the chart view model: its command properties, its model objects, and
 * view-state properties that raise PropertyChanged only when their value actually changes.
 * FrequencyHeader is derived from SelectedTimeFrequency and CustomFrequency, so both of their
 * setters raise it too. The custom frequency command rests on two flags, one for whether a custom
 * frequency is allowed and one for whether the typed value is valid, and each change of either
 * re-queries the command. Streaming ticks are handed to the chart on the UI thread, and
 * AddDrawingObject draws a tool on the first pane through the helper whose friendly name matches
 * the tool.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Events;
using Tellevex.AdvancedChart.Models;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Models;
using Tellevex.WealthLab.Chart.UserControls;
using ChartMode = Tellevex.WealthLab.Chart.UserControls.ChartMode;

namespace Tellevex.AdvancedChart.ViewModels
{
    /// <summary>
    /// The bindable state and commands of the chart view model, over the backing fields the other
    /// parts declare.
    /// </summary>
    public partial class AdvancedChartViewModel
    {
        #region Commands

        /// <summary>
        /// The commands are set only inside this class and raise no PropertyChanged, so each one
        /// must be assigned before a view binds to it.
        /// </summary>
        public DelegateCommand<string> CompareAddCommand { get; private set; }
        public DelegateCommand<string> CompareRemoveCommand { get; private set; }
        public DelegateCommand<string> CursorCommand { get; private set; }
        public DelegateCommand<string> ZoomInCommand { get; private set; }
        public DelegateCommand ZoomOutCommand { get; private set; }
        public DelegateCommand<string> DrawingObjectCommand { get; private set; }
        public DelegateCommand<string> SortIndicatorsBySelectionCommand { get; private set; }
        public DelegateCommand CustomFrequencyCommand { get; private set; }
        public DelegateCommand<string> FrequencyCommand { get; private set; }
        public DelegateCommand ChartSettingsCommand { get; private set; }
        public DelegateCommand PatternsAndEventsCommand { get; private set; }
        public DelegateCommand ShowStopsCommand { get; private set; }
        public DelegateCommand ShowSupportResistanceCommand { get; private set; }
        public DelegateCommand ModifyStopsCommand { get; private set; }
        public DelegateCommand ModifySupportResistanceCommand { get; private set; }
        public DelegateCommand DeleteStopsCommand { get; private set; }
        public DelegateCommand DeleteSupportResistanceCommand { get; private set; }
        public DelegateCommand ShowTaxLotsCommand { get; private set; }
        public DelegateCommand ShowAllEventsCommand { get; private set; }

        #endregion

        #region Models

        /// <summary>
        /// Private setters with no change notice, as with the commands: a model replaced after
        /// binding is not seen by the view.
        /// </summary>
        public ChartViewInteractions ChartViewInteractions { get; private set; }
        public ChartViewExpandedState ChartViewExpandedState { get; private set; }
        public AdvancedChartOptions AdvancedChartOptions { get; private set; }
        public PrimaryFrequencies PrimaryFrequencies { get; private set; }
        public TimePeriodCollection TimePeriodList { get; private set; }
        public ObservableCollection<IndicatorInfo> IndicatorList { get; private set; }
        public ObservableCollection<IndicatorDescriptor> RecentIndicators { get; private set; }

        public ObservableCollection<IndicatorInfo> IndicatorListForPaging
        {
            // Created on first read, so a binding never gets null; later reads return the same
            // collection, so a view bound to it sees items added or removed.
            get { return _indicatorListForPaging ?? (_indicatorListForPaging = new ObservableCollection<IndicatorInfo>()); }
        }

        public List<DataSeries> PlottedIndicators
        {
            // Raises no change notice; a new list assigned here reaches a view only when it reads
            // the property again.
            get { return _plottedIndicators; }
            private set { _plottedIndicators = value; }
        }

        public IndicatorManager Indicators
        {
            get { return _indicatorManager; }
            private set { _indicatorManager = value; }
        }

        public DrawingObjectManager DrawingObjects
        {
            get { return _drawingObjectManager; }
            private set { _drawingObjectManager = value; }
        }

        public List<ChartPane> ChartPanes
        {
            // Returns the list itself, so callers can change its contents; AddDrawingObject takes
            // its first entry as the pane to draw on.
            get { return _chartPanes; }
        }

        public Bars Bars
        {
            get { return _bars; }
            private set
            {
                // Setting the same value raises nothing, so bound views skip a redraw that would
                // change nothing.
                if (_bars != value)
                {
                    _bars = value;
                    RaisePropertyChanged("Bars");
                }
            }
        }

        #endregion

        #region View state

        /// <summary>
        /// Plain flags with no change notice, unlike the view-state properties below them.
        /// </summary>
        public bool PeriodFrequencyChangedByUser { get; set; }

        public bool IndicatorPreviewOperationUnderway { get; set; }

        public TimePeriodType SelectedTimePeriod
        {
            get { return _selectedTimePeriod; }
            set
            {
                if (_selectedTimePeriod != value)
                {
                    _selectedTimePeriod = value;
                    RaisePropertyChanged("SelectedTimePeriod");
                }
            }
        }

        public FrequencyScaleType SelectedTimeFrequency
        {
            get { return _selectedTimeFrequency; }
            set
            {
                if (_selectedTimeFrequency != value)
                {
                    _selectedTimeFrequency = value;
                    RaisePropertyChanged("SelectedTimeFrequency");
                    // FrequencyHeader is computed from this value, so its change is raised too;
                    // without it the header would keep showing the old frequency.
                    RaisePropertyChanged("FrequencyHeader");
                }
            }
        }

        /// <summary>
        /// The text of the selected frequency; a custom one reads as its number of minutes.
        /// </summary>
        public string FrequencyHeader
        {
            get
            {
                // For example, Customized with CustomFrequency 15 gives "15 MINUTE"; any other
                // frequency gives its description text.
                return SelectedTimeFrequency == FrequencyScaleType.Customized
                           ? string.Format("{0} MINUTE", CustomFrequency)
                           : SelectedTimeFrequency.GetDescription();
            }
        }

        public int CustomFrequency
        {
            get { return _customFrequency; }
            set
            {
                // Checked as it is typed, so the apply command is enabled only for a valid value.
                _customFrequency = value;
                // Unlike the other setters there is no equality check, so validation and the
                // header notice run on every set, even of the same number.
                ValidateCustomFrequency(value);
                RaisePropertyChanged("FrequencyHeader");
            }
        }

        public string CompareSymbols
        {
            get { return _compareSymbols; }
            set
            {
                if (_compareSymbols != value)
                {
                    _compareSymbols = value;
                    RaisePropertyChanged("CompareSymbols");
                }
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    RaisePropertyChanged("ErrorMessage");
                }
            }
        }

        public ChartMode ChartMode
        {
            get { return _chartMode; }
            set
            {
                if (_chartMode != value)
                {
                    _chartMode = value;
                    RaisePropertyChanged("ChartMode");
                }
            }
        }

        public Cursor ChartCursor
        {
            get { return _chartCursor; }
            set
            {
                if (_chartCursor != value)
                {
                    _chartCursor = value;
                    RaisePropertyChanged("ChartCursor");
                }
            }
        }

        public DateTime? ChartStartDate
        {
            get { return _chartStart; }
            set
            {
                if (_chartStart != value)
                {
                    _chartStart = value;
                    RaisePropertyChanged("ChartStartDate");
                }
            }
        }

        public DateTime? ChartEndDate
        {
            get { return _chartEnd; }
            set
            {
                if (_chartEnd != value)
                {
                    _chartEnd = value;
                    RaisePropertyChanged("ChartEndDate");
                }
            }
        }

        public int StartBar
        {
            get { return _startBar; }
            set
            {
                if (_startBar != value)
                {
                    _startBar = value;
                    RaisePropertyChanged("StartBar");
                }
            }
        }

        public int EndBar
        {
            get { return _endBar; }
            set
            {
                if (_endBar != value)
                {
                    _endBar = value;
                    RaisePropertyChanged("EndBar");
                }
            }
        }

        public int Offset
        {
            get { return _offset; }
            set
            {
                if (_offset != value)
                {
                    _offset = value;
                    RaisePropertyChanged("Offset");
                }
            }
        }

        public int TrackBallBar
        {
            get { return _trackBallBar; }
            set
            {
                if (_trackBallBar != value)
                {
                    _trackBallBar = value;
                    RaisePropertyChanged("TrackBallBar");
                }
            }
        }

        public double BarSpacing
        {
            get { return _barSpacing; }
            set
            {
                // Doubles are compared exactly: any small change raises a notice, and since NaN
                // never equals NaN, setting NaN raises one every time.
                if (_barSpacing != value)
                {
                    _barSpacing = value;
                    RaisePropertyChanged("BarSpacing");
                }
            }
        }

        public double ChartActualWidth
        {
            get { return _chartActualWidth; }
            set
            {
                if (_chartActualWidth != value)
                {
                    _chartActualWidth = value;
                    RaisePropertyChanged("ChartActualWidth");
                }
            }
        }

        public double ChartActualHeight
        {
            get { return _chartActualHeight; }
            set
            {
                if (_chartActualHeight != value)
                {
                    _chartActualHeight = value;
                    RaisePropertyChanged("ChartActualHeight");
                }
            }
        }

        public double WatermarkScale
        {
            get { return _watermarkScale; }
            set
            {
                if (_watermarkScale != value)
                {
                    _watermarkScale = value;
                    RaisePropertyChanged("WatermarkScale");
                }
            }
        }

        #endregion

        #region Custom frequency and streaming

        private bool CustomFreqCanExecute()
        {
            // Both flags must hold; for example, a custom frequency that is allowed but typed as
            // an invalid value leaves the command disabled.
            return _customFrequencyEnable && _customFreqCanExecute;
        }

        /// <summary>
        /// Whether the custom frequency may be used at all (not for mutual funds).
        /// </summary>
        private void EnableCustomFrequency(bool enable)
        {
            _customFrequencyEnable = enable;
            // Without this notice, bound controls would keep the command's old enabled state, as
            // they call CustomFreqCanExecute again only when told.
            CustomFrequencyCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Whether the custom frequency typed in is valid, so that it can be applied.
        /// </summary>
        private void EnableFrequencyExecute(bool canExecute)
        {
            _customFreqCanExecute = canExecute;
            // Same notice as in EnableCustomFrequency, so the apply command follows each
            // validation result at once.
            CustomFrequencyCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// A tick of the main symbol goes to the chart on the UI thread, as comparison ticks do.
        /// </summary>
        private void OnStreamingTick(string symbol, Bar bar)
        {
            // The symbol and bar are captured by the lambda and wrapped into
            // ProcessStreamingEventArgs only when it runs on the UI thread, where the chart's
            // handlers can touch its controls.
            DispatcherHelper.ExecuteOnUiThread(() =>
                ChartViewInteractions._processStreamingTick.Raise(new ProcessStreamingEventArgs(symbol, bar)));
        }

        /// <summary>
        /// Stops the main stream and every comparison stream.
        /// </summary>
        private void StopStreamingForAllSymbols()
        {
            // The main stream is stopped first; then each comparison subscription is disposed,
            // skipping null entries.
            StopStreaming();

            foreach (var subscription in _streamingSubscriptions.Values)
            {
                if (subscription != null)
                {
                    subscription.Dispose();
                }
            }

            // Cleared only after the loop has disposed every subscription, so that none is dropped
            // while still open; a later start then begins with no old subscriptions or symbols.
            _streamingSubscriptions.Clear();
            _streamingSymbols.Clear();
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Draws a tool of the given type on the price pane, with the tool's parameter values
        /// applied. Null when the tool or the pane is not there.
        /// </summary>
        public ChartDrawingObject AddDrawingObject(DrawingToolType type, params object[] parameters)
        {
            // Only the first pane is drawn on; with no panes the result is null.
            var pane = _chartPanes.FirstOrDefault();
            // A tool is matched to a helper by comparing the helper's friendly name with the
            // tool's description; the first match wins, and with no DrawingObjects there is no
            // helper.
            var helper = DrawingObjects == null
                             ? null
                             : DrawingObjects.Helpers.FirstOrDefault(help => help.FriendlyName == type.GetDescription());
            if (pane == null || helper == null)
            {
                return null;
            }

            // Either step can come back empty: no handle, or a handle with no drawing object,
            // makes the result null and raises no change.
            var handle = helper.CreateCDO(pane, 0, 0);
            var drawingObject = handle == null ? null : handle.DrawingObject;
            if (drawingObject != null)
            {
                // Parameters are applied only when some are given; a call with none passes an
                // empty array, so nothing is applied.
                if (parameters != null && parameters.Length > 0)
                {
                    helper.ApplyParameterValues(drawingObject, parameters);
                }
                // Listeners are told only when an object was actually created.
                DrawingObjects.RaiseDrawingObjectsChanged();
            }
            return drawingObject;
        }

        #endregion
    }
}
