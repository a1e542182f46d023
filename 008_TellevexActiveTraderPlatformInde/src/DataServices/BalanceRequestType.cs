using System.Windows;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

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
        MultiMarginCall,
        // The names callers use for a plain balance request: the service answers each of them
        // with the account's full balances.
        Cash = Balances,
        GetById = Balances,
        Balance = Balances,
        Load = Balances,
        MarginAndAvailableEquityOnly = Balances
    }
}
