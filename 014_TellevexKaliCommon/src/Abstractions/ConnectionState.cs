namespace Tellevex.Kali.Common.Abstractions {
    /// <summary>
    /// The state reported to the callback that was passed to IConnection.Connect.
    /// </summary>
    public enum ConnectionState {
        NotInitialized, Connected, ReConnected, Disconnected,
        // The names the streaming adapters and the alert service use for the same states.
        Unknown = NotInitialized, Arbitrating = NotInitialized,
        Live = Connected, Connect = Connected,
        Dead = Disconnected, Disconnect = Disconnected
    }
}
