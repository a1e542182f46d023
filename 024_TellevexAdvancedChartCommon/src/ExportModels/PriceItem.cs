/*
 * One price row shared by both exporters. DateTime feeds CSV formatting, the Date and Time strings
 * feed spreadsheet cells, and a non-null IndicatorData adds trailing columns in list order.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.AdvancedChart.Common.ExportModels
{
    public class PriceItem
    {
        public DateTime DateTime { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public double Open { get; set; }
        public double Volume { get; set; }
        public List<double> IndicatorData { get; set; }
    }
}
