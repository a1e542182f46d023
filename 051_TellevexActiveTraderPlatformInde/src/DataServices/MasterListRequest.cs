/*
 * Asks for topic or sector codes; IsForceUpdate refetches even when a cached list exists.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class MasterListRequest
    {
        public TopicLookUpType LookUpType { get; set; }
        public bool IsForceUpdate { get; set; }       
    }
}
