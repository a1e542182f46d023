/*
 * Carries a chart version value as a single string property.
 */
namespace Tellevex.AdvancedChart.Subjects
{
    public class ChartVersionSubject
    {
        public string ChartVersion { get; set; }
    }
}
