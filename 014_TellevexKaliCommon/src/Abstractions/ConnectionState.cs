namespace Tellevex.Kali.Common.Abstractions {
    /// <summary>
    /// The state reported to the callback that was passed to IConnection.Connect.
    /// </summary>
    public enum ConnectionState {
        NotInitialized, Connected, ReConnected, Disconnected,
        // A feed the alert service could not set up. An adapter reports Disconnected while it
        // still connects, so that state is not Dead and announces no outage.
        Dead,
        // The names the streaming adapters and the alert service use for the same states.
        Unknown = NotInitialized, Arbitrating = NotInitialized,
        Live = Connected, Connect = Connected,
        Disconnect = Disconnected
    }
}
