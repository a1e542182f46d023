/*
 * Exposes typed global settings stored in the shared preference store, split between the
 * platform-independent and platform-dependent PreferenceType buckets. Each property reads or
 * writes one named value through the base class's two-part indexer (bucket, key). When the store
 * has no value, the getter returns a built-in default, or one taken from the theme manager or
 * configuration, and does not write that default back. The store and logger come in through the
 * constructor, while the theme manager and configuration are property imports that are resolved
 * lazily. MigratePreferences is the single hook that changes a stored setting during version
 * migration.
 */
using System;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using ILog = Tellevex.Kali.Common.Abstractions.ILog;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Shared creation means the container builds one instance, and both the IGlobalPreferences and
    /// IPreferenceMigration contracts resolve to it.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IGlobalPreferences))]
    [Export(typeof(IPreferenceMigration))]
    public class GlobalPreferences : BasePreferenceData, IGlobalPreferences, IPreferenceMigration
    {
        #region Constants

        /// <summary>
        /// Returned by AutoSaveLayout only when nothing is stored under its key.
        /// </summary>
        private const bool DefaultAutoSaveLayoutPreference = false;

        #endregion

        #region Private Fields

        /// <summary>
        /// These fields hold the first index for most properties. Other properties pass
        /// PreferenceType.PlatformDependent directly, and both routes reach the same bucket as long
        /// as the fields are not reassigned.
        /// </summary>
        private PreferenceType _platformIndependentPreference = PreferenceType.PlatformIndependent;

        private PreferenceType _platformDependentPreference = PreferenceType.PlatformDependent;

        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// The third base argument is passed unchanged. ThemeManager and Configuration are not set
        /// yet while this runs, because they are property imports.
        /// </summary>
        [ImportingConstructor]
        public GlobalPreferences([Import] IPreferenceDataStore preferenceDataStore, [Import]ILog logger)
            : base(preferenceDataStore, logger, true)
        { }

        #endregion

        #region Imports

        /// <summary>
        /// Lazy defers creating the import until .Value is first read. Here that happens only in
        /// the ThemePreference getter, and only when no theme has been stored.
        /// </summary>
        [Import]
        public Lazy<IThemeManager> ThemeManager { get; set; }

        [Import]
        public Lazy<IConfiguration> Configuration { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Like the other getters, this returns a default (0.0) when the key is absent. The direct
        /// unbox cast means the stored object must be a boxed double. A boxed int or string throws
        /// InvalidCastException.
        /// </summary>
        public double ESCAUserAgreementVersion
        {
            get
            {
                object escaUserAgreementValue = this[_platformIndependentPreference, "ESCAUserAgreementVersion"];
                if (escaUserAgreementValue == null)
                {
                    return 0.0;
                }
                return (double)escaUserAgreementValue;
            }
            set
            {
                this[_platformIndependentPreference, "ESCAUserAgreementVersion"] = value;
            }
        }

        public string DefaultAccountNumber
        {
            get
            {
                object defaultAccountNumberValue = this[_platformIndependentPreference, "DefaultAccountNumber"];
                if (defaultAccountNumberValue == null)
                {
                    return string.Empty;
                }
                return (string)defaultAccountNumberValue;
            }
            set
            {
                this[_platformIndependentPreference, "DefaultAccountNumber"] = value;
            }
        }

        public string UpgradeInfo
        {
            get
            {
                object upgradeInfoValue = this[PreferenceType.PlatformDependent, "UpgradeInfo"];
                if (upgradeInfoValue == null)
                {
                    return string.Empty;
                }
                return (string)upgradeInfoValue;
            }
            set
            {
                this[PreferenceType.PlatformDependent, "UpgradeInfo"] = value;
            }
        }

        /// <summary>
        /// The stored key is spelled "RolloutPercent", unlike the property name. Changing the key
        /// string would orphan values already saved under the old spelling.
        /// </summary>
        public double RollOutPercent
        {
            get
            {
                object rollOutPercentValue = this[PreferenceType.PlatformDependent, "RolloutPercent"];
                if (rollOutPercentValue == null)
                {
                    return 0.0;
                }
                return (double)rollOutPercentValue;
            }
            set
            {
                this[PreferenceType.PlatformDependent, "RolloutPercent"] = value;
            }
        }

        /// <summary>
        /// DateTime.MinValue stands for "never set", so callers compare against it instead of null.
        /// </summary>
        public DateTime LastUpgradeRequestDate
        {
            get
            {
                object lastUpgradeDateTimeValue = this[PreferenceType.PlatformDependent, "LastUpgradeRequestDate"];
                if (lastUpgradeDateTimeValue == null)
                {
                    return DateTime.MinValue;
                }
                return (DateTime)lastUpgradeDateTimeValue;
            }
            set
            {
                this[PreferenceType.PlatformDependent, "LastUpgradeRequestDate"] = value;
            }
        }

        public DateTime AlertTriggerDateTime
        {
            get
            {
                object alertTriggerDateTimeValue = this[PreferenceType.PlatformDependent, "AlertTriggerDateTime"];
                if (alertTriggerDateTimeValue == null)
                {
                    return DateTime.MinValue;
                }
                return (DateTime)alertTriggerDateTimeValue;
            }
            set
            {
                this[PreferenceType.PlatformDependent, "AlertTriggerDateTime"] = value;
            }
        }

        /// <summary>
        /// Precedence: a stored value wins, then the configuration entry, then "Streaming". The
        /// configuration lookup runs on every get until a value has been set.
        /// </summary>
        public string DefaultFrequency
        {
            get
            {
                object defaultFrequencyValue = this[_platformDependentPreference, "DefaultFrequency"];
                if (defaultFrequencyValue != null)
                {
                    return (string)defaultFrequencyValue;
                }
                // If the configuration dictionary lacks the key, TryGetValue sets defaultFrequency
                // to null, so "Streaming" is applied again on return.
                var defaultFrequency = "Streaming";
                (Configuration.Value.GetDictionary("GlobalSettings.Windows")).TryGetValue("DefaultMarketUpdateFrequency", out defaultFrequency);
                return defaultFrequency ?? "Streaming";
            }
            set
            {
                this[_platformDependentPreference, "DefaultFrequency"] = value;
            }
        }
        public string SessionTimeout
        {
            get
            {
                return "10 hours";
            }
            set
            {

            }
        }
        /// <summary>
        /// The fallback is read from ThemeManager.BlackTheme on each get and is never persisted.
        /// </summary>
        public string ThemePreference
        {
            get
            {
                object themePreferenceValue = this[_platformIndependentPreference, "ThemePreference"];
                if (themePreferenceValue == null)
                {
                    return ThemeManager.Value.BlackTheme;
                }
                return (string)themePreferenceValue;
            }
            set
            {
                this[_platformIndependentPreference, "ThemePreference"] = value;
            }
        }

        public string SideBarPreference
        {
            get
            {
                object sideBarValue = this[_platformDependentPreference, "SideBarPreference"];
                if (sideBarValue == null)
                {
                    return "Right";
                }
                return (string)sideBarValue;
            }
            set
            {
                this[_platformDependentPreference, "SideBarPreference"] = value;
            }
        }

        /// <summary>
        /// The default of 1 applies only when nothing is stored. Stored values have always passed
        /// through the setter's rounding.
        /// </summary>
        public double ZoomLevel
        {
            get
            {
                object zoomLevelValue = this[_platformDependentPreference, "ZoomLevel"];
                if (zoomLevelValue == null)
                {
                    return 1;
                }
                return (double)zoomLevelValue;
            }
            set
            {
                // The setter snaps the value to the nearest multiple of this step. For example,
                // 1.2 / 0.09091 ≈ 13.2, which rounds to 13, giving 13 × 0.09091 = 1.18183.
                // Math.Round's default midpoint rounding is to even.
                double step = 0.09091;
                double result = Math.Round(value / step) * step;
                this[_platformDependentPreference, "ZoomLevel"] = result;
            }
        }

        public bool ShowMarketTicker
        {
            get
            {
                object showMarketTickerValue = this[_platformIndependentPreference, "ShowMarketTicker"];
                if (showMarketTickerValue == null)
                {
                    return true;
                }
                return (bool)showMarketTickerValue;
            }
            set
            {
                this[_platformIndependentPreference, "ShowMarketTicker"] = value;
            }
        }

        /// <summary>
        /// Unlike the double and string getters, the bool settings here convert through
        /// BasePreferenceData.SafeCast rather than a direct unbox.
        /// </summary>
        public bool SortAccountsByName
        {
            get
            {
                object sortAccountsByNameValue = this[_platformIndependentPreference, "SortAccountsByName"];
                if (sortAccountsByNameValue == null)
                {
                    return false;
                }
                return BasePreferenceData.SafeCast<bool>(sortAccountsByNameValue);
            }
            set
            {
                this[_platformIndependentPreference, "SortAccountsByName"] = value;
            }
        }

        public bool AutoSaveLayout
        {
            get
            {
                object autoSaveLayoutValue = this[PreferenceType.PlatformDependent, "AutoSaveLayout"];
                if (autoSaveLayoutValue == null)
                {
                    return DefaultAutoSaveLayoutPreference;
                }
                return BasePreferenceData.SafeCast<bool>(autoSaveLayoutValue);
            }
            set
            {
                this[PreferenceType.PlatformDependent, "AutoSaveLayout"] = value;
            }
        }

        /// <summary>
        /// The property and the stored key "PromptSaveLayoutOnLogout" have different names. The
        /// default is true when the key is absent.
        /// </summary>
        public bool PromptSaveLayout
        {
            get
            {
                object promptSaveLayoutValue = this[PreferenceType.PlatformDependent, "PromptSaveLayoutOnLogout"];
                if (promptSaveLayoutValue == null)
                {
                    return true;
                }
                return BasePreferenceData.SafeCast<bool>(promptSaveLayoutValue);
            }
            set
            {
                this[PreferenceType.PlatformDependent, "PromptSaveLayoutOnLogout"] = value;
            }
        }

        public double WelcomeWindowVersion
        {
            get
            {
                object welcomeWindowVersionValue = this[_platformIndependentPreference, "WelcomeWindowVersion"];
                if (welcomeWindowVersionValue == null)
                {
                    return 0.0;
                }
                return (double)welcomeWindowVersionValue;
            }
            set
            {
                this[_platformIndependentPreference, "WelcomeWindowVersion"] = value;
            }
        }

        /// <summary>
        /// Only when both versions are null does this set SortAccountsByName to true and report
        /// true. In every other case it writes nothing and returns false.
        /// </summary>
        public bool MigratePreferences(Version activeTraderVersion, Version productVersion)
        {
            if (activeTraderVersion == null && productVersion == null)
            {
                this.SortAccountsByName = true;
                return true;
            }
            return false;
        }
        #endregion
    }
}
