using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Opens the ticket that changes an open order, filled in from the order.
    /// </summary>
    public interface IReplaceOrderCommand : ICommand
    {
    }
}
