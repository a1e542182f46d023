/*
 * Four flags choosing which groups Preference.CopyFrom(src, options) copies: chart settings, time
 * frequency, events and indicators. All default to true. Setters call RaisePropertyChanged only on
 * a change, and CopyFrom copies all four from another instance.
 */
using Tellevex.Ralrivik.Commons;

namespace Tellevex.AdvancedChart.Common.Models
{
    public class SaveOptions:ObservableObject
    {
        public SaveOptions()
        {
            // The fields start false, so each assignment here is a real change and goes through
            // the notification path.
            SaveChartSettings = true;
            SaveEvents = true;
            SaveIndicators = true;
            SaveTimeFrequency = true;
        }

        private bool _saveChartSettings;
        public bool SaveChartSettings
        {
            get
            {
                return _saveChartSettings;
            }
            set
            {
                if (_saveChartSettings != value)
                {
                    _saveChartSettings = value;
                    RaisePropertyChanged("SaveChartSettings");
                }
            }
        }

        private bool _saveTimeFrequency;
        public bool SaveTimeFrequency
        {
            get
            {
                return _saveTimeFrequency;
            }
            set
            {
                if (_saveTimeFrequency != value)
                {
                    _saveTimeFrequency = value;
                    RaisePropertyChanged("SaveTimeFrequency");
                }
            }
        }
        private bool _saveEvents;

        public bool SaveEvents
        {
            get
            {
                return _saveEvents;
            }
            set
            {
                if (_saveEvents != value)
                {
                    _saveEvents = value;
                    RaisePropertyChanged("SaveEvents");
                }
            }
        }

        private bool _saveIndicators;
        public bool SaveIndicators
        {
            get
            {
                return _saveIndicators;
            }
            set
            {
                if (_saveIndicators != value)
                {
                    _saveIndicators = value;
                    RaisePropertyChanged("SaveIndicators");
                }
            }
        }

        /// <summary>
        /// src is not null checked, so a null argument throws; copying from itself is harmless
        /// because each setter ignores unchanged values.
        /// </summary>
        public void CopyFrom(SaveOptions src)
        {
            SaveTimeFrequency = src.SaveTimeFrequency;
            SaveIndicators = src.SaveIndicators;
            SaveEvents = src.SaveEvents;
            SaveChartSettings = src.SaveChartSettings;
        }
    }
}
