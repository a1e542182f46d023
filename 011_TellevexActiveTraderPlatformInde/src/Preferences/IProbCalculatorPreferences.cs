using System.Collections.Generic;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// A ProbCalculator Preferences object represents client configuration for the ProbCalculator tool.
    /// </summary>
    public interface IProbCalculatorPreferences : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the ProbCalculator columns configuration.
        /// </summary>
        List<OAPositionsColumnPreference> ProbCalcColumns { get; set; }

        /// <summary>
        /// Updates preferences
        /// </summary>
        /// <param name="columnPreferences">Column configurations</param>
        void Update(List<OAPositionsColumnPreference> columnPreferences);
    }
}
