/*
 * Plain holder for one exported price row. Date and time are kept as preformatted text, and open,
 * high, low, close and volume are doubles.
 */
namespace Tellevex.AdvancedChart.Common.ExportModels
{
    public class CSVData
    {
        public string Date { get; set; }
        public string Time { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public double Open { get; set; }
        public double Volume { get; set; }
    }
}
