using System;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    /// <summary>
    /// The option chain splits its symbol list into request batches with this.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Consecutive batches of at most size items; the last may be shorter.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> source, int size)
        {
            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException("size");
            }
            var batch = new List<T>(size);
            foreach (var item in source)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch;
                    batch = new List<T>(size);
                }
            }
            if (batch.Count > 0)
            {
                yield return batch;
            }
        }
    }
}
