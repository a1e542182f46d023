namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Cancels an order: preview, then confirm.
    /// </summary>
    public interface ICancelOrderViewModel
    {
        /// <summary>Cancels the given orders (a list of OrderStatusItemData): preview, then confirm.</summary>
        void CancelOrders(object obj);
    }
}
