using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Stores the Orders grid's columns in the preferences.
    /// </summary>
    public interface ISaveOrderPreferencesCommand : ICommand
    {
    }
}
