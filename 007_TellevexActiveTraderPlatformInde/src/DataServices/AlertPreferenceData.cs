namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The stored notification settings of one alert category: pop-up, sound and the tone.
    /// </summary>
    [DataContract]
    public class AlertNotificationPreferenceData
    {
        [DataMember]
        public bool IsPopUpSelected { get; set; }

        [DataMember]
        public bool IsSoundSelected { get; set; }

        [DataMember]
        public string SelectedTone { get; set; }
    }

    /// <summary>
    /// One stored alert destination the user selected.
    /// </summary>
    [DataContract]
    public class AlertDestinationData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string Format { get; set; }

        [DataMember]
        public string DestinationType { get; set; }

        [DataMember]
        public bool IsSelected { get; set; }
    }
}
