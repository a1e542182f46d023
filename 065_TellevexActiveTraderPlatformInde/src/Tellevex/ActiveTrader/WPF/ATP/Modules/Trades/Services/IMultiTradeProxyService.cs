using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Trades.Services
{
    /// <summary>
    /// Multi-Trade's bridge to the trade service: previews and places a basket of orders.
    /// </summary>
    public interface IMultiTradeProxyService :
        IService<List<Trade>, ResponseWrapper<List<Trade>>>,
        IService<List<MultiTradeItem>, ResponseWrapper<List<MultiTradeItem>>>
    {
    }
}
