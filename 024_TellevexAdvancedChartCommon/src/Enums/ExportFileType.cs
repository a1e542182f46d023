namespace Tellevex.AdvancedChart.Common.Enums
{
    /// <summary>
    /// Formats a chart's data can be exported to.
    /// </summary>
    public enum ExportFileType
    {
        CSV,
        Excel
    }
}
