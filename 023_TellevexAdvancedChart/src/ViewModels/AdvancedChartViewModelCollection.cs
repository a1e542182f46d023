using System.Collections.ObjectModel;

namespace Tellevex.AdvancedChart.ViewModels
{
    /// <summary>
    /// The charts of the tabs, in tab order.
    /// </summary>
    public class AdvancedChartViewModelCollection : ObservableCollection<AdvancedChartViewModel>
    {
    }
}
