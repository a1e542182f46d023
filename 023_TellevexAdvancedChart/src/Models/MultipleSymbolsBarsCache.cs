/*
 * Keeps at most one Bars set per symbol in a dictionary, guarded by a lock, so callers can load,
 * test, replace and drop bar data by symbol. The overloads that take a scale forward to the
 * symbol-only ones, except Contains(symbol, scale), which also asks whether the stored scale can
 * convert to the requested one.
 */
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.WealthLab;
using System.Collections.Generic;

namespace Tellevex.AdvancedChart.Models
{
    public class MultipleSymbolsBarsCache : IBarsCache
    {
        private IDictionary<string, Bars> _cachedBars;

        public MultipleSymbolsBarsCache()
        {
            _cachedBars = new Dictionary<string, Bars>();
        }

        #region IBarsCache Members
        /// <summary>
        /// The scale is ignored, so this returns whatever Bars are stored for the symbol, or null
        /// when there are none.
        /// </summary>
        public Bars Load(string symbol, BarDataScale scale)
        {

            return Load(symbol);
        }

        public Bars Load(string symbol)
        {
            lock (LockCache)
            {
                if (Contains(symbol))
                {
                    return _cachedBars[symbol];
                }
                else
                {
                    return null;
                }
            }
        }

        public bool Contains(string symbol, BarDataScale scale)
        {
            // This check and the read below run inside the lock, so a concurrent Remove cannot
            // come between them.
            lock (LockCache)
            {
                if (Contains(symbol))
                {
                    return (_cachedBars[symbol].DataScale.CanConvertTo(scale));
                }

                return false;
            }
        }

        /// <summary>
        /// Takes no lock itself; the other members call it from inside the lock.
        /// </summary>
        public bool Contains(string symbol)
        {
            return _cachedBars.ContainsKey(symbol);
        }

        public void Remove(string symbol, BarDataScale scale)
        {
            Remove(symbol);
        }

        public void Remove(string symbol)
        {
            lock (LockCache)
            {
                if (Contains(symbol))
                {
                    _cachedBars.Remove(symbol);
                }
            }
        }

        /// <summary>
        /// Cache a set of bars
        /// </summary>
        /// <param name="scale">Indicates the bar resolution</param>
        /// <param name="bars">Set of bars to cache</param>
        public void Cache(BarDataScale scale, Bars bars)
        {
            Cache(bars);
        }

        /// <summary>
        /// Stores by bars.Symbol and overwrites any earlier entry, so caching a second scale for
        /// the same symbol replaces the first.
        /// </summary>
        public void Cache(Bars bars)
        {
            lock (LockCache)
            {
                if (Contains(bars.Symbol))
                {
                    _cachedBars[bars.Symbol] = bars;
                }
                else
                {
                    _cachedBars.Add(bars.Symbol, bars);
                }
            }
        }

        public void Clear()
        {
            lock (LockCache)
            {
                _cachedBars.Clear();
            }
        }

        /// <summary>
        /// Static, so a single lock serializes every instance of this cache, not just one.
        /// </summary>
        private static readonly object LockCache = new object();
        #endregion
    }
}
