using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The streaming-quotes session (ActiveSessionEndpoint): its session id and exchange time zones,
    /// fetched before the ActivFinancial adapter logs on.
    /// </summary>
    public interface IActivSessionService : IService<object, ActivData>
    {
    }
}
