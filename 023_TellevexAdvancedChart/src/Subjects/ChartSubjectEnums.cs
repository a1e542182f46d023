namespace Tellevex.AdvancedChart.Subjects
{
    /// <summary>
    /// Determines AdvancedChart pane's type.
    /// </summary>
    public enum ChartViewPaneType
    {
        /// <summary>
        /// Menu pane.
        /// </summary>
        MenuPane,

        /// <summary>
        /// Symbol pane.
        /// </summary>
        SymbolPane,

        /// <summary>
        /// History pane.
        /// </summary>
        HistoryPane,

        /// <summary>
        /// Volume Pane.
        /// </summary>
        VolumePane,

        /// <summary>
        /// Time and Frequency pane.
        /// </summary>
        TimeAndFrequencyPane
    }

    /// <summary>
    /// Determines AdvancedChart's Menu Type.
    /// </summary>
    public enum ChartViewMenuType
    {
        /// <summary>
        /// The draw menu.
        /// </summary>
        DrawMenu,

        /// <summary>
        /// The indicators menu.
        /// </summary>
        IndicatorsMenu,

        /// <summary>
        /// The events menu.
        /// </summary>
        EventsMenu,

        /// <summary>
        /// The compare menu.
        /// </summary>
        CompareMenu,

        /// <summary>
        /// The settings menu.
        /// </summary>
        SettingsMenu,

        /// <summary>
        /// The save menu.
        /// </summary>
        SaveMenu,

        /// <summary>
        /// The zoom menu.
        /// </summary>
        ZoomMenu,

        /// <summary>
        /// The export menu.
        /// </summary>
        ExportMenu,

        /// <summary>
        /// The print menu.
        /// </summary>
        PrintMenu,

        /// <summary>
        /// The save as image menu.
        /// </summary>
        SaveAsImageMenu,

        // The names callers use for the members above.
        Draw = DrawMenu,
        Indicator = IndicatorsMenu
    }
}
