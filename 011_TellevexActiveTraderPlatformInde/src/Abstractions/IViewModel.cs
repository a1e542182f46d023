namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions
{
    using System.Collections.Generic;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.CommonUI.Services;

    /// <summary>
    /// The view model of a tool in a layout: the ATWindow that hosts it saves its size and place
    /// into ToolLayoutProperties, and the view carries out NeedViewAction.
    /// </summary>
    public interface IViewModel
    {
        ToolProperties ToolLayoutProperties { get; set; }

        ViewAction NeedViewAction { get; }

        List<Context> LocalContext { get; set; }

        /// <summary>The tool's name in the "tools in use" messages.</summary>
        string ToolsInUseName { get; }

        bool IsReuseable { get; set; }

        /// <summary>Called before the layout that holds the tool is saved.</summary>
        void SavingToolInLayout();

        void ActivatePane();

        bool CanDeactivate();
    }

    /// <summary>
    /// What a view model asks its view to do (IViewModel.NeedViewAction).
    /// </summary>
    public enum ViewAction
    {
        None,
        Close,
        ExportCsv,
        ExportExcel,
        Print,
        Clear,
        Destroy,
        ExportPDF,
        ExportToHTML,
        ExportToXML,
        LoadAndSort,
        DeactivateView,
        Loaded,
        CloseCTSMenu,
        ClosePositionsView,
        ViewRequestingToModalClose,
        // The names callers use for the members above.
        Closed = Close,
        CloseView = Close,
        ExportForPrint = Print,
        ExportForExcel = ExportExcel,
        ExportXls = ExportExcel,
        ExcelExport = ExportExcel,
        ExportToExcel = ExportExcel,
        Export = ExportCsv,
        ExportToPdf = ExportPDF,
        PrintFromHost = Print
    }
}
