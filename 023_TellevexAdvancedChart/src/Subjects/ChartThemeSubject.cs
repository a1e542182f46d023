/*
 * Carries a chart theme change: the new theme and the previous one.
 */
namespace Tellevex.AdvancedChart.Subjects
{
    public class ChartThemeSubject
    {
        public string NewTheme { get; set; }
        public string OriginalTheme { get; set; }
    }
}
