namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System.ComponentModel;

    /// <summary>
    /// The chart tool's stored settings (implemented by ChartPreferences); ChartViews holds the
    /// saved chart views as serialized text.
    /// </summary>
    public interface IChartPreferences : INotifyPropertyChanged
    {
        string ChartPreferenceVersion { get; set; }

        string DefaultViewName { get; set; }

        string LastUsedViewName { get; set; }

        string RecentIndicators { get; set; }

        string CurrentChartState { get; set; }

        string ChartViews { get; set; }

        string DrawingObjects { get; set; }
    }
}
