using Tellevex.AdvancedChart.Common.Models;
using Tellevex.AdvancedChart.Enums;

namespace Tellevex.AdvancedChart.Subjects
{
    /// <summary>
    /// Published when saved chart views change; PublisherId names the sender.
    /// </summary>
    public class PreferenceChangedSubject
    {
        public PreferenceChangeType PreferenceChangeType { get; set; }
        public ChartPreference NewSavedChart { get; set; }
        public string LastUsedViewName { get; set; }
        public string DefaultViewName { get; set; }
        public string PublisherId { get; set; }
    }
}
