using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    /// <summary>
    /// The command that opens a web page (an endpoint named in its context) in the browser tool
    /// or the system browser; implemented by OpenBrowserCommand.
    /// </summary>
    public interface IOpenBrowserCommand : ICommand
    {
    }
}
