/*
 * Wraps one time period for a bound button: the name and caption are fixed when the entry is made,
 * while the checked and enabled flags can change and tell bindings only when their value really
 * changes.
 */
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Extensions;

namespace Tellevex.AdvancedChart.ViewModels
{
    /// <summary>
    /// One entry of the time period buttons: the period, its caption and whether it is the
    /// checked one. Tag is the period's member name.
    /// </summary>
    public class TimePeriodInfo : ViewModelBase
    {
        private bool _isChecked;
        /// <summary>
        /// Entries start enabled, so a new button can be clicked until something sets this to
        /// false.
        /// </summary>
        private bool _isEnabled = true;

        public TimePeriodInfo(TimePeriodType timePeriod)
        {
            TimePeriod = timePeriod;
            Tag = timePeriod.ToString();
            // The caption is read once here and Content is never set again, so it keeps this text
            // for the life of the entry.
            Content = timePeriod.GetDescription();
        }

        public TimePeriodType TimePeriod { get; private set; }

        public string Tag { get; private set; }

        public string Content { get; private set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Setting the same value again raises no PropertyChanged, so bound buttons are not
                // told of a change that did not happen.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }
    }
}
