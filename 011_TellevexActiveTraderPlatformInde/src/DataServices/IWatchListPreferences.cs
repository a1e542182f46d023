namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System.ComponentModel;

    /// <summary>
    /// The stored column layouts of the watch and position lists.
    /// </summary>
    public interface IWatchListPreferences : INotifyPropertyChanged
    {
        WatchListPreferencesData WatchListPreferencesData { get; set; }
    }

    /// <summary>
    /// Which list a watch-list preference belongs to: the kind of list and, for named lists, its
    /// key.
    /// </summary>
    public interface ISelectedWatchListInfo
    {
        WatchListPreferenceTypes PreferenceType { get; }

        string PreferenceKey { get; }
    }
}
