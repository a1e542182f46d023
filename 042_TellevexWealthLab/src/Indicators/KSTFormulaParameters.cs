/*
 * Holds the eight period settings of KSTSMA as mutable properties. Its ToString text is part of
 * the indicator's description and cache key.
 */
namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// Rate-of-change and moving-average periods of the four KST components.
    /// </summary>
    public class KSTFormulaParameters
    {
        public int Period1ROC { get; set; }

        public int Period1MA { get; set; }

        public int Period2ROC { get; set; }

        public int Period2MA { get; set; }

        public int Period3ROC { get; set; }

        public int Period3MA { get; set; }

        public int Period4ROC { get; set; }

        public int Period4MA { get; set; }

        /// <summary>
        /// The order is ROC then MA for components 1 to 4. Two objects with equal periods produce
        /// the same text and therefore the same cache key.
        /// </summary>
        public override string ToString()
        {
            return Period1ROC + "," + Period1MA + "," + Period2ROC + "," + Period2MA + "," +
                   Period3ROC + "," + Period3MA + "," + Period4ROC + "," + Period4MA;
        }
    }
}
