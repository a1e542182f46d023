// Stand-in for the outside library Telerik RadControls for WPF: the grid's enumerations.
namespace Telerik.Windows.Controls
{
    /// <summary>The sort arrow a column shows; a header click moves it None, Ascending, Descending, None.</summary>
    public enum SortingState
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>The formats RadGridView.Export writes.</summary>
    public enum ExportFormat
    {
        /// <summary>An Excel 2003 XML spreadsheet (SpreadsheetML).</summary>
        ExcelML,
        /// <summary>An HTML page holding one table.</summary>
        Html,
        /// <summary>Comma-separated values, quoted where needed.</summary>
        Csv,
        /// <summary>Tab-separated lines.</summary>
        Text
    }

    /// <summary>The part of the output an ElementExporting event is about to write.</summary>
    public enum ExportElement
    {
        /// <summary>The opening of a styled document (Html, ExcelML) with its styles.</summary>
        Styles,
        /// <summary>The closing tags of a styled document, after everything else.</summary>
        StyleClosingTags,
        HeaderRow,
        Row,
        Cell,
        FooterRow,
        FooterCell
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>How an edit ended.</summary>
    public enum GridViewEditAction
    {
        Commit,
        Cancel
    }
}
