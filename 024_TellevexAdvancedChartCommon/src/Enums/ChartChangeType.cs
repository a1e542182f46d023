/*
 * Lists the kinds of change a chart can report: tabs, indicators, comparisons, drawings, settings,
 * preferences, time scale and analysis panes.
 */
namespace Tellevex.AdvancedChart.Common.Enums
{
    public enum ChartChangeType
    {
        TabAdded,
        TabRemoved,
        IndicatorAdded,
        IndicatorRemoved,
        ComparisonAdded,
        ComparisonRemoved,
        DrawingObjectsChanged,
        ChartSettingsChanged,
        PreferenceApplied,
        SaveSettingsChanged,
        TimeScaleChanged,
        ShowEventSettingsChanged,
        RecogniaSettingsChanges,
        TechnicalAnalysisPaneAdded,
        TechnicalAnalysisPaneRemoved
    }
}
