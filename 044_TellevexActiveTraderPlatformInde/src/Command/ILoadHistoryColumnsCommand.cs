using System;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Command
{
    /// <summary>
    /// Lays out the History grid's columns, sort and locked columns from the history preferences.
    /// </summary>
    public interface ILoadHistoryColumnsCommand : ICommand, IDisposable
    {
    }
}
