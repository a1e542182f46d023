using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Lays out the Orders grid's columns from the preferences.
    /// </summary>
    public interface ILoadOrderColumnsCommand : ICommand
    {
    }
}
