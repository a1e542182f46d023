using System;
using System.Collections.Generic;
using Tellevex.WealthLab.Enums;

namespace Tellevex.WealthLab
{
    /// <summary>
    /// One corporate action of a symbol (split, dividend or earnings) with its dates and rate.
    /// Extra named values, such as the raw action code under "DPC", are kept as details.
    /// </summary>
    public class FundamentalItem
    {
        private readonly Dictionary<string, string> _details = new Dictionary<string, string>();

        public FundamentalItem(string symbol, FundamentalItemType type)
        {
            this.Symbol = symbol;
            this.Type = type;
        }

        public string Symbol { get; private set; }

        public FundamentalItemType Type { get; private set; }

        /// <summary>
        /// Split ratio, dividend amount or earnings per share.
        /// </summary>
        public double Rate { get; set; }

        public DateTime ExecutedDate { get; set; }

        public DateTime RecordDate { get; set; }

        public DateTime PayDate { get; set; }

        public DateTime AppDate { get; set; }

        /// <summary>
        /// Earnings only: the change from the same month of the year before, 0 when none was found.
        /// </summary>
        public double ChangeFromLastYear { get; set; }

        /// <summary>
        /// Set for funds, whose dividends are shown as distributions.
        /// </summary>
        public bool IsDistribution { get; set; }

        public void SetDetail(string name, string value)
        {
            _details[name] = value;
        }

        public string GetDetail(string name)
        {
            string value;
            return _details.TryGetValue(name, out value) ? value : null;
        }
    }
}
