/*
 * Wraps a message text that only the constructor assigns.
 */
namespace Tellevex.Ralrivik.Commons.Services.TLA {
    public class TLAError {

        public TLAError(string message) {
            Message = message;
        }

        public string Message { get; private set; }

    }
}
