/*
 * Contract for a news connection: report its connection state, connect, disconnect, and tell
 * whether it is connected.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public interface IDorraNoAdapter
    {
        StreamingState ConnectionState { get; }
        bool Connect();
        bool Disconnect();
        bool IsConnected { get; }
    }
}
