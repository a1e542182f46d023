using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Stores the Multi-Trade grid's sort in the preferences.
    /// </summary>
    public interface IMultiTradePersistSortCommand : ICommand
    {
    }
}
