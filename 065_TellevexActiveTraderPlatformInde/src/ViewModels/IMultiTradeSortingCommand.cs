using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Sorts the Multi-Trade grid.
    /// </summary>
    public interface IMultiTradeSortingCommand : ICommand
    {
    }
}
