using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// The column layouts of the watch and position lists, kept in the preference data store under
    /// the WatchListPreference category. Shared, so every list and the settings pane see one set.
    /// </summary>
    [Export(typeof(IWatchListPreferences))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WatchListPreferences : BasePreferenceData, IWatchListPreferences
    {
        private const string PREF_WATCHLISTPREFERENCESDATA = "WatchListPreferencesData";

        [ImportingConstructor]
        public WatchListPreferences([Import] IPreferenceDataStore preferenceDataStore, [Import] ILog logger)
            : base(preferenceDataStore, logger, false)
        {
        }

        /// <summary>
        /// The stored layouts; an empty set is stored on first use, so callers never get null.
        /// </summary>
        public WatchListPreferencesData WatchListPreferencesData
        {
            get
            {
                var data = this[PreferenceType.WatchListPreference, PREF_WATCHLISTPREFERENCESDATA] as WatchListPreferencesData;
                if (data == null)
                {
                    data = new WatchListPreferencesData();
                    this[PreferenceType.WatchListPreference, PREF_WATCHLISTPREFERENCESDATA] = data;
                }

                return data;
            }
            set
            {
                this[PreferenceType.WatchListPreference, PREF_WATCHLISTPREFERENCESDATA] = value;
                UpdatePreference(PreferenceType.WatchListPreference);
                RaisePropertyChanged(PREF_WATCHLISTPREFERENCESDATA);
            }
        }
    }
}
