/*
 * View model for chart view options: a symbol-box flag that starts enabled, and a
 * ChartViewVisibility created fresh for each instance.
 */
using Tellevex.Ralrivik.Commons;

namespace Tellevex.AdvancedChart.Models
{
    public class ChartViewOptions : ViewModelBase
    {
        private bool _isSymbolBoxEnabled;

        public ChartViewOptions()
        {
            this.IsSymbolBoxEnabled = true;
            this.Visibilities = new ChartViewVisibility();
        }

        /// <summary>
        /// This is a plain auto-property, so replacing the Visibilities object raises no change
        /// notification.
        /// </summary>
        public ChartViewVisibility Visibilities { get; set; }

        public bool IsSymbolBoxEnabled
        {
            get
            {
                return _isSymbolBoxEnabled;
            }
            set
            {
                // Notifies only on an actual change, so assigning the current value raises no
                // PropertyChanged.
                if (_isSymbolBoxEnabled != value)
                {
                    _isSymbolBoxEnabled = value;
                    RaisePropertyChanged(() => IsSymbolBoxEnabled);
                }
            }
        }
    }
}
