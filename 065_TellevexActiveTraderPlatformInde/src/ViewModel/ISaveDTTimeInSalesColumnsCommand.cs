using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Stores the time and sales grid's columns of the directed-trade ticket.
    /// </summary>
    public interface ISaveDTTimeInSalesColumnsCommand : ICommand
    {
    }
}
