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

        ViewAction NeedViewAction { get; set; }

        List<Context> LocalContext { get; set; }

        /// <summary>The tool's name in the "tools in use" messages.</summary>
        string ToolsInUseName { get; }

        bool IsReuseable { get; set; }

        /// <summary>Called before the layout that holds the tool is saved.</summary>
        void SavingToolInLayout();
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
        Print
    }
}
