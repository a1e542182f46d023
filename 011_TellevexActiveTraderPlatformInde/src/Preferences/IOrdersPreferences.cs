using System.Collections.Generic;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// An Orders Preferences object represents client configuration for the Orders tool.
    /// </summary>
    public interface IOrdersPreferences : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the Orders settings portion of the preferences
        /// </summary>
        OrdersSettingsPreference OrderSettings { get; set; }

        /// <summary>
        /// Gets or sets the Orders columns configuration.
        /// </summary>
        List<OrdersColumnPreference> OrderColumns { get; set; }

        /// <summary>
        /// Gets or sets the Orders sorting configuration
        /// </summary>
        List<OrdersSortedColumnPreference> OrderSortedBy { get; set; }

        /// <summary>
        /// Get or sets the number days used to determine upcoming orders close to expiration
        /// </summary>
        int OrderNearingExpirationAlertDays { get; set; }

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
        void Update(OrdersSettingsPreference settings, List<OrdersColumnPreference> columnPreferences, List<OrdersSortedColumnPreference> sortedColumnPreferences);
    }
}
