using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The balance calls BalancesService answers: one-shot balances, margin call and multi-margin
    /// call requests, and the real-time balance subscription of an account.
    /// </summary>
    public interface IBalancesService :
        IService<BalanceRequest, ResponseWrapper<AccountBalances>>,
        IStreamingService<BalanceRequest, ResponseWrapper<AccountBalances>>
    {
    }
}
