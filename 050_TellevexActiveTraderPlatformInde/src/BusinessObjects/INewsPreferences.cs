using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The News tool's stored preferences (NewsPreferences): saved searches, the bands left open
    /// and the providers chosen in the news settings.
    /// </summary>
    public interface INewsPreferences : INotifyPropertyChanged
    {
        ObservableCollection<NewsPreferenceData> SavedSearches { get; set; }

        ObservableCollection<NewsPreferenceData> OpenBands { get; set; }

        string ProvidersInPreferences { get; set; }
    }
}
