using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// One keep-alive ping of the session, as SessionKeepAliveService sends it.
    /// </summary>
    public interface ISessionKeepAliveService : IService<object, ResponseWrapper<object>>
    {
    }
}
