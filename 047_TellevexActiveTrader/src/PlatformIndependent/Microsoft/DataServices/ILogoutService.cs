using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Ends the session on the server; the result tells whether the server answered.
    /// </summary>
    public interface ILogoutService : IService<object, bool>
    {
    }
}
