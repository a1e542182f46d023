using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Loads the details (executions, tax lots) of an order row.
    /// </summary>
    public interface ILoadOrderDetailsCommand : ICommand
    {
    }
}
