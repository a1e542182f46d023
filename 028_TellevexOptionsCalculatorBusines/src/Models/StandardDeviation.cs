/*
 * Supplies the fixed set of standard-deviation choices, each pairing a display label with a
 * multiplier from 1 to 3.
 */
using System.Collections.Generic;

namespace Tellevex.OptionsCalculator.BusinessLogic.Models
{
    public class StandardDeviation
    {
        public string Label { get; set; }
        public int NumberOfStandardDeviations { get; set; }

        /// <summary>
        /// Builds a new list on every get, so a caller that changes the list or its items does not
        /// affect later reads.
        /// </summary>
        public static List<StandardDeviation> DefaultStandardDeviations
        {
            get
            {
                return new List<StandardDeviation>
                    {
                        new StandardDeviation
                            {
                                Label = "1 Standard Deviation",
                                NumberOfStandardDeviations = 1
                            },
                        new StandardDeviation
                            {
                                Label = "2 Standard Deviations",
                                NumberOfStandardDeviations = 2
                            },
                        new StandardDeviation
                            {
                                Label = "3 Standard Deviations",
                                NumberOfStandardDeviations = 3
                            }
                    };
            }
        }
    }
}
