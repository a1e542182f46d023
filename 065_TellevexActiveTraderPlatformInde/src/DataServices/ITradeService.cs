using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The trade tickets' service: verifies, previews and places equity, option, mutual fund, conditional, multi-leg and multi-trade orders, and replaces and cancels them.
    /// </summary>
    public interface ITradeService :
        IService<Trade, ResponseWrapper<Trade>>,
        IService<MarketplaceDataRequest, ResponseWrapper<List<MarketplaceData>>>,
        IService<ConditionalTrade, ResponseWrapper<ConditionalTrade>>,
        IService<List<Trade>, ResponseWrapper<List<Trade>>>,
        IService<object, ResponseWrapper<string>>,
        IService<string, ResponseWrapper<List<Quote>>>
    {
    }
}
