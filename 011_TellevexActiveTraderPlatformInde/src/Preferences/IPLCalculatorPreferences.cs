using System.Collections.Generic;
using System.ComponentModel;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// A PLCalculator Preferences object represents client configuration for the PLCalculator tool.
    /// </summary>
    public interface IPLCalculatorPreferences : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets whether simulated positions preferences is loaded or not?
        /// </summary>
        bool IsSimulatedPreferenceLoaded { get; set; }

        /// <summary>
        /// Gets or sets the PLCalculator simulated positions configuration.
        /// </summary>
        Dictionary<string, List<List<Context>>> SimulatedPositionsPreferences { get; set; }

        /// <summary>
        /// Gets or sets the PLCalculator columns configuration.
        /// </summary>
        List<OAPositionsColumnPreference> PLCalcColumns { get; set; }

        /// <summary>
        /// Updates preferences
        /// </summary>
        /// <param name="columnPreferences">Column configurations</param>
        void Update(List<OAPositionsColumnPreference> columnPreferences);

        /// <summary>
        /// Updates preferences and adds the given positions the existing dictionary.
        /// </summary>
        /// <param name="key">Value of key.</param>
        /// <param name="simulatedPosition">position to be added.</param>
        void UpdateSimulatedPositionsPreferences(string key, List<Context> simulatedPosition);

        /// <summary>
        /// Saves the preferences kept under the given type.
        /// </summary>
        void UpdatePreference(DataServices.PreferenceType type);
    }
}
