using System.Windows;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Shell;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.CommonServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Selects which balance data a request asks for: plain balances, a margin call, or multiple
    /// margin calls.
    /// </summary>
    public enum BalanceRequestType
    {
        Balances,
        MarginCall,
        MultiMarginCall
    }
}
