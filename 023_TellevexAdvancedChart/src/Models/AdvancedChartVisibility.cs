/*
 * Holds the on/off state of the advanced chart's panes, buttons, menus, grid lines, margins and
 * labels as a set of boolean properties that views can bind to. Each property is backed by a
 * private field. Its setter stores the new value and raises a change notification through the base
 * class only when the value actually differs, so a binding refreshes once per real change. The
 * constructor switches nearly everything on: every flag except the overflow menu and the
 * service-availability flag starts true. No flag here depends on another, so hiding one element
 * never changes a second one, and callers that want linked behaviour must set each flag
 * themselves.
 */
#region

using System.Diagnostics.Contracts;
using System.Reactive.Linq;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.Ralrivik.Commons;

#endregion

namespace Tellevex.AdvancedChart.Models
{
    /// <summary>
    /// RaisePropertyChanged, inherited from ViewModelBase, is the only base member this class uses;
    /// all of its state lives in the fields below.
    /// </summary>
    public class AdvancedChartVisibility : ViewModelBase, IAdvancedChartVisibility
    {
        #region Fields
        /// <summary>
        /// There is one backing field per public flag. The constructor assigns some through their
        /// properties and others directly. Because every field starts false, a property assignment
        /// there raises a notification, while a direct field assignment stays silent.
        /// </summary>
        private bool _isCompareVisible;
        private bool _isDrawVisible;
        private bool _isEventsVisible;
        private bool _isFrequencyBarVisible;
        private bool _isFrequencyTextVisible;
        private bool _isHistoryBarExpanderVisible;
        private bool _isHistoryBarVisible;
        private bool _isHistoryVisiblePreviousState;
        private bool _isHorizontalGridVisible;
        private bool _isVerticalGridVisible;
        private bool _isIndicatorsVisible;
        private bool _isMainFrequencyGridVisible;
        private bool _isRightAxisMarginVisible;
        private bool _isXAxisMarginVisible;
        private bool _isPriceLabelsVisible;
        private bool _isSettingsVisible;
        private bool _isTimeFrameButtonVisible;
        private bool _isTimePeriodMenuVisible;
        private bool _isTimePeriodPanelVisible;
        private bool _isToolsVisible;        
        private bool _isZoomVisible;
        private bool _isZoomTextVisible;
        private bool _isTechnicalAnalysisVisible;
        private bool _isTaxLotsVisible;
        private bool _isDatePickerVisible;
        private bool _isOverflowMenuVisible;
        private bool _allowPaddingSpace;
        private bool _isTrackBallVisible;
        /// <summary>
        /// Backs IsPricePaneMenuVisiable. If either is renamed, keep this field, the property and
        /// its notification string in step.
        /// </summary>
        private bool _isPricePaneMenuVisiable;
        /// <summary>
        /// The constructor never assigns this field, so it reads false until code in this assembly
        /// sets IsRecogniaServiceAvailable.
        /// </summary>
        private bool _isRecogniaServiceAvailable;
        #endregion

        /// <summary>
        /// The order of these assignments does not matter, because no setter reads another flag.
        /// The overflow menu is set false explicitly, which matches the field default.
        /// </summary>
        public AdvancedChartVisibility()
        {
            _allowPaddingSpace = true;
            _isTrackBallVisible = true;
            IsToolsVisible = true;
            _isDrawVisible = true;
            _isIndicatorsVisible = true;
            _isEventsVisible = true;
            _isTechnicalAnalysisVisible = true;
            _isCompareVisible = true;
            _isSettingsVisible = true;
            _isZoomVisible = true;
            _isZoomTextVisible = true;
            _isTaxLotsVisible = true;
            _isDatePickerVisible = true;
            IsHistoryBarVisible = true;
            IsHistoryBarExpanderVisible = true;
            _isHistoryVisiblePreviousState = true;
            IsFrequencyBarVisible = true;
            _isTimeFrameButtonVisible = true;
            _isTimePeriodPanelVisible = true;
            _isTimePeriodMenuVisible = true;
            _isMainFrequencyGridVisible = true;
            _isFrequencyTextVisible = true;
            IsHorizontalGridVisible = true;
            IsVerticalGridVisible = true;
            IsRightAxisMarginVisible = true;
            IsXAxisMarginVisible = true;
            _isPriceLabelsVisible = true;
            // Apart from the untouched service flag, this is the only element that starts hidden.
            _isOverflowMenuVisible = false;
            _isPricePaneMenuVisiable = true;
        }

        /// <summary>
        /// Use this to hide/show the whole tools pane
        /// </summary>
        public bool IsToolsVisible
        {
            get { return _isToolsVisible; }
            set
            {
                // Comparing first turns an assignment of the current value into a no-op: no
                // notification is raised and bound views are not refreshed. Every setter in this
                // class follows this pattern.
                if (_isToolsVisible != value)
                {
                    _isToolsVisible = value;
                    // The string is the property's own name. A rename of the property must also
                    // update it, so that the notification still names the right property.
                    RaisePropertyChanged("IsToolsVisible");
                }
            }
        }

        /// <summary>
        /// Starts true. Only a change of value raises IsTrackBallVisible.
        /// </summary>
        public bool IsTrackBallVisible
        {
            get { return _isTrackBallVisible; }
            set
            {
                if (_isTrackBallVisible!= value)
                {
                    _isTrackBallVisible = value;
                    RaisePropertyChanged("IsTrackBallVisible");
                }
            }
        }

        /// <summary>
        /// Starts true. Like the visibility flags, it is a plain stored value that affects no other
        /// flag in this class.
        /// </summary>
        public bool AllowPaddingSpace
        {
            get { return _allowPaddingSpace; }
            set
            {
                if (_allowPaddingSpace != value)
                {
                    _allowPaddingSpace = value;
                    RaisePropertyChanged("AllowPaddingSpace");
                }
            }
        }

        /// <summary>
        /// use this to hide/show drawing button
        /// </summary>
        public bool IsDrawVisible
        {
            get { return _isDrawVisible; }
            set
            {
                if (_isDrawVisible != value)
                {
                    _isDrawVisible = value;
                    RaisePropertyChanged("IsDrawVisible");
                }
            }
        }

        /// <summary>
        /// Starts true and is independent of IsToolsVisible. Hiding the whole tools pane leaves
        /// this flag, and the other button flags, unchanged.
        /// </summary>
        public bool IsIndicatorsVisible
        {
            get { return _isIndicatorsVisible; }
            set
            {
                if (_isIndicatorsVisible != value)
                {
                    _isIndicatorsVisible = value;
                    RaisePropertyChanged("IsIndicatorsVisible");
                }
            }
        }

        /// <summary>
        /// Starts true. Setting it to true again raises nothing.
        /// </summary>
        public bool IsEventsVisible
        {
            get { return _isEventsVisible; }
            set
            {
                if (_isEventsVisible != value)
                {
                    _isEventsVisible = value;
                    RaisePropertyChanged("IsEventsVisible");
                }
            }
        }

        /// <summary>
        /// Starts true, the same as the other button flags set directly in the constructor.
        /// </summary>
        public bool IsTaxLotsVisible
        {
            get { return _isTaxLotsVisible; }
            set
            {
                if (_isTaxLotsVisible != value)
                {
                    _isTaxLotsVisible = value;
                    RaisePropertyChanged("IsTaxLotsVisible");
                }
            }
        }

        /// <summary>
        /// Starts true. Setting it to true again does not raise a notification.
        /// </summary>
        public bool IsTechnicalAnalysisVisible
        {
            get { return _isTechnicalAnalysisVisible; }
            set
            {
                if (_isTechnicalAnalysisVisible != value)
                {
                    _isTechnicalAnalysisVisible = value;
                    RaisePropertyChanged("IsTechnicalAnalysisVisible");
                }
            }
        }

        /// <summary>
        /// Starts true. It has no link to any other flag.
        /// </summary>
        public bool IsCompareVisible
        {
            get { return _isCompareVisible; }
            set
            {
                if (_isCompareVisible != value)
                {
                    _isCompareVisible = value;
                    RaisePropertyChanged("IsCompareVisible");
                }
            }
        }

        /// <summary>
        /// Starts true. It notifies only when the value actually changes.
        /// </summary>
        public bool IsSettingsVisible
        {
            get { return _isSettingsVisible; }
            set
            {
                if (_isSettingsVisible != value)
                {
                    _isSettingsVisible = value;
                    RaisePropertyChanged("IsSettingsVisible");
                }
            }
        }

        /// <summary>
        /// Starts true and is separate from IsZoomTextVisible, so hiding one leaves the other as it
        /// was.
        /// </summary>
        public bool IsZoomVisible
        {
            get { return _isZoomVisible; }
            set
            {
                if (_isZoomVisible != value)
                {
                    _isZoomVisible = value;
                    RaisePropertyChanged("IsZoomVisible");
                }
            }
        }

        #region History bar
        /// <summary>
        /// Use this to hide/show the whole history bar
        /// </summary>
        public bool IsHistoryBarVisible
        {
            get { return _isHistoryBarVisible; }
            set
            {
                if (_isHistoryBarVisible != value)
                {
                    _isHistoryBarVisible = value;
                    RaisePropertyChanged("IsHistoryBarVisible");
                }
            }
        }

        /// <summary>
        /// Use this to hide/show the history bar arrow
        /// </summary>
        public bool IsHistoryBarExpanderVisible
        {
            get { return _isHistoryBarExpanderVisible; }
            set
            {
                if (_isHistoryBarExpanderVisible != value)
                {
                    _isHistoryBarExpanderVisible = value;
                    RaisePropertyChanged("IsHistoryBarExpanderVisible");
                }
            }
        }

        /// <summary>
        /// Holds a remembered history bar visibility. Nothing here copies IsHistoryBarVisible into
        /// it or restores from it, so code that hides and later restores the history bar must write
        /// and read it itself. It starts true, which matches the initial IsHistoryBarVisible.
        /// </summary>
        public bool IsHistoryVisiblePreviousState
        {
            get { return _isHistoryVisiblePreviousState; }
            set
            {
                if (_isHistoryVisiblePreviousState != value)
                {
                    _isHistoryVisiblePreviousState = value;
                    RaisePropertyChanged("IsHistoryVisiblePreviousState");
                }
            }
        }
        #endregion

        #region Frequency bar

        /// <summary>
        /// Use this to hide/show whole frequency bar
        /// </summary>
        public bool IsFrequencyBarVisible
        {
            // Hiding the whole bar does not change the flags for the button, panel, menu, grid or
            // text below. Each keeps its own value.
            get { return _isFrequencyBarVisible; }
            set
            {
                if (_isFrequencyBarVisible != value)
                {
                    _isFrequencyBarVisible = value;
                    RaisePropertyChanged("IsFrequencyBarVisible");
                }
            }
        }

        /// <summary>
        /// Use this to hide/show TimeFrameButton
        /// </summary>
        public bool IsTimeFrameButtonVisible
        {
            get { return _isTimeFrameButtonVisible; }
            set
            {
                if (_isTimeFrameButtonVisible != value)
                {
                    _isTimeFrameButtonVisible = value;
                    RaisePropertyChanged("IsTimeFrameButtonVisible");
                }
            }
        }

        /// <summary>
        /// Use this to hide/show TimeFrame Panel containing Zoom text
        /// </summary>
        public bool IsTimePeriodPanelVisible
        {
            get { return _isTimePeriodPanelVisible; }
            set
            {
                if (_isTimePeriodPanelVisible != value)
                {
                    _isTimePeriodPanelVisible = value;
                    RaisePropertyChanged("IsTimePeriodPanelVisible");
                }
            }
        }

        /// <summary>
        /// Use this to hide/show time framer menu
        /// </summary>
        public bool IsTimePeriodMenuVisible
        {
            get { return _isTimePeriodMenuVisible; }
            set
            {
                if (_isTimePeriodMenuVisible != value)
                {
                    _isTimePeriodMenuVisible = value;
                    RaisePropertyChanged("IsTimePeriodMenuVisible");
                }
            }
        }

        /// <summary>
        /// Use this to hide/show the grid and the line on the price pane
        /// </summary>
        public bool IsMainFrequencyGridVisible
        {
            get { return _isMainFrequencyGridVisible; }
            set
            {
                if (_isMainFrequencyGridVisible != value)
                {
                    _isMainFrequencyGridVisible = value;
                    RaisePropertyChanged("IsMainFrequencyGridVisible");
                }
            }
        }

        /// <summary>
        /// use this to hide/show the text displaying frequency type
        /// </summary>
        public bool IsFrequencyTextVisible
        {
            get { return _isFrequencyTextVisible; }
            set
            {
                if (_isFrequencyTextVisible != value)
                {
                    _isFrequencyTextVisible = value;
                    RaisePropertyChanged("IsFrequencyTextVisible");
                }
            }
        }
        #endregion

        #region Grid
        /// <summary>
        /// Use this to show/hide horizontal grid lines on the chart
        /// </summary>
        public bool IsHorizontalGridVisible
        {
            get { return _isHorizontalGridVisible; }
            set
            {
                if (_isHorizontalGridVisible != value)
                {
                    _isHorizontalGridVisible = value;
                    RaisePropertyChanged("IsHorizontalGridVisible");
                }
            }
        }

        /// <summary>
        /// Use this to show/hide vertical grid lines on the chart
        /// </summary>
        public bool IsVerticalGridVisible
        {
            get { return _isVerticalGridVisible; }
            set
            {
                if (_isVerticalGridVisible != value)
                {
                    _isVerticalGridVisible = value;
                    RaisePropertyChanged("IsVerticalGridVisible");
                }
            }
        }
        #endregion

        #region Margin
        /// <summary>
        /// Use this to show/hide the right axis margin on the main price pane
        /// </summary>
        public bool IsRightAxisMarginVisible
        {
            get { return _isRightAxisMarginVisible; }
            set
            {
                if (_isRightAxisMarginVisible != value)
                {
                    _isRightAxisMarginVisible = value;
                    RaisePropertyChanged("IsRightAxisMarginVisible");
                }
            }
        }

        /// <summary>
        /// Use this to show/hide the x axis margin on the main price pane
        /// </summary>
        public bool IsXAxisMarginVisible
        {
            get { return _isXAxisMarginVisible; }
            set
            {
                if (_isXAxisMarginVisible != value)
                {
                    _isXAxisMarginVisible = value;
                    RaisePropertyChanged("IsXAxisMarginVisible");
                }
            }
        }
        #endregion

        /// <summary>
        /// Use this to show/hide the last price label shown on y-axis of sub/main price pane
        /// </summary>
        public bool IsPriceLabelsVisible
        {
            get { return _isPriceLabelsVisible; }
            set
            {
                if (_isPriceLabelsVisible != value)
                {
                    _isPriceLabelsVisible = value;
                    RaisePropertyChanged("IsPriceLabelsVisible");
                }
            }
        }

        /// <summary>
        /// Starts true. Its name, backing field and notification string all use the same spelling,
        /// and that spelling must stay consistent across the three.
        /// </summary>
        public bool IsPricePaneMenuVisiable
        {
            get { return _isPricePaneMenuVisiable; }
            set
            {
                if (_isPricePaneMenuVisiable != value)
                {
                    _isPricePaneMenuVisiable = value;
                    RaisePropertyChanged("IsPricePaneMenuVisiable");
                }
            }
        }

        /// <summary>
        /// The backing field is _isDatePickerVisible, but the notification carries the property's
        /// name, IsDatePickersVisible, because that is the name bindings refer to.
        /// </summary>
        public bool IsDatePickersVisible
        {
            get { return _isDatePickerVisible; }
            set
            {
                if (_isDatePickerVisible != value)
                {
                    _isDatePickerVisible = value;
                    RaisePropertyChanged("IsDatePickersVisible");
                }
            }
        }

        /// <summary>
        /// Starts false, so setting it true is the first change that raises IsOverflowMenuVisible.
        /// </summary>
        public bool IsOverflowMenuVisible
        {
            get { return _isOverflowMenuVisible; }
            set
            {
                if (_isOverflowMenuVisible != value)
                {
                    _isOverflowMenuVisible = value;
                    RaisePropertyChanged("IsOverflowMenuVisible");
                }
            }
        }

        /// <summary>
        /// Starts true. It is independent of IsTimePeriodPanelVisible even though that panel is
        /// described as containing the zoom text, so hiding the panel leaves this flag unchanged.
        /// </summary>
        public bool IsZoomTextVisible
        {
            get{ return _isZoomTextVisible; }
            set
            {
                if (_isZoomTextVisible != value)
                {
                    _isZoomTextVisible = value;
                    RaisePropertyChanged("IsZoomTextVisible");
                }
            }
        }

        /// <summary>
        /// Public to read but settable only from this assembly through the internal setter. Outside
        /// readers still receive its change notifications. It starts false.
        /// </summary>
        public bool IsRecogniaServiceAvailable
        {
            get { return _isRecogniaServiceAvailable; }
            internal set
            {
                if (_isRecogniaServiceAvailable != value)
                {
                    _isRecogniaServiceAvailable = value;
                    RaisePropertyChanged("IsRecogniaServiceAvailable");
                }
            }
        }
    }
}
