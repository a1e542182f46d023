namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;

    /// <summary>
    /// Base of the preference classes (AlertPreferences, TradePreferences, …): each property reads
    /// and writes one key of a category in the shared preference data store, and
    /// UpdatePreference marks a category changed so that the preference service saves it (a
    /// value changed in place, such as a list, is not seen by the store otherwise).
    /// </summary>
    public abstract class BasePreferenceData : ObservableObject
    {
        private readonly IPreferenceDataStore _preferenceDataStore;

        protected BasePreferenceData(IPreferenceDataStore preferenceDataStore, ILog logger, bool presetUsage)
        {
            _preferenceDataStore = preferenceDataStore;
            Logger = logger;
            PresetUsage = presetUsage;
        }

        protected ILog Logger { get; private set; }

        /// <summary>
        /// Whether the class keeps preset lists (given by the subclass).
        /// </summary>
        protected bool PresetUsage { get; private set; }

        /// <summary>
        /// The stored preferences of a category, whose changes the subclasses follow.
        /// </summary>
        protected BusinessObjects.PreferenceData this[PreferenceType type]
        {
            get { return _preferenceDataStore[type]; }
        }

        /// <summary>
        /// The stored value of a key in a category; null when it was never set.
        /// </summary>
        protected object this[PreferenceType type, string key]
        {
            get { return _preferenceDataStore[type][key]; }
            set { _preferenceDataStore[type][key] = value; }
        }

        public void UpdatePreference(PreferenceType type)
        {
            _preferenceDataStore[type].DirtyFlag = true;
        }

        /// <summary>
        /// The value as T, or T's default when it is missing or of another type.
        /// </summary>
        protected static T SafeCast<T>(object value) where T : struct
        {
            return value is T ? (T)value : default(T);
        }
    }
}
