using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Answers the opening or closing of an order row's details.
    /// </summary>
    public interface IRowDetailsVisibilityChangedCommand : ICommand
    {
    }
}
