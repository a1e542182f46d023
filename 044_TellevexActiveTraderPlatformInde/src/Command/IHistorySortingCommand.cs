using System;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Command
{
    /// <summary>
    /// Keeps the History grid's sort when the user sorts a column.
    /// </summary>
    public interface IHistorySortingCommand : ICommand
    {
    }
}
