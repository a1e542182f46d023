using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The market session times that the directed-trade ticket and the order types depend on.
    /// </summary>
    public interface IMarketTimeService :
        IService<MarketTimeRequest, ResponseWrapper<MarketTime>>
    {
    }
}
