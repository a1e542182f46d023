/*
 * Streaming counterpart of IService: it subscribes and unsubscribes requests rather than executing
 * them.
 */
namespace Tellevex.Kali.Common.Abstractions {
    public interface IStreamingService<Params, Result> {
        void Subscribe(Request<Params, Result> request);
        void Unsubscribe(Request<Params, Result> request);
    }
}
