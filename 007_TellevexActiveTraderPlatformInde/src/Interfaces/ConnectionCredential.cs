/*
 * Plain settable holder for a connection's activation status, user id, password, server URL and
 * destination, together with pending and missing message strings and a flag for more messages.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces
{
    public class ConnectionCredential
    {
        public ConnectionCredential()
        {
        }

        public string ActivationStatus { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public string ServerURL { get; set; }

        public string Destination { get; set; }

        public string PendingMessage { get; set; }

        public string MissingMessage { get; set; }

        public bool HasMoreMessage { get; set; }
    }
}
