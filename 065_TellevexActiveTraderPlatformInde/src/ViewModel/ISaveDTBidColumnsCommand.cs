using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Stores the bid grid's columns of the directed-trade ticket.
    /// </summary>
    public interface ISaveDTBidColumnsCommand : ICommand
    {
    }
}
