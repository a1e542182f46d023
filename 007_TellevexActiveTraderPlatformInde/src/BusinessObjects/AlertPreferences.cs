/*
 * Exposes alert-related settings through the two-key indexer inherited from BasePreferenceData,
 * with a preference type (User or Instrument) and a string name as keys. MEF exports it as one
 * shared IAlertPreferences instance. The constructor gives each of the six notification categories
 * a pop-up-on, "Chime" tone default when its getter comes back null. After that, those getters
 * return an object unless a caller later assigns null. Of all the setters, only the EMS user id
 * setter calls UpdatePreference. The others only write the indexer.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.Kali.Common.Abstractions;

    [Export(typeof(IAlertPreferences))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AlertPreferences : BasePreferenceData, IAlertPreferences
    {
        /// <summary>
        /// The defaults run after the base constructor, so entries the base already exposes are
        /// kept. Because each getter uses an "as" cast, an entry holding an object of another type
        /// also reads as null and gets overwritten with the default.
        /// </summary>
        [ImportingConstructor]
        public AlertPreferences([Import] IPreferenceDataStore preferenceDataStore,
            [Import] ILog logger)
            : base(preferenceDataStore, logger, true)
        {
            // Set default values for AlertSettings First time
            if(PriceAlertSettings == null)
            {
                // Each category gets its own new instance, so editing one category's object never
                // changes another's.
                PriceAlertSettings = new AlertNotificationPreferenceData { IsPopUpSelected = true, SelectedTone = "Chime" };
            }
            if (TradeAlertSettings == null)
            {
                TradeAlertSettings = new AlertNotificationPreferenceData { IsPopUpSelected = true, SelectedTone = "Chime" };
            }
            if (AccountAlertSettings == null)
            {
                AccountAlertSettings = new AlertNotificationPreferenceData { IsPopUpSelected = true, SelectedTone = "Chime" };
            }
            if (NewsAlertSettings == null)
            {
                NewsAlertSettings = new AlertNotificationPreferenceData { IsPopUpSelected = true, SelectedTone = "Chime" };
            }
            if (EducationAlertSettings == null)
            {
                EducationAlertSettings = new AlertNotificationPreferenceData { IsPopUpSelected = true, SelectedTone = "Chime" };
            }
            if (SystemAlertSettings == null)
            {
                SystemAlertSettings = new AlertNotificationPreferenceData { IsPopUpSelected = true, SelectedTone = "Chime" };
            }
        }

        /// <summary>
        /// Store EMS User Id Dictionary for username and message id emsUserId, messageId
        /// </summary>
        public Dictionary<string, string> EMSUserIdList
        {
            get
            {
                // A missing entry, or one of another type, yields null. In that case an empty
                // dictionary is created and assigned through the setter below. That means the
                // first read can also write the indexer and call UpdatePreference.
                var emsUserIdDictionary = this[PreferenceType.User, "EMSUserIdList"] as Dictionary<string, string>;
                if(emsUserIdDictionary == null)
                {
                    emsUserIdDictionary = new Dictionary<string, string>();
                    EMSUserIdList = emsUserIdDictionary;
                }
                return emsUserIdDictionary;
            }
            set
            {
                this[PreferenceType.User, "EMSUserIdList"] = value;
                // This setter follows the write with UpdatePreference for the User group. The
                // other setters in this class skip that call.
                UpdatePreference(PreferenceType.User);
            }
        }

        /// <summary>
        /// The two sort flags live in the Instrument group, while the notification settings live in
        /// the User group.
        /// </summary>
        public Boolean IsTradeSortBySymbolSelected
        {
            get
            {
                return SafeCast<Boolean>(this[PreferenceType.Instrument, "IsTradeSortBySymbolSelected"]);
            }
            set
            {
                this[PreferenceType.Instrument, "IsTradeSortBySymbolSelected"] = value;
            }
        }

        public Boolean IsPriceSortBySymbolSelected
        {
            get
            {
                return SafeCast<Boolean>(this[PreferenceType.Instrument, "IsPriceSortBySymbolSelected"]);
            }
            set
            {
                this[PreferenceType.Instrument, "IsPriceSortBySymbolSelected"] = value;
            }
        }

        //use settings in user pref
        public AlertNotificationPreferenceData PriceAlertSettings
        {
            get { return this[PreferenceType.User, "PriceAlertSettings"] as AlertNotificationPreferenceData; }
            set { this[PreferenceType.User, "PriceAlertSettings"] = value; }
        }

        public AlertNotificationPreferenceData TradeAlertSettings
        {
            get { return this[PreferenceType.User, "TradeAlertSettings"] as AlertNotificationPreferenceData; }
            set { this[PreferenceType.User, "TradeAlertSettings"] = value; }
        }

        public AlertNotificationPreferenceData AccountAlertSettings
        {
            get { return this[PreferenceType.User, "AccountAlertSettings"] as AlertNotificationPreferenceData; }
            set { this[PreferenceType.User, "AccountAlertSettings"] = value; }
        }

        public AlertNotificationPreferenceData NewsAlertSettings
        {
            get { return this[PreferenceType.User, "NewsAlertSettings"] as AlertNotificationPreferenceData; }
            set { this[PreferenceType.User, "NewsAlertSettings"] = value; }
        }

        public AlertNotificationPreferenceData EducationAlertSettings
        {
            get { return this[PreferenceType.User, "EducationAlertSettings"] as AlertNotificationPreferenceData; }
            set { this[PreferenceType.User, "EducationAlertSettings"] = value; }
        }

        public AlertNotificationPreferenceData SystemAlertSettings
        {
            get { return this[PreferenceType.User, "SystemAlertSettings"] as AlertNotificationPreferenceData; }
            set { this[PreferenceType.User, "SystemAlertSettings"] = value; }
        }

        /// <summary>
        /// Also kept in the Instrument group, and the constructor gives it no default, so this can
        /// return null.
        /// </summary>
        public List<AlertDestinationData> AlertDestinations
        {
            get { return this[PreferenceType.Instrument, "AlertDestinations"] as List<AlertDestinationData>; }
            set { this[PreferenceType.Instrument, "AlertDestinations"] = value; }
        }
    }
}
