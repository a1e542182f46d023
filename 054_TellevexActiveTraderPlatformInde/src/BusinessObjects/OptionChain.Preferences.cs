/*
 * Holds the option-chain defaults, all stored under the Session preference type: a data object
 * plus integer defaults for strategy, strike filter and expiration filter. Getters read through
 * the base indexer and fall back to a fixed default when nothing usable is stored.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using System.ComponentModel.Composition;
using System.Runtime.Serialization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Exported as a shared MEF part, so one instance per container backs every importer of
    /// IOptionChainPreferences.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [DataContract(Name = "OptionChain")]
    [Export(typeof(IOptionChainPreferences))]
    public class OptionChainPreferences : BasePreferenceData, IOptionChainPreferences
    {
        [ImportingConstructor]
        public OptionChainPreferences(IPreferenceDataStore preferenceDataStore, ILog logger) :
            base(preferenceDataStore, logger, true)
        {
        }

        [DataMember]
        public OptionChainPreferencesData PreferenceData
        {
            get
            {
                // A missing entry, or one of another type, is replaced by a new empty data object,
                // which is stored and returned. Later reads then get that same stored instance.
                return (this[PreferenceType.Session, "PreferenceData"] as OptionChainPreferencesData) ??
                       (OptionChainPreferencesData)(this[PreferenceType.Session, "PreferenceData"] = new OptionChainPreferencesData());
            }
            set { this[PreferenceType.Session, "PreferenceData"] = value; }
        }

        [DataMember]
        public int DefaultStrategy
        {
            // Strategy defaults to PutCall, strike filter to 6 and expiration filter to
            // Next3Months when the stored value is absent or not an integer.
            get { return GetIntegerValue(this[PreferenceType.Session, "DefaultStrategy"], (int)OptionStrategy.PutCall); }
            set { this[PreferenceType.Session, "DefaultStrategy"] = value; }
        }

        [DataMember]
        public int DefaultStrikeFilter
        {
            get { return GetIntegerValue(this[PreferenceType.Session, "DefaultStrikeFilter"], 6); }
            set { this[PreferenceType.Session, "DefaultStrikeFilter"] = value; }
        }

        [DataMember]
        public int DefaultExpirationFilter
        {
            get { return GetIntegerValue(this[PreferenceType.Session, "DefaultExpirationFilter"], (int)ExpirationDateFilter.Next3Months); }
            set { this[PreferenceType.Session, "DefaultExpirationFilter"] = value; }
        }

        private int GetIntegerValue(object storedValue, int defaultValue)
        {
            int i;
            // Parsing goes through ToString, so a stored int or numeric string both work. For
            // example, "12" gives 12, while null or "abc" gives the caller's default.
            return storedValue != null && int.TryParse(storedValue.ToString(), out i) ? i : defaultValue;
        }
    }
}
