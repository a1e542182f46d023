namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System.ComponentModel;

    /// <summary>
    /// The option chain's stored settings (implemented by OptionChainPreferences): the column and
    /// sort data and the default strategy, strike filter and expiration filter as their enum values.
    /// </summary>
    public interface IOptionChainPreferences : INotifyPropertyChanged
    {
        OptionChainPreferencesData PreferenceData { get; set; }

        int DefaultStrategy { get; set; }

        int DefaultStrikeFilter { get; set; }

        int DefaultExpirationFilter { get; set; }
    }
}
