/*
 * Connection contract: connect with a callback taking ConnectionState values, then disconnect,
 * reconnect or query state. Initialization comes from IInitialize.
 */
using System;

namespace Tellevex.Kali.Common.Abstractions {
    public interface IConnection : IInitialize {
        bool Connect(Action<ConnectionState> statusCallback);
        bool Disconnect();
        bool Reconnect();
        ConnectionState ConnectionState { get; }
        bool IsConnected();
    }
}
