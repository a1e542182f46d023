using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities
{
    /// <summary>
    /// An application-specific component which encapsulates exporting certain UI portions into 
    /// file through underlying prompting of user with a SaveFileDialog (and maybe other in the future)
    /// </summary>
    public interface IExportManager
    {
        /// <summary>
        /// Exports the telerik grid.
        /// </summary>
        /// <param name="radGridToExport">The rad grid to export.</param>
        /// <param name="exportFormat">The export format.</param>
        void Export(RadGridView radGridToExport, ExportFormat exportFormat);

        /// <summary>
        /// Exports table.
        /// </summary>
        /// <param name="radGridToExport">Grid to Export</param>
        /// <param name="exportFormat">Format to Export</param>
        /// <param name="header">Header lines to Export</param>
        /// <param name="footer">Footer lines to Export</param>
        void Export(RadGridView radGridToExport, ExportFormat exportFormat, string[] header, string[] footer, bool displayDatetime = false, bool showColumnHeaders = true);
    }
}
