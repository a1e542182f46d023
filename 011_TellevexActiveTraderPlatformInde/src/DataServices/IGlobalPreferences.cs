/*
 * Declares the settings as plain read-write properties, leaving storage to the implementer, and
 * through INotifyPropertyChanged lets bound code follow a change to any of them.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// The program-wide settings (implemented by GlobalPreferences): default account, theme, side
    /// bars, zoom, ticker, layout saving, upgrade and alert bookkeeping.
    /// </summary>
    public interface IGlobalPreferences : INotifyPropertyChanged
    {
        double ESCAUserAgreementVersion { get; set; }

        string DefaultAccountNumber { get; set; }

        string UpgradeInfo { get; set; }

        double RollOutPercent { get; set; }

        DateTime LastUpgradeRequestDate { get; set; }

        DateTime AlertTriggerDateTime { get; set; }

        string DefaultFrequency { get; set; }

        /// <summary>
        /// Typed as a string rather than a number or TimeSpan, so any parsing is up to the code
        /// that reads it.
        /// </summary>
        string SessionTimeout { get; set; }

        string ThemePreference { get; set; }

        string SideBarPreference { get; set; }

        double ZoomLevel { get; set; }

        bool ShowMarketTicker { get; set; }

        bool SortAccountsByName { get; set; }

        /// <summary>
        /// Separate flag from PromptSaveLayout; the interface sets no rule between the two.
        /// </summary>
        bool AutoSaveLayout { get; set; }

        bool PromptSaveLayout { get; set; }

        double WelcomeWindowVersion { get; set; }
    }
}
