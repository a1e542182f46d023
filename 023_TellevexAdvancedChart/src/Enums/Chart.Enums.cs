namespace Tellevex.AdvancedChart.Enums
{
    using System;

    /// <summary>
    /// The members have no explicit values, so inserting or reordering them changes the numbers of
    /// every later member.
    /// </summary>
    public enum ChartMenuItemType
    {
        DrawingObject,
        Indicator,     
        ShowDividends,
        ShowSplits,
        ShowEarnings,
        ShowTaxLots,
        Settings,
        PatternsAndEvents,
        ShowSupportResistance,
        ShowStops,
        RestoreTechnicalAnalysis,
        SaveCurrentView,
        RestoreDefault, 
        ExportToCsv,
        ExportToExcel,
        Print,
        SaveAsImage,
        // The name callers use for the member above: the chart settings item.
        ChartStyle = Settings
    }

    /// <summary>
    /// Each value is a distinct bit so that several changes can be combined with |. For example,
    /// NewSavedChart | LastUsedViewNameChanged = 8 | 2 = 10. Test a bit with HasFlag or &amp;, not
    /// with ==.
    /// </summary>
    [Flags]
    public enum PreferenceChangeType
    {
        None = 0,
        DefaultViewNameChanged = 1,
        LastUsedViewNameChanged = 1 << 1,
        SavedChartDeleted = 1 << 2,
        NewSavedChart = 1 << 3,
        CurrentChartStateChanged = 1 << 4,
        RecentIndicatorsChanged = 1 << 5,
    }

    /// <summary>
    /// Specifies Recognia chart Event icon types.
    /// </summary>
    public enum RecogniaEventIconType
    {
        /// <summary>
        /// The others
        /// </summary>
        Others = 0,
        /// <summary>
        /// The indicator
        /// </summary>
        Indicator = 1,
        /// <summary>
        /// The candlestick
        /// </summary>
        Candlestick = 2,
        /// <summary>
        /// The classic
        /// </summary>
        Classic = 3,
        /// <summary>
        /// The oscillator
        /// </summary>
        Oscillator = 4,
        /// <summary>
        /// The elliott waves
        /// </summary>
        ElliottWaves = 5,
        /// <summary>
        /// The multiple
        /// </summary>
        Multiple = 6,

        /// <summary>
        /// The anticipated others
        /// </summary>
        AnticipatedOthers = 7,

        /// <summary>
        /// The anticipated indicator
        /// </summary>
        AnticipatedIndicator = 8,
        /// <summary>
        /// The anticipated candlestick
        /// </summary>
        AnticipatedCandlestick = 9,
        /// <summary>
        /// The anticipated classic
        /// </summary>
        AnticipatedClassic = 10,
        /// <summary>
        /// The anticipated oscillator
        /// </summary>
        AnticipatedOscillator = 11,
        /// <summary>
        /// The anticipated elliott waves
        /// </summary>
        AnticipatedElliottWaves = 12,
        /// <summary>
        /// The anticipated multiple
        /// </summary>
        AnticipatedMultiple = 13
    }

    /// <summary>
    /// Above is 0, so it is the default value of an unset field.
    /// </summary>
    public enum RecogniaStopPlacement
    {
        /// <summary>
        /// The above
        /// </summary>
        Above,
        /// <summary>
        /// The below
        /// </summary>
        Below
    }
}
