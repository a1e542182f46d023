using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Docking traits of the watch list (positions) view. With more than one instance allowed, the
    /// view locator builds a view for each account browser instead of handing back the open one; up
    /// to 20 can be open at once, like the history view shown beside it.
    /// </summary>
    [Export(typeof(IControlProperties))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WatchListControlProperties : IControlProperties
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
            get { return "WatchListView"; }
        }
        public string DisplayName
        {
            get { return "Watch List"; }
        }
        public string HeaderContractName
        {
            get { return string.Empty; }
        }
        public Size InitialSize
        {
            get { return new Size(540, 516); }
        }
        public int MaxInstanceCount
        {
            get { return 20; }
        }
        public Size MinimumSize
        {
            get { return new Size(100, 100); }
        }
        public double CollapsedHeight
        {
            // NaN: the view cannot be collapsed.
            get { return double.NaN; }
        }
    }
}
