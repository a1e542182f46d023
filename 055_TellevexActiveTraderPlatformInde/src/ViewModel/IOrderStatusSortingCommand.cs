using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Sorts the Orders grid.
    /// </summary>
    public interface IOrderStatusSortingCommand : ICommand
    {
    }
}
