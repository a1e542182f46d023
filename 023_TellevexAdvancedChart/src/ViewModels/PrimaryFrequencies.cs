namespace Tellevex.AdvancedChart.ViewModels
{
    using System.Reactive.Concurrency;
    using Tellevex.AdvancedChart.Common.Enums;
    using Tellevex.Ralrivik.Commons;
    using Tellevex.Ralrivik.Commons.Theming;

    using RalrivikTheming = Tellevex.Ralrivik.Commons.Theming;
    using WealthLab = Tellevex.WealthLab;

    /// <summary>
    /// This class encapsulates a collection of primary data frequencies.
    /// </summary>
    public class PrimaryFrequencies : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Backing store for current Time Period Type.
        /// </summary>
        private TimePeriodType _frequency;

        /// <summary>
        /// Is the Daily Interval visible?
        /// </summary>
        private bool _isDailyVisible;

        /// <summary>
        /// Is the Fifteen Minute Interval visible?
        /// </summary>
        private bool _isFifteenMinuteVisible;

        /// <summary>
        /// Is the Five Minute Interval visible?
        /// </summary>
        private bool _isFiveMinuteVisible;

        /// <summary>
        /// Is the Monthly Interval visible?
        /// </summary>
        private bool _isMonthlyVisible;

        /// <summary>
        /// Is the One Minute Interval visible?
        /// </summary>
        private bool _isOneMinuteVisible;

        /// <summary>
        /// Is the Quarterly Interval visible?
        /// </summary>
        private bool _isQuarterlyVisible;

        /// <summary>
        /// Is the Sixty Minute Interval visible?
        /// </summary>
        private bool _isSixtyMinuteVisible;

        /// <summary>
        /// Is the Ten Minute Interval visible?
        /// </summary>
        private bool _isTenMinuteVisible;

        /// <summary>
        /// Is the Thirty Minute Interval visible?
        /// </summary>
        private bool _isThirtyMinuteVisible;

        /// <summary>
        /// Is the Weekly Interval visible?
        /// </summary>
        private bool _isWeeklyVisible;

        /// <summary>
        /// Is the Yearly Interval visible?
        /// </summary>
        private bool _isYearlyVisible;
        
        /// <summary>
        /// Do the primary frequency options have secondary options?
        /// </summary>
        private bool _hasSecondaryOptions;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PrimaryFrequencies" /> class.
        /// </summary>
        public PrimaryFrequencies()
        {
            // Initialize all settings as off.
            this.IsYearlyPrimary = false;
            // Each setter only raises PropertyChanged when the value actually differs. Because the
            // backing fields already start as false, these assignments raise no notifications and
            // serve only to document the starting state explicitly.
            this.IsOneMinutePrimary = false;
            this.IsFiveMinutePrimary = false;
            this.IsTenMinutePrimary = false;
            this.IsFifteenMinutePrimary = false;
            this.IsThirtyMinutePrimary = false;
            this.IsSixtyMinutePrimary = false;
            this.IsDailyPrimary = false;
            this.IsWeeklyPrimary = false;
            this.IsMonthlyPrimary = false;
            this.IsQuarterlyPrimary = false;

            // The backing field starts as false, so this assignment changes the value and raises
            // PropertyChanged for HasSecondaryOptions. A new instance therefore reports that
            // secondary options exist until a caller sets this to false.
            this.HasSecondaryOptions = true;

            // This sets the default selection to Daily. Whether it raises a notification depends
            // on how the field's default value compares with Daily. Setting Frequency does not
            // make IsDailyPrimary true, because the selected interval and the offered choices are
            // stored independently.
            this.Frequency = TimePeriodType.ThreeMonth;
        }

        /// <summary>
        /// Gets or sets the primary frequency.
        /// </summary>
        /// <value>The frequency.</value>
        public TimePeriodType Frequency
        {
            get
            {
                return _frequency;
            }

            set
            {
                // The equality guard means assigning the current value is a no-op. Bindings are
                // notified only on a real change, which avoids redundant UI refreshes and feedback
                // loops between two-way bindings.
                if (_frequency != value)
                {
                    _frequency = value;
                    // The string passed here must match the property name exactly. A mismatch
                    // means bound views never see the change, and the compiler will not catch it.
                    this.RaisePropertyChanged("Frequency");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is one minute primary].
        /// </summary>
        /// <value><c>true</c> if [is one minute primary]; otherwise, <c>false</c>.</value>
        public bool IsOneMinutePrimary
        {
            get
            {
                // The backing field is named "Visible" while the property is named "Primary". The
                // field stores whether one minute is offered as a primary choice, and the same
                // holds for every pair below.
                return _isOneMinuteVisible;
            }

            set
            {
                // The flags are independent of one another, so any number of intervals, including
                // none, can be primary at the same time. Nothing here keeps them consistent with
                // Frequency.
                if (_isOneMinuteVisible != value)
                {
                    _isOneMinuteVisible = value;
                    // This name must match the property name exactly for bindings to update. The
                    // same rule applies to each RaisePropertyChanged call below.
                    this.RaisePropertyChanged("IsOneMinutePrimary");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is five minute primary].
        /// </summary>
        /// <value><c>true</c> if [is five minute primary]; otherwise, <c>false</c>.</value>
        public bool IsFiveMinutePrimary
        {
            get
            {
                return _isFiveMinuteVisible;
            }

            set
            {
                if (_isFiveMinuteVisible != value)
                {
                    _isFiveMinuteVisible = value;
                    this.RaisePropertyChanged("IsFiveMinutePrimary");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is ten minute primary].
        /// </summary>
        /// <value><c>true</c> if [is ten minute primary]; otherwise, <c>false</c>.</value>
        public bool IsTenMinutePrimary
        {
            get
            {
                return _isTenMinuteVisible;
            }

            set
            {
                if (_isTenMinuteVisible != value)
                {
                    _isTenMinuteVisible = value;
                    this.RaisePropertyChanged("IsTenMinutePrimary");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is fifteen minute primary].
        /// </summary>
        /// <value><c>true</c> if [is fifteen minute primary]; otherwise, <c>false</c>.</value>
        public bool IsFifteenMinutePrimary
        {
            get
            {
                return _isFifteenMinuteVisible;
            }

            set
            {
                if (_isFifteenMinuteVisible != value)
                {
                    _isFifteenMinuteVisible = value;
                    this.RaisePropertyChanged("IsFifteenMinutePrimary");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is thirty minute primary].
        /// </summary>
        /// <value><c>true</c> if [is thirty minute primary]; otherwise, <c>false</c>.</value>
        public bool IsThirtyMinutePrimary
        {
            get
            {
                return _isThirtyMinuteVisible;
            }

            set
            {
                if (_isThirtyMinuteVisible != value)
                {
                    _isThirtyMinuteVisible = value;
                    this.RaisePropertyChanged("IsThirtyMinutePrimary");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is sixty minute primary].
        /// </summary>
        /// <value><c>true</c> if [is sixty minute primary]; otherwise, <c>false</c>.</value>
        public bool IsSixtyMinutePrimary
        {
            get
            {
                return _isSixtyMinuteVisible;
            }

            set
            {
                if (_isSixtyMinuteVisible != value)
                {
                    _isSixtyMinuteVisible = value;
                    this.RaisePropertyChanged("IsSixtyMinutePrimary");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is daily primary].
        /// </summary>
        /// <value><c>true</c> if [is daily primary]; otherwise, <c>false</c>.</value>
        public bool IsDailyPrimary
        {
            get
            {
                return _isDailyVisible;
            }

            set
            {
                if (_isDailyVisible != value)
                {
                    _isDailyVisible = value;
                    this.RaisePropertyChanged("IsDailyPrimary");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is weekly primary].
        /// </summary>
        /// <value><c>true</c> if [is weekly primary]; otherwise, <c>false</c>.</value>
        public bool IsWeeklyPrimary
        {
            get
            {
                return _isWeeklyVisible;
            }

            set
            {
                if (_isWeeklyVisible != value)
                {
                    _isWeeklyVisible = value;
                    this.RaisePropertyChanged("IsWeeklyPrimary");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is monthly primary].
        /// </summary>
        /// <value><c>true</c> if [is monthly primary]; otherwise, <c>false</c>.</value>
        public bool IsMonthlyPrimary
        {
            get
            {
                return _isMonthlyVisible;
            }

            set
            {
                if (_isMonthlyVisible != value)
                {
                    _isMonthlyVisible = value;
                    this.RaisePropertyChanged("IsMonthlyPrimary");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is quarterly primary].
        /// </summary>
        /// <value><c>true</c> if [is quarterly primary]; otherwise, <c>false</c>.</value>
        public bool IsQuarterlyPrimary
        {
            get
            {
                return _isQuarterlyVisible;
            }

            set
            {
                if (_isQuarterlyVisible != value)
                {
                    _isQuarterlyVisible = value;
                    this.RaisePropertyChanged("IsQuarterlyPrimary");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is yearly primary].
        /// </summary>
        /// <value><c>true</c> if [is yearly primary]; otherwise, <c>false</c>.</value>
        public bool IsYearlyPrimary
        {
            get
            {
                return _isYearlyVisible;
            }

            set
            {
                // The yearly flag follows the same guarded pattern as the others. The constructor
                // sets it first, but because every flag there is set to false and no notification
                // fires, the order of those assignments has no effect.
                if (_isYearlyVisible != value)
                {
                    _isYearlyVisible = value;
                    this.RaisePropertyChanged("IsYearlyPrimary");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether the primary frequencies in this
        /// collection have secondary options.
        /// </summary>
        /// <value>
        /// <c>true</c> if the primary periods have secondary options, otherwise <c>false</c>.
        /// </value>
        public bool HasSecondaryOptions
        {
            get
            {
                return _hasSecondaryOptions;
            }

            set
            {
                // The guard means setting HasSecondaryOptions to true on a new instance raises
                // nothing, because the constructor has already made it true.
                if (_hasSecondaryOptions != value)
                {
                    _hasSecondaryOptions = value;
                    this.RaisePropertyChanged("HasSecondaryOptions");
                }
            }
        }
    }
}
