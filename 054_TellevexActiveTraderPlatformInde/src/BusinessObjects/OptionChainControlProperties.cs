/*
 * Describes the option chain window to the host through IControlProperties using fixed values. The
 * window can dock, link, float, maximize, minimize, close and resize in both directions, but it
 * cannot collapse. It opens at 735 by 429, has a 100 by 100 minimum size and allows two instances.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Kali.CommonUI.Services;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Exported under the IControlProperties contract with a Shared policy, so every MEF importer
    /// of this part receives the same single instance.
    /// </summary>
    [Export(typeof(IControlProperties))]
    [PartCreationPolicy(CreationPolicy.Shared)]  
    public class OptionChainControlProperties : IControlProperties
    {
        public bool CanDock
        {
            get { return true; }
        }

        public bool CanLink
        {
            get { return true; }
        }

        public bool CanFloat
        {
            get { return true; }
        }

        public bool CanMaximize
        {
            get { return true; }
        }

        public bool CanClose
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

        /// <summary>
        /// Returns NaN rather than a real height, which is consistent with CanCollapse returning
        /// false.
        /// </summary>
        public double CollapsedHeight
        {
            get { return double.NaN; }
        }

        public string DisplayName
        {
            get { return "Option Chain"; }
        }

        public string ContractName
        {
            get { return "OptionChainView"; }
        }

        public string HeaderContractName
        {
            get { return "OptionChainHeader"; }
        }

        public Size InitialSize
        {
            get { return new Size(735, 429); }
        }

        public int MaxInstanceCount
        {
            get { return 2; }
        }

        public Size MinimumSize
        {
            get { return new Size(100, 100); }
        }
    }
}
