/*
 * Initializable filter that processes a context passed by reference and returns a bool.
 */
namespace Tellevex.Kali.Common.Abstractions {
    public interface IFilter<T> : IInitialize {
        bool Process(ref T context);
    }
}
