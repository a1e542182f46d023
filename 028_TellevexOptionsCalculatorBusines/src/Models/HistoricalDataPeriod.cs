/*
 * Describes a span of past market data as a display label plus a month count, and supplies the
 * fixed set of choices offered for it.
 */
using System.Collections.Generic;

namespace Tellevex.OptionsCalculator.BusinessLogic.Models
{
    public class HistoricalDataPeriod
    {
        public string Label { get; set; }
        public int NumberOfMonths { get; set; }
        public static List<HistoricalDataPeriod> DefaultHistoricalPeriods
        {
            get
            {
                // Builds a new list and new items on every read, so a caller can change what it
                // gets back without affecting later reads. The entries run 1, 3, 6, 9 and 12
                // months, with the 0-month "No Historical Data" choice last.
                return new List<HistoricalDataPeriod>
                    {
                        new HistoricalDataPeriod { Label = "1 Month Historical Data", NumberOfMonths = 1 },
                        new HistoricalDataPeriod { Label = "3 Months Historical Data", NumberOfMonths = 3 },
                        new HistoricalDataPeriod { Label = "6 Months Historical Data", NumberOfMonths = 6 },
                        new HistoricalDataPeriod { Label = "9 Months Historical Data", NumberOfMonths = 9 },
                        new HistoricalDataPeriod { Label = "1 Year Historical Data", NumberOfMonths = 12 },
                        new HistoricalDataPeriod { Label = "No Historical Data", NumberOfMonths = 0 },
                    };
            }
        }
    }
}
