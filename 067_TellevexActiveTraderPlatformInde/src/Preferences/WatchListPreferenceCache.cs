using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// The working copy of the watch-list column layouts that the settings pane edits
    /// (WatchlistSettingsViewModel); Update hands the copy to the stored preferences, so edits
    /// reach the lists only when the user applies them.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WatchListPreferenceCache
    {
        [ImportingConstructor]
        public WatchListPreferenceCache([Import] IWatchListPreferences watchListPreferences)
        {
            WatchListPreferenceData = new WatchListPreferencesData(watchListPreferences.WatchListPreferencesData);
        }

        public WatchListPreferencesData WatchListPreferenceData { get; private set; }

        /// <summary>
        /// Stores the working copy as the watch-list preferences and starts a new copy from it.
        /// </summary>
        public void Update()
        {
            WatchListPreferenceData.UpdateWatchListPreferenceCache();
            WatchListPreferenceData = new WatchListPreferencesData(WatchListPreferenceData);
        }
    }
}
