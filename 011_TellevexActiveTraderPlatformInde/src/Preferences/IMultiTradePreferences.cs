using System.Collections.Generic;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// A Multi Trade Preferences object represents client configuration for Multi Trade.
    /// </summary>
    public interface IMultiTradePreferences
    {
        /// <summary>
        /// Gets or sets the Multi Trade Order Prefences
        /// </summary>
        List<MultiTradeSortPreferences> ColumnPreferences { get; set; }

        /// <summary>
        /// Gets or sets Multi Trade Tool Context and Order setup
        /// </summary>
        List<Context> ToolContext { get; set; }

        /// <summary>
        /// Save Multi Trade Preferences
        /// </summary>
        void Update();
    }
}
