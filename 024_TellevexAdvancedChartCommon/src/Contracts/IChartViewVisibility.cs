/*
 * Flags for showing or hiding the chart view's export, print, save, symbol-entry and save-as-image
 * controls.
 */
namespace Tellevex.AdvancedChart.Common.Contracts
{
    public interface IChartViewVisibility
    {
        bool IsExportVisible { get; set; }

        bool IsPrintVisible { get; set; }

        bool IsSaveChartVisible { get; set; }

        bool IsSymbolEntryPanelVisible { get; set; }

        bool IsSaveAsImageVisible { get; set; }
    }
}
