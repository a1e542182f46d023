/*
 * A saved chart preference: bar scale and interval, history slider state, indicator string,
 * drawing objects, event marker flags, and nested ChartSettings, TimeScale and RecogniaPreference
 * objects created in the constructor. Scalar setters call RaisePropertyChanged only when the value
 * changes. Each event flag also raises ShowAllEvents, which is computed from those flags and
 * CanShowTLA. CopyFrom always copies the name, bar settings, slider state, drawing objects and
 * Recognia settings. Chart settings, event flags, indicators and time scale are copied only when
 * the matching SaveOptions flag is set.
 */
using Tellevex.AdvancedChart.Common.Extensions;
using Tellevex.Ralrivik.Commons;
using Tellevex.WealthLab.Enums;
using System.Xml.Serialization;

namespace Tellevex.AdvancedChart.Common.Models
{
    public class Preference : ObservableObject
    {
        private string _name;
        private BarScaleType _barScaleValue;
        private int _barInterval;
        private bool _isHistorySliderExpanded;
        private string _indicatorsStr;
        /// <summary>
        /// Not set in the constructor, so it starts false; it is excluded from XML serialization
        /// and not copied by CopyFrom.
        /// </summary>
        private bool _canShowTLA;
        private bool _showSplits;
        private bool _showDividends;
        private bool _showEarnings;
        private bool _showTaxLots;
        
        public Preference()
        {
            _barScaleValue = BarScaleType.DailyAtIntraday;
            _barInterval = 1;
            _isHistorySliderExpanded = true;
            _indicatorsStr = string.Empty;
            _showSplits = false;
            _showDividends = false;
            _showEarnings = false;
            _showTaxLots = false;
            // The nested objects are created here so that CopyFrom can call their own CopyFrom and
            // Name can read TimeScale without null checks.
            this.RecogniaPreference = new RecogniaPreference();
            this.TimeScale = new TimeScale();
            this.ChartSettings = new ChartSettings();
        }

        /// <summary>
        /// Chaining to the default constructor first ensures the nested objects exist before
        /// CopyFrom fills them, with every SaveOptions group enabled.
        /// </summary>
        public Preference(Preference src) : this()
        {
            CopyFrom(src);
        }

        [XmlIgnore]
        public bool CanShowTLA
        {
            get { return _canShowTLA; }
            set
            {
                if (_canShowTLA != value)
                {
                    _canShowTLA = value;
                    RaisePropertyChanged("CanShowTLA");
                }
            }
        }

        public string Name
        {
            get
            {
                // When the name is null or empty it is derived from the time scale's period and
                // cached in the field without a notification; assigning an empty name again makes
                // the next read derive it anew.
                if (string.IsNullOrEmpty(_name))
                    _name = TimeScale.TimePeriod.ToName();
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public BarScaleType BarScaleValue
        {
            get { return _barScaleValue; }
            set
            {
                if (_barScaleValue != value)
                {
                    _barScaleValue = value;
                    RaisePropertyChanged("BarScaleValue");
                }
            }
        }

        public int BarInterval
        {
            get
            {
                return _barInterval;
            }

            set
            {
                if (_barInterval != value)
                {
                    _barInterval = value;
                    RaisePropertyChanged("BarInterval");
                }
            }
        }

        public bool IsHistorySliderExpanded
        {
            get
            {
                return _isHistorySliderExpanded;
            }

            set
            {
                if (_isHistorySliderExpanded != value)
                {
                    _isHistorySliderExpanded = value;
                    RaisePropertyChanged("IsHistorySliderExpanded");
                }
            }
        }

        public string IndicatorsStr
        {
            get
            {
                return _indicatorsStr;
            }
            set
            {
                if (_indicatorsStr != value)
                {
                    _indicatorsStr = value;
                    RaisePropertyChanged("IndicatorsStr");
                }
            }
        }

        /// <summary>
        /// These auto properties raise no notification when replaced, and setting any of them to
        /// null breaks CopyFrom, and for TimeScale also Name.
        /// </summary>
        public ChartSettings ChartSettings { get; set; }

        public TimeScale TimeScale { get; set; }

        public RecogniaPreference RecogniaPreference { get; set; }

        #region Events
        public bool ShowSplits 
        { 
            get { return _showSplits; }
            set
            {
                if (_showSplits != value)
                {
                    _showSplits = value;
                    RaisePropertyChanged("ShowSplits");
                    // ShowAllEvents is computed, so each event flag setter also raises it to keep
                    // bindings on the combined value current.
                    RaisePropertyChanged("ShowAllEvents");
                }
            }
        }

        public bool ShowEarnings
        {
            get { return _showEarnings; }
            set
            {
                if (_showEarnings != value)
                {
                    _showEarnings = value;
                    RaisePropertyChanged("ShowEarnings");
                    RaisePropertyChanged("ShowAllEvents");
                }
            }
        }

        public bool ShowDividends
        {
            get { return _showDividends; }
            set
            {
                if (_showDividends != value)
                {
                    _showDividends = value;
                    RaisePropertyChanged("ShowDividends");
                    RaisePropertyChanged("ShowAllEvents");
                }
            }
        }

        public bool ShowTaxLots
        {
            get { return _showTaxLots; }
            set
            {
                if (_showTaxLots != value)
                {
                    _showTaxLots = value;
                    RaisePropertyChanged("ShowTaxLots");
                    RaisePropertyChanged("ShowAllEvents");
                }
            }
        }

        [XmlIgnore]
        public bool ShowAllEvents
        {
            get
            {
                // Tax lots count only when CanShowTLA is true. With dividends, earnings and splits
                // on and tax lots off, this returns false if CanShowTLA is true and true
                // otherwise.
                if (CanShowTLA)
                    return ShowDividends && ShowEarnings && ShowSplits && ShowTaxLots;
                return ShowDividends && ShowEarnings && ShowSplits;
            }

            set
            {
                // The guard compares with the computed value. If only splits is off, ShowAllEvents
                // is already false, so setting it false does nothing and dividends and earnings
                // stay on.
                if (ShowAllEvents != value)
                {
                    ShowDividends = value;
                    ShowEarnings = value;
                    ShowSplits = value;
                    // With CanShowTLA false the tax lot flag is left as it was.
                    if (CanShowTLA)
                        ShowTaxLots = value;
                }
            }
        }
        #endregion

        public string DrawingObjects { get; set; }

        public void CopyFrom(Preference src)
        {
            // Enables all four groups, so this overload copies everything.
            CopyFrom(src, new SaveOptions { SaveChartSettings = true, SaveEvents = true, SaveIndicators = true, SaveTimeFrequency = true});
        }

        public void CopyFrom(Preference src, SaveOptions options)
        {
            // src is not null checked. Reading src.Name may itself derive and cache src's name
            // from its time scale.
            Name = src.Name;
            BarScaleValue = src.BarScaleValue;
            BarInterval = src.BarInterval;
            IsHistorySliderExpanded = src.IsHistorySliderExpanded;
            DrawingObjects = src.DrawingObjects;

            // Recognia settings are copied whatever the options say.
            RecogniaPreference.CopyFrom(src.RecogniaPreference);

            if (options.SaveChartSettings)
                ChartSettings.CopyFrom(src.ChartSettings);

            if (options.SaveEvents)
            {
                ShowDividends = src.ShowDividends;
                ShowEarnings = src.ShowEarnings;
                ShowSplits = src.ShowSplits;
                // ShowTaxLots is copied regardless of CanShowTLA, which CopyFrom never copies.
                ShowTaxLots = src.ShowTaxLots;
            }

            if (options.SaveIndicators)
                IndicatorsStr = src.IndicatorsStr;

            if (options.SaveTimeFrequency)
                TimeScale.CopyFrom(src.TimeScale);
        }
    }
}
