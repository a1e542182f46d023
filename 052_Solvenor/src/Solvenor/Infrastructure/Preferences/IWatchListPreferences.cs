/*
 * Pairs an enum of watch-list preference kinds with a preferences contract that holds watch-list
 * data and a dirty-marking call.
 */
namespace Solvenor.Infrastructure.Preferences
{
    public enum WatchListPreferenceTypes
    {
        Default,
        DefaultCustom,
        DefaultPosition,
        Custom,
        Position,
        AllPositions
    }

    public interface IWatchListPreferences : IPreferences
    {
        WatchListPreferencesData PreferenceData { get; set; }

        void SetIsDirty();
    }
}
