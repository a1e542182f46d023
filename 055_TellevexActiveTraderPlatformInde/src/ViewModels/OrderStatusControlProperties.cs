/*
 * Declares fixed window capabilities for the orders status panel. It is exported as one shared
 * IControlProperties instance. The panel can be closed, docked, floated, resized, maximized and
 * minimized, but it cannot be linked or collapsed. At most one instance is allowed, and it opens
 * at 900 by 600 with a 100 by 100 minimum size. ContractName and HeaderContractName give the names
 * of the view and header contracts to use, and DisplayName is the panel title.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IControlProperties))]
    public class OrderStatusControlProperties : IControlProperties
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
            get { return "OrderStatusView"; }
        }

        public string DisplayName
        {
            get { return "ORDERS"; }
        }

        public string HeaderContractName
        {
            //For Custom Header, enter the Header Contract Name You want to use.
            get { return "OrderStatusHeader"; }
        }

        public Size InitialSize
        {
            get { return new Size(900, 600); }
        }

        public int MaxInstanceCount
        {
            // Limits the panel to a single open instance.
            get { return 1; }
        }

        public Size MinimumSize
        {
            get { return new Size(100, 100); }
        }

        public double CollapsedHeight
        {
            get
            {
                // Returns NaN here; CanCollapse is false for this panel.
                return double.NaN;
            }
        }
    }
}
