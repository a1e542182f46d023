using System.Collections.Generic;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// A History Preferences object represents client configuration for the History tool.
    /// </summary>
    public interface IHistoryPreferences : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the History settings portion of the preferences
        /// </summary>
        HistorySettingsPreference HistorySettings { get; set; }

        /// <summary>
        /// Gets or sets the History columns configuration.
        /// </summary>
        List<HistoryColumnPreference> HistoryColumns { get; set; }

        /// <summary>
        /// Gets or sets the History sorting configuration
        /// </summary>
        List<HistorySortedColumnPreference> HistorySortedBy { get; set; }

        /// <summary>
        /// Gets or sets the setting for the latest selected filter for the History
        /// </summary>
        string SelectedTransactionFilter { get; set; }

        /// <summary>
        /// Restores the preferences to their initial default values
        /// </summary>
        void RestoreToDefault();

        /// <summary>
        /// Updates preferences
        /// </summary>
        /// <param name="settings">Settings portion</param>
        /// <param name="columnPreferences">Column configurations</param>
        /// <param name="sortedColumnPreferences">Column sorting configurations</param>
        void Update(HistorySettingsPreference settings, List<HistoryColumnPreference> columnPreferences, List<HistorySortedColumnPreference> sortedColumnPreferences);
    }
}
