using System;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Opens a news story (its story id is the command parameter); disposed with its holder.
    /// </summary>
    public interface IOpenNewsStoryCommand : ICommand, IDisposable
    {
    }
}
