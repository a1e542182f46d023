namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions
{
    /// <summary>
    /// A page of the settings dialog: SettingsContainerViewModel asks every page that was opened
    /// whether it can be applied, then has each one save its preferences.
    /// </summary>
    public interface ISettingsViewModel
    {
        bool UpdatePreference();

        bool CanApply();
    }
}
