using System;

namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// The prices of one history bar shown in its tooltip; Label names the last price ("Close" or "Last").
    /// </summary>
    public class HistoryTooltip
    {
        public DateTime Date { get; set; }

        public double Open { get; set; }

        public double High { get; set; }

        public double Low { get; set; }

        public double Close { get; set; }

        public string Label { get; set; }
    }
}
