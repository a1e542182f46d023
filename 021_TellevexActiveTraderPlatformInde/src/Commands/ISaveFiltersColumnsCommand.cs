namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    using System.Windows.Input;

    /// <summary>
    /// ICommand that saves the columns of a filters grid (its parameter) to the filters preferences.
    /// </summary>
    public interface ISaveFiltersColumnsCommand : ICommand
    {
    }
}
