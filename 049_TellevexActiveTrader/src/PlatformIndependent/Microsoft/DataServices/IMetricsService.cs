using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Sends one usage event to the metrics endpoint, as MetricsService does.
    /// </summary>
    public interface IMetricsService : IService<OmnitureSubject, bool>
    {
    }
}
