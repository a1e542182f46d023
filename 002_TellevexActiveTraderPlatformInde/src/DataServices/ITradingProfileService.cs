using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The trading profile of one account (by account number), as TradingProfileService answers it.
    /// </summary>
    public interface ITradingProfileService : IService<string, ResponseWrapper<TradingProfileData>>
    {
    }
}
