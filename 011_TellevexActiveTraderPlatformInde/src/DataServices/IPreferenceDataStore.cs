namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System.Collections.Generic;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

    /// <summary>
    /// The in-memory preference categories (implemented by PreferenceDataStore): the data of a
    /// category, created empty on first use, and its serialized form for saving and loading.
    /// Enumerating gives each category with its serialized data.
    /// </summary>
    public interface IPreferenceDataStore : IEnumerable<KeyValuePair<PreferenceType, string>>
    {
        PreferenceData this[PreferenceType type] { get; }

        string Serialize(PreferenceData context);

        PreferenceData Deserialize(string xmlString, PreferenceData preferenceData);
    }
}
