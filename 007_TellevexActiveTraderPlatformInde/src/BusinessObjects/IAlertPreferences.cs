namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;
    using System.Collections.Generic;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

    /// <summary>
    /// The user's alert preferences as AlertPreferences stores them: the notification settings of
    /// each alert category, the chosen destinations, the sort choices and the EMS user ids by
    /// computer.
    /// </summary>
    public interface IAlertPreferences
    {
        Dictionary<string, string> EMSUserIdList { get; set; }

        Boolean IsTradeSortBySymbolSelected { get; set; }

        Boolean IsPriceSortBySymbolSelected { get; set; }

        AlertNotificationPreferenceData PriceAlertSettings { get; set; }

        AlertNotificationPreferenceData TradeAlertSettings { get; set; }

        AlertNotificationPreferenceData AccountAlertSettings { get; set; }

        AlertNotificationPreferenceData NewsAlertSettings { get; set; }

        AlertNotificationPreferenceData EducationAlertSettings { get; set; }

        AlertNotificationPreferenceData SystemAlertSettings { get; set; }

        List<AlertDestinationData> AlertDestinations { get; set; }
    }
}
