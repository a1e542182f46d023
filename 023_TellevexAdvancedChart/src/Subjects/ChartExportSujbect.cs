/*
 * Carries the file type chosen for exporting a chart.
 */
using Tellevex.AdvancedChart.Common.Enums;

namespace Tellevex.AdvancedChart.Subjects
{
    public class ChartExportSujbect
    {
        public ExportFileType FileType { get; set; } 
    }
}
