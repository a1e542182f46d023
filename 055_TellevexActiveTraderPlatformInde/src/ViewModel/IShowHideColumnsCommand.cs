using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Shows or hides a column of the Orders grid.
    /// </summary>
    public interface IShowHideColumnsCommand : ICommand
    {
    }
}
