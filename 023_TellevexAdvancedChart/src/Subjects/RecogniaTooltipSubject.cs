using System;
using Tellevex.AdvancedChart.ViewModels;

namespace Tellevex.AdvancedChart.Subjects
{
    /// <summary>
    /// Asks the chart to open or close the tooltip of a Recognia event marker; it is also the
    /// argument the chart's tooltip trigger passes to ShowRecogniaTooltipAction.
    /// </summary>
    public class RecogniaTooltipSubject : EventArgs
    {
        public bool IsOpen { get; set; }
        public RecogniaEventViewModel RecogniaEventViewModel { get; set; }
    }
}
