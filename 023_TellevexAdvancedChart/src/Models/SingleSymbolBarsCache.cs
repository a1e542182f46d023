/*
 * Holds at most one set of bars in a single field, so each call to Cache replaces whatever was
 * held before. Lookups match on the symbol. The overloads that take a scale also require the
 * cached data scale to be convertible to the requested scale. Load then returns the cached bars
 * unchanged. Remove clears the field only when the lookup matches, while Clear always empties it.
 */
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.WealthLab;

namespace Tellevex.AdvancedChart.Models
{
    public class SingleSymbolBarsCache:IBarsCache
    {
        private Bars _cachedBars = null;

        public Bars Load(string symbol, BarDataScale scale)
        {
            if (Contains(symbol, scale))
            {
                return _cachedBars;
            }
            else
            {
                return null;
            }
        }

        public Bars Load(string symbol)
        {
            if (Contains(symbol))
            {
                return _cachedBars;
            }
            else
            {
                return null;
            }
        }

        public bool Contains(string symbol, BarDataScale scale)
        {
            if (_cachedBars != null && _cachedBars.Symbol == symbol)
            {
                // The symbol already matches here, so the answer depends only on whether the
                // cached scale converts to the requested one.
                return _cachedBars.DataScale.CanConvertTo(scale);
            }
            else
            {
                return false;
            }
        }

        public bool Contains(string symbol)
        {
           return _cachedBars != null && _cachedBars.Symbol == symbol;
        }

        public void Remove(string symbol, BarDataScale scale)
        {
            if (Contains(symbol, scale))
            {
                _cachedBars = null;
            }
        }

        public void Remove(string symbol)
        {
            if (Contains(symbol))
            {
                _cachedBars = null;
            }
        }

        /// <summary>
        /// The scale argument is not stored. Later scale checks use the DataScale carried by the
        /// bars themselves.
        /// </summary>
        public void Cache(BarDataScale scale, Bars bars)
        {
            Cache(bars);
        }

        public void Cache(Bars bars)
        {
            // Overwrites any previously cached bars, whatever their symbol. Passing null empties
            // the cache.
            _cachedBars = bars;
        }

        public void Clear()
        {
            _cachedBars = null;
        }
    }
}
