/*
 * Keeps one live preferences object per section, keyed by an upper-case section name, with
 * built-in defaults created by the constructor. ReadAllPreferences takes stored Preference records
 * (name, version text and serialized value) and passes each matching one to ReadPreferences.
 * GetPreferences hands out whichever object is current. WATCHLIST and ORDERS have a registered
 * serializer and are updated in place; every other section is rebuilt with DataContractSerializer
 * and the new object replaces the map entry. After Dispose the map is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Solvenor.Infrastructure.BusinessObject;
using Solvenor.Infrastructure.Logger;
using Solvenor.Infrastructure.Preferences;
using Preferences.Model;

namespace Preferences.Services
{
    /// <summary>
    /// Class responsible for caching preferences.
    /// </summary>
    public class PreferencesCache
    {
        public PreferencesCache(ILogger logger)
        {
            this.logger = logger;
            CreatePreferenceMap(logger);
        }

        private readonly ILogger logger;

        private Dictionary<string, PreferenceData> preferenceMap;
        private void CreatePreferenceMap(ILogger log)
        {
            // Keys use the default case-sensitive comparer, so stored names must match exactly.
            // Records with names missing from this map are ignored.
            preferenceMap = new Dictionary<string, PreferenceData>()
            {
                {"NEWS", new PreferenceData(new NewsPreferences()) },
                {"CHART", new PreferenceData(new ChartPreferences()) }, 
                {"QUICKTRADE", new PreferenceData(new QuickTradePreferences()) }, 
                {"SYSTEM", new PreferenceData(new SystemPreferences()) }, 
                {"WATCHLIST", new PreferenceData(new WatchListPreferences(log), new WatchListPreferencesSerializer(log)) }, 
                {"ORDERS", new PreferenceData(new OrdersPreferences(log), new OrdersPreferencesSerializer(log)) }, 
                {"OPTIONCHAIN", new PreferenceData(new OptionChainPreferences()) }
            };
        }

        private PreferenceData GetPreferenceMap(string preferenceName)
        {
            PreferenceData data;

            // Returns null for a name that is not in the map.
            preferenceMap.TryGetValue(preferenceName, out data);

            return data;
        }

#pragma warning disable 1591
        /// <summary>
        /// Returns null for an unknown name. A null name makes TryGetValue throw
        /// ArgumentNullException, which is logged before null is returned.
        /// </summary>
        public IPreferences GetPreferences(string prefName, bool writePreferences = false)
#pragma warning restore 1591
        {
            PreferenceData data = null;

            try
            {
                if (preferenceMap.TryGetValue(prefName, out data))
                {
                    if (data != null)
                        return data.Preference;
                }
            }
            catch (ArgumentNullException ex)
            {
                logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }

            return null;
        }

#pragma warning disable 1591
        public void ReadAllPreferences(IEnumerable<Solvenor.Infrastructure.BusinessObject.Preference> preferences)
#pragma warning restore 1591
        {
            PreferenceData existingData;

            // Records with a null or empty Value are skipped, so that section keeps its default
            // object.
            foreach (Solvenor.Infrastructure.BusinessObject.Preference prefItem in preferences)
            {
                // The lookup runs outside the try, so an exception here ends the whole loop rather
                // than just skipping one record.
                if (preferenceMap.TryGetValue(prefItem.Name, out existingData))
                {
                    try
                    {
                        if (prefItem != null && !string.IsNullOrEmpty(prefItem.Value))
                        {
                            // Passes false because these records come from storage rather than
                            // built-in defaults.
                            ReadPreferences(existingData, prefItem, prefItem.Value, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                    }
                }
            }
        }

        public bool ReadPreferences(PreferenceData prefData, Solvenor.Infrastructure.BusinessObject.Preference prefItem, string serializedText, bool isDefault)
        {
            if (prefData != null && prefData.Serializer != null)
            {
                // Updates the existing object's data in place, leaving its Name, Version and
                // IsDefault unchanged.
                prefData.Serializer.UpdateFromSerializedText(prefData.Preference, serializedText);
            }
            else
            {
                var reader = XmlReader.Create(new StringReader(serializedText));
                // Uses the runtime type of the current entry, so the XML root must match that
                // class's contract, for example "News" for the NEWS entry.
                var serializer = new DataContractSerializer(preferenceMap[prefItem.Name].Preference.GetType());
                // PadLock is one static object, so only one such replacement runs at a time across
                // all sections.
                lock (prefData.Preference.PadLock)
                {
                    var pref = serializer.ReadObject(reader) as IPreferences;
                    // The stored record overrides Name and Version from the XML. Version text such
                    // as "1" parses to 1.0. XML that does not yield IPreferences leaves pref null,
                    // and this line then throws, which ReadAllPreferences catches and logs.
                    pref.Name = prefItem.Name;
                    pref.Version = double.Parse(prefItem.Version);
                    pref.IsDefault = isDefault;

                    // IsDirty is not a data member, so the new object starts with IsDirty false.
                    // Callers that obtained the old object through GetPreferences still hold the
                    // old one.
                    prefData.Preference = pref;
                }
            }

            // Returns false whenever the method completes; failures surface only as exceptions.
            return false;
        }

#pragma warning disable 1591
        public void Dispose()
#pragma warning restore 1591
        {
            // Once the map is null, any later call to another method of this cache throws
            // NullReferenceException.
            preferenceMap.Clear();
            preferenceMap = null;
        }

#pragma warning disable 1591
        /// <summary>
        /// Pairs a section's preferences object with an optional serializer. Serializer can be set
        /// only through the constructor, while Preference stays settable so ReadPreferences can
        /// swap in a freshly read object.
        /// </summary>
        public class PreferenceData
        {
            public PreferenceData(IPreferences pref)
            {
                Preference = pref;
            }

            public PreferenceData(IPreferences pref, IPreferenceDataSerializer prefSerializer)
            {
                Preference = pref;
                Serializer = prefSerializer;
            }

            public IPreferences Preference
            {
                get;
                set;
            }

            public IPreferenceDataSerializer Serializer
            {
                get;
                private set;
            }
        }
#pragma warning restore 1591
    }
}
