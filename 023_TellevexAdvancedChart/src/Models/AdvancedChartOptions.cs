/*
 * Holds chart menu state as bindable properties: date and frequency enablement, zoom state,
 * dual-axis comparison, the comparison and normal check states, label abbreviation and which menu
 * groups have overflowed. Each setter raises PropertyChanged only when the value actually changes,
 * using a name string that must match the property. TechnicalAnalysisOverflowed is computed from
 * its own flag and two flags on the nested AdvancedChartVisibility, whose change events are
 * relayed so bindings re-read it.
 */
using System;
using System.ComponentModel;
using Tellevex.Ralrivik.Commons;

namespace Tellevex.AdvancedChart.Models
{
    public class AdvancedChartOptions : ViewModelBase
    {
        /// <summary>
        /// Backing fields default to false unless the constructor sets them; _isZoomOutEnabled is
        /// never set there, so zoom out starts disabled.
        /// </summary>
        private bool _isDowJonesChecked;
        private bool _isDualAxisComparisonEnabled;
        private bool _isFrequencyMenuEnabled;
        private bool _isFromDateEnabled;
        private bool _isNasdaqChecked;
        private bool _isNormalChecked;
        private bool _isSp500Checked;
        private bool _isToDateEnabled;
        /// <summary>
        /// Nullable, so the zoom-in state can also be null besides true and false.
        /// </summary>
        private bool? _isZoomInChecked;
        private bool _isZoomOutEnabled;
        private bool _isRestoreTechnicalAnalysisEnabled;
        private bool _showAbbrevateLabels;
        private bool _zoomOverflowed;
        private bool _settingsOverflowed;
        private bool _technicalAnalysisOverflowed;
        private bool _compareOverflowed;
        private bool _technicalAnalysisOverflowMenuVisible;

        /// <summary>
        /// The first four values go through property setters and the rest straight to fields. Since
        /// fields start false, the three true assignments raise PropertyChanged, while
        /// IsDualAxisComparisonEnabled = false raises nothing because the value is unchanged.
        /// </summary>
        public AdvancedChartOptions()
        {
            IsToDateEnabled = true;
            IsFromDateEnabled = true;
            IsFrequencyMenuEnabled = true;
            IsDualAxisComparisonEnabled = false;
            _isSp500Checked = false;
            _isZoomInChecked = false;
            // Normal mode starts checked and every comparison check starts cleared.
            _isNormalChecked = true;
            _isDowJonesChecked = false;
            _isNasdaqChecked = false;
            _isRestoreTechnicalAnalysisEnabled = false;
            _showAbbrevateLabels = false;
            _zoomOverflowed = false;
            _settingsOverflowed = false;
            _technicalAnalysisOverflowed = false;
            _compareOverflowed = false;
            // The subscription lets changes to the two visibility flags read by
            // TechnicalAnalysisOverflowed be re-announced as a change of that property.
            Visibilities = new AdvancedChartVisibility();
            Visibilities.PropertyChanged += Visibilities_PropertyChanged;
        }

        /// <summary>
        /// The constructor's handler is attached only to the instance it creates; an instance
        /// assigned later through this setter is not subscribed, so TechnicalAnalysisOverflowed
        /// would not be re-announced for it.
        /// </summary>
        public AdvancedChartVisibility Visibilities { get; set; } 

        public bool IsToDateEnabled
        {
            get { return _isToDateEnabled; }
            set
            {
                // Comparing first means re-assigning the current value raises no PropertyChanged;
                // every setter here uses the same guard.
                if (_isToDateEnabled != value)
                {
                    _isToDateEnabled = value;
                    // The string must equal the property name, or bound views will not refresh; a
                    // rename has to change both.
                    RaisePropertyChanged("IsToDateEnabled");
                }
            }
        }

        public bool IsFromDateEnabled
        {
            get { return _isFromDateEnabled; }
            set
            {
                if (_isFromDateEnabled != value)
                {
                    _isFromDateEnabled = value;
                    RaisePropertyChanged("IsFromDateEnabled");
                }
            }
        }

        public bool IsZoomOutEnabled
        {
            get { return _isZoomOutEnabled; }
            set
            {
                if (_isZoomOutEnabled != value)
                {
                    _isZoomOutEnabled = value;
                    RaisePropertyChanged("IsZoomOutEnabled");
                }
            }
        }

        public bool IsDualAxisComparisonEnabled
        {
            get { return _isDualAxisComparisonEnabled; }
            set
            {
                if (_isDualAxisComparisonEnabled != value)
                {
                    _isDualAxisComparisonEnabled = value;
                    RaisePropertyChanged("IsDualAxisComparisonEnabled");
                }
            }
        }

        public bool IsFrequencyMenuEnabled
        {
            get { return _isFrequencyMenuEnabled; }
            set
            {
                if (_isFrequencyMenuEnabled != value)
                {
                    _isFrequencyMenuEnabled = value;
                    RaisePropertyChanged("IsFrequencyMenuEnabled");
                }
            }
        }

        public bool IsDowJonesChecked
        {
            get { return _isDowJonesChecked; }
            set
            {
                if (_isDowJonesChecked != value)
                {
                    _isDowJonesChecked = value;
                    RaisePropertyChanged("IsDowJonesChecked");
                }
            }
        }

        public bool IsNasdaqChecked
        {
            get { return _isNasdaqChecked; }
            set
            {
                if (_isNasdaqChecked != value)
                {
                    _isNasdaqChecked = value;
                    RaisePropertyChanged("IsNasdaqChecked");
                }
            }
        }

        public bool IsSP500Checked
        {
            get { return _isSp500Checked; }
            set
            {
                if (_isSp500Checked != value)
                {
                    _isSp500Checked = value;
                    RaisePropertyChanged("IsSP500Checked");
                }
            }
        }

        public bool IsNormalChecked
        {
            get { return _isNormalChecked; }
            set
            {
                if (_isNormalChecked != value)
                {
                    _isNormalChecked = value;
                    RaisePropertyChanged("IsNormalChecked");
                }
            }
        }

        public bool? IsZoomInChecked
        {
            get { return _isZoomInChecked; }
            set
            {
                // Lifted comparison on bool? treats null as a distinct value, so going from false
                // to null, or from null to true, raises the event.
                if (_isZoomInChecked != value)
                {
                    _isZoomInChecked = value;
                    RaisePropertyChanged("IsZoomInChecked");
                }
            }
        }

        public bool IsRestoreTechnicalAnalysisEnabled
        {
            get { return _isRestoreTechnicalAnalysisEnabled; }
            set
            {
                if (_isRestoreTechnicalAnalysisEnabled != value)
                {
                    _isRestoreTechnicalAnalysisEnabled = value;
                    RaisePropertyChanged("IsRestoreTechnicalAnalysisEnabled");
                }
            }
        }

        /// <summary>
        /// The backing field is spelled differently, but the raised name matches the property,
        /// which is what bindings need.
        /// </summary>
        public bool ShowAbbreviateLabels
        {
            get
            {
                return _showAbbrevateLabels;
            }
            set
            {
                if (_showAbbrevateLabels != value)
                {
                    _showAbbrevateLabels = value;
                    RaisePropertyChanged("ShowAbbreviateLabels");
                }
            }
        }

        public bool ZoomOverflowed
        {
            get 
            {
                return _zoomOverflowed;
            }
            set
            {
                if (_zoomOverflowed != value)
                {
                    _zoomOverflowed = value;
                    this.RaisePropertyChanged("ZoomOverflowed");
                }
            }
        }

        public bool SettingsOverflowed
        {
            get
            {
                return _settingsOverflowed;
            }
            set
            {
                if (_settingsOverflowed != value)
                {
                    _settingsOverflowed = value;
                    this.RaisePropertyChanged("SettingsOverflowed");
                }
            }
        }

        public bool CompareOverflowed
        {
            get
            {
                return _compareOverflowed;
            }
            set
            {
                if (_compareOverflowed != value)
                {
                    _compareOverflowed = value;
                    this.RaisePropertyChanged("CompareOverflowed");
                }
            }
        }

        public bool TechnicalAnalysisOverflowed
        {
            get
            {
                // The stored flag is ANDed with both visibility flags; e.g. stored true with
                // IsRecogniaServiceAvailable false reads false.
                return (_technicalAnalysisOverflowed && Visibilities.IsTechnicalAnalysisVisible
                    && Visibilities.IsRecogniaServiceAvailable);
            }
            set
            {
                // The guard compares against the raw field, not the getter, so setting true while
                // a visibility flag is false still raises the event though the getter keeps
                // returning false.
                if (_technicalAnalysisOverflowed != value)
                {
                    _technicalAnalysisOverflowed = value;
                    this.RaisePropertyChanged("TechnicalAnalysisOverflowed");
                }
            }
        }

        /// <summary>
        /// Relays only these two property names as a TechnicalAnalysisOverflowed change, since the
        /// getter depends on them; other visibility changes are ignored here.
        /// </summary>
        void Visibilities_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsTechnicalAnalysisVisible") || e.PropertyName.Equals("IsRecogniaServiceAvailable"))
            {
                this.RaisePropertyChanged("TechnicalAnalysisOverflowed");
            }
        }
    }
}
