/*
 * Computes the Know Sure Thing with simple averages. Four component series, each an SMA of a rate
 * of change, are built from the parameters. The output is their weighted sum, starting where all
 * four are valid. Series uses the parameters' ToString in its key, so the key reflects the period
 * values at the time of the call rather than the object's identity.
 */
using System;

namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Know Sure Thing with simple averages: SMA(ROC1, MA1) + 2 * SMA(ROC2, MA2) +
    /// 3 * SMA(ROC3, MA3) + 4 * SMA(ROC4, MA4). Its own signal line is a separate SMA.
    /// </summary>
    public class KSTSMA : SourceIndicator
    {
        public KSTSMA(DataSeries source, KSTFormulaParameters parameters, string description)
            : base(source, description)
        {
            // The null check runs before any component is built, because every component reads
            // from the parameters.
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            this.Parameters = parameters;
            var components = new[]
            {
                Component(source, parameters.Period1ROC, parameters.Period1MA),
                Component(source, parameters.Period2ROC, parameters.Period2MA),
                Component(source, parameters.Period3ROC, parameters.Period3MA),
                Component(source, parameters.Period4ROC, parameters.Period4MA)
            };
            // Zero acts as a floor; the loop raises it to the latest first valid bar among the
            // components, so 10, 25, 35 and 45 give 45.
            int first = 0;
            foreach (var component in components)
            {
                first = Math.Max(first, component.FirstValidBar);
            }
            FirstValidBar = first;
            for (int bar = first; bar < source.Count; bar++)
            {
                double sum = 0.0;
                // The weight is the 1-based array position, so the order of the components array
                // decides which component gets weight 4.
                for (int weight = 1; weight <= components.Length; weight++)
                {
                    sum += weight * components[weight - 1][bar];
                }
                this[bar] = sum;
            }
        }

        public KSTFormulaParameters Parameters { get; private set; }

        /// <summary>
        /// Builds fresh ROC and SMA instances with empty descriptions instead of going through
        /// Series, so these intermediates are never taken from the cache.
        /// </summary>
        private static Sma Component(DataSeries source, int rocPeriod, int maPeriod)
        {
            return new Sma(new Roc(source, rocPeriod, string.Empty), maPeriod, string.Empty);
        }

        public static KSTSMA Series(DataSeries source, KSTFormulaParameters parameters)
        {
            IndicatorMath.CheckSource(source, "source");
            IndicatorMath.CheckSource(parameters, "parameters");
            string description = "KST(" + source.Description + "," + parameters + ")";
            return IndicatorMath.Cached(source.Bars, description, "KSTSMA" + IndicatorMath.Id(source) + "," + parameters,
                                        () => new KSTSMA(source, parameters, description));
        }
    }
}
