using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Stores the ask grid's columns of the directed-trade ticket.
    /// </summary>
    public interface ISaveDTAskColumnsCommand : ICommand
    {
    }
}
