/*
 * Cache of Bars keyed by symbol and optionally by BarDataScale; every operation except Clear comes
 * in a scale-specific and a symbol-only overload.
 */
using Tellevex.WealthLab;

namespace Tellevex.AdvancedChart.Common.Contracts
{
    public interface IBarsCache
    {
        Bars Load(string symbol, BarDataScale scale);

        Bars Load(string symbol);

        bool Contains(string symbol, BarDataScale scale);

        bool Contains(string symbol);

        void Remove(string symbol, BarDataScale scale);

        void Remove(string symbol);

        void Cache(BarDataScale scale, Bars bars);

        void Cache(Bars bars);

        void Clear();
    }
}
