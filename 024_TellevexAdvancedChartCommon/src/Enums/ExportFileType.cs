namespace Tellevex.AdvancedChart.Common.Enums
{
    /// <summary>
    /// Formats a chart's data can be exported to.
    /// </summary>
    public enum ExportFileType
    {
        CSV,
        Excel,
        // The name callers use for the member above.
        XLS = Excel
    }
}
