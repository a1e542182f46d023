/*
 * Plain holder for one chart's id, type, axes, point-of-interest series and series list, filled in
 * by ChartData.
 */
namespace DalbeBex.Calculator.Model
{
    public class Chart
    {
        public int ID { get; set; }
        public eChartType ChartType { get; set; }
        public XAxis XAxis { get; set; }
        public YAxis YAxis { get; set; }
        public Series PointOfInterest { get; set; }
        public SeriesCollection SeriesCollection { get; set; }
    }
}
