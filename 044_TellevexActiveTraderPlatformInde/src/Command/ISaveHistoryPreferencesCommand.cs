using System;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Command
{
    /// <summary>
    /// Saves the History grid's columns and sort into the history preferences.
    /// </summary>
    public interface ISaveHistoryPreferencesCommand : ICommand, IDisposable
    {
    }
}
