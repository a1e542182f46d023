/*
 * Divides one series by another bar by bar. It starts at the later of their two first valid bars
 * and stops at the end of the shorter series. Series uses the caller's description as given and
 * keys the cached result on the two series ids only, so the description plays no part in the key.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Relative strength comparison: the source divided by the comparison series bar by bar
    /// (0 where the comparison is 0).
    /// </summary>
    public class Rsc : SourceIndicator
    {
        public Rsc(DataSeries source, DataSeries comparison, string description)
            : base(source, description)
        {
            this.Comparison = comparison;
            FirstValidBar = System.Math.Max(source.FirstValidBar, comparison.FirstValidBar);
            // Both counts bound the loop, so bars past the end of the shorter series are never
            // written.
            for (int bar = FirstValidBar; bar < source.Count && bar < comparison.Count; bar++)
            {
                this[bar] = IndicatorMath.Divide(source[bar], comparison[bar]);
            }
        }

        public DataSeries Comparison { get; private set; }

        public static Rsc Series(string description, DataSeries source, DataSeries comparison)
        {
            IndicatorMath.CheckSource(source, "source");
            IndicatorMath.CheckSource(comparison, "comparison");
            return IndicatorMath.Cached(source.Bars, description, "Rsc" + IndicatorMath.Id(source) + "," + IndicatorMath.Id(comparison),
                                        () => new Rsc(source, comparison, description));
        }
    }
}
