/*
 * Cache contract for typed lookup and insert by string key, plus flush and shutdown.
 */
namespace Tellevex.Kali.Common.Abstractions {
    public interface ICache {
        void Flush();
        void Shutdown();
        T GetData<T>(string key) where T : class;
        void Add<T>(string key, T item);
    }
}
