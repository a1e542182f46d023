/*
 * Describes the History panel to the hosting UI through IControlProperties: it can be closed,
 * docked, floated, maximized, minimized and resized both ways, but not linked or collapsed. It
 * opens at 540 by 516 with a 100 by 100 minimum and reports a maximum instance count of 20.
 */
using System.ComponentModel.Composition;
using Tellevex.Kali.CommonUI.Services;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Exported as a shared MEF part, so a container hands out a single instance.
    /// </summary>
    [Export(typeof(IControlProperties))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HistoryControlProperties : IControlProperties
    {
        public bool CanClose
        {
            get { return true; }
        }
        public bool CanDock
        {
            get { return true; }
        }
        public bool CanFloat
        {
            get { return true; }
        }
        public bool CanLink
        {
            get { return false; }
        }
        public bool CanMaximize
        {
            get { return true; }
        }
        public bool CanMinimize
        {
            get { return true; }
        }
        public bool CanResizeHorizontally
        {
            get { return true; }
        }
        public bool CanResizeVertically
        {
            get { return true; }
        }
        public bool CanCollapse
        {
            get { return false; }
        }
        public string ContractName
        {
            get { return "HistoryView"; }
        }
        public string DisplayName
        {
            get { return "History"; }
        }
        public string HeaderContractName
        {
            get { return string.Empty; }
        }
        public Size InitialSize
        {
            get { return new System.Windows.Size(540, 516); }
        }
        public int MaxInstanceCount
        {
            get { return 20; }
        }
        public Size MinimumSize
        {
            get { return new System.Windows.Size(100, 100); }
        }
        public double CollapsedHeight
        {
            // NaN equals no number, itself included, so readers must test it with double.IsNaN.
            get { return double.NaN; }
        }
    }
}
