/*
 * Holds five visibility flags for chart view features, all starting true, and raises
 * PropertyChanged through ViewModelBase when they are set. The symbol-entry and save-chart setters
 * notify on every assignment. The export, print and save-as-image setters notify only when the
 * value changes.
 */
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.Ralrivik.Commons;

namespace Tellevex.AdvancedChart.Models
{
    public class ChartViewVisibility : ViewModelBase, IChartViewVisibility
    {
        private bool _isExportVisible;
        private bool _isPrintVisible;
        private bool _isSaveChartVisible;
        private bool _isSymbolEntryPanelVisibile;
        private bool _isSaveAsImageVisible;

        /// <summary>
        /// The first two defaults go through their setters and so raise PropertyChanged during
        /// construction. The other three are written straight to their fields and raise nothing.
        /// </summary>
        public ChartViewVisibility()
        {
            this.IsSymbolEntryPanelVisible = true;
            this.IsSaveChartVisible = true;
            this._isExportVisible = true;
            this._isPrintVisible = true;
            this._isSaveAsImageVisible = true;
        }

        public bool IsSymbolEntryPanelVisible
        {
            get
            {
                return _isSymbolEntryPanelVisibile;
            }
            set
            {
                // Raises PropertyChanged on every assignment, even when the new value equals the
                // old one; the save-chart setter below behaves the same way.
                _isSymbolEntryPanelVisibile = value;
                RaisePropertyChanged(() => IsSymbolEntryPanelVisible);
            }
        }

        public bool IsSaveChartVisible
        {
            get
            {
                return _isSaveChartVisible;
            }
            set
            {
                _isSaveChartVisible = value;
                RaisePropertyChanged(() => IsSaveChartVisible);
            }
        }

        public bool IsExportVisible
        {
            get { return _isExportVisible; }
            set
            {
                // Compares before writing, so assigning the same value again stays silent; print
                // and save-as-image follow the same pattern.
                if (_isExportVisible != value)
                {
                    _isExportVisible = value;

                    RaisePropertyChanged(() => IsExportVisible);
                }
            }
        }

        public bool IsPrintVisible
        {
            get { return _isPrintVisible; }
            set
            {
                if (_isPrintVisible != value)
                {
                    _isPrintVisible = value;

                    RaisePropertyChanged(() => IsPrintVisible);
                }
            }
        }

        public bool IsSaveAsImageVisible
        {
            get { return _isSaveAsImageVisible; }
            set
            {
                if (_isSaveAsImageVisible != value)
                {
                    _isSaveAsImageVisible = value;

                    RaisePropertyChanged(() => IsSaveAsImageVisible);
                }
            }
        }
    }
}
