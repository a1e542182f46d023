/*
 * Fixed window settings for the filters view, exported as one shared instance. The view can be
 * closed, docked, floated, maximized, minimized and resized in both directions. It cannot be
 * linked or collapsed. The class names the view and header contracts and gives the title shown.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IControlProperties))]
    public class FiltersControlProperties : IControlProperties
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
            get { return "FiltersView"; }
        }

        public string DisplayName
        {
            get { return "FILTERS"; }
        }

        public string HeaderContractName
        {
            get { return "FiltersHeader"; }
        }

        public Size InitialSize
        {
            // Opens at 522 wide by 488 high, in WPF device-independent units.
            get { return new Size(522, 488); }
        }

        public int MaxInstanceCount
        {
            // int.MaxValue leaves the number of open filters views effectively unlimited.
            get { return int.MaxValue; }
        }

        public Size MinimumSize
        {
            // Resizing stops at 264 wide by 225 high.
            get { return new Size(264, 225); }
        }

        public double CollapsedHeight
        {
            // NaN rather than a height, alongside CanCollapse being false.
            get { return double.NaN; }
        }
    }
}
