/*
 * Read-only settings handed in with a UserControl to ILayout.AddUIControl, ILayout.AddModalDialog
 * and ILayoutService.AddUIComponent: contract and display names, initial and minimum WPF sizes, an
 * instance limit, and flags for closing, docking, floating, linking, resizing and collapsing.
 */
namespace Tellevex.Kali.CommonUI.Services 
{
    using System.Windows;

    public interface IControlProperties
    {
        string ContractName { get; }
        string HeaderContractName { get; }
        string DisplayName { get; }
        Size InitialSize { get; }
        Size MinimumSize { get; }
        int MaxInstanceCount { get; }
        bool CanClose { get; }
        bool CanCollapse { get; }
        bool CanDock { get; }
        bool CanFloat { get; }
        bool CanLink { get; }
        bool CanMaximize { get; }
        bool CanMinimize { get; }
        bool CanResizeHorizontally { get; }
        bool CanResizeVertically { get; }
        double CollapsedHeight { get; }

    }


}
