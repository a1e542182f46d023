using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Order status, order details, tax-lot status and cancel requests of the Orders tool and the tickets.
    /// </summary>
    public interface IOrderService :
        IService<OrderRequest, ResponseWrapper<ReadOnlyObservableCollection<OrderStatus>>>,
        IService<OrderRequest, ResponseWrapper<bool>>,
        IService<CancelOrderRequest, ResponseWrapper<bool>>
    {
    }
}
