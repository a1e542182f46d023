/*
 * Gives an object a read-only string CacheKey for use with caching.
 */
namespace Tellevex.Kali.Common.Abstractions {
    public interface ICacheable {
        string CacheKey { get; }
    }
}
