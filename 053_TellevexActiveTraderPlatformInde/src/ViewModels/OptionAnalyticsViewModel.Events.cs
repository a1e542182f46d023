using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// The events the view model raises for its P&amp;L chart and probability bar, and the handler
    /// lists behind ProbabilityDataChanged and ZoomedIn.
    /// </summary>
    public partial class OptionAnalyticsViewModel
    {
        private EventHandler el;
        private EventHandler em;

        /// <summary>Raised when the probability bar's probability of profit changes.</summary>
        public event EventHandler PBarProbabilityOfProfitValueChanged;

        /// <summary>Raised when the selected point of the P&amp;L chart changes.</summary>
        public event EventHandler SelectedDataPointChanged;
    }
}
