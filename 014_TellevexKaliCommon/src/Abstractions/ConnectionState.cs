namespace Tellevex.Kali.Common.Abstractions {
    /// <summary>
    /// The state reported to the callback that was passed to IConnection.Connect.
    /// </summary>
    public enum ConnectionState {
        NotInitialized, Connected, ReConnected, Disconnected
    }
}
