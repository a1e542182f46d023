using System.Collections.Generic;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// A Filters Preferences object represents client configuration for the Filters tool.
    /// </summary>
    public interface IFiltersPreferences : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the Filters columns configuration.
        /// </summary>
        List<FiltersColumnPreference> FiltersColumns { get; set; }


        /// <summary>
        /// Updates preferences
        /// </summary>
        /// <param name="columnPreferences">Column configurations</param>
        void Update(List<FiltersColumnPreference> columnPreferences);
    }
}
