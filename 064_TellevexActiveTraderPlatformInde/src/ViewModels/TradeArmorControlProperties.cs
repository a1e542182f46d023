/*
 * Describes the Trade Armor window to the hosting shell through IControlProperties and is exported
 * as one shared MEF part. Every value is a constant: the window can float, link, close and
 * minimise, but cannot dock, maximise, collapse or resize in either direction.
 */
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;
using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IControlProperties))]
    public class TradeArmorControlProperties : IControlProperties
    {
        public bool CanDock
        {
            get { return false; }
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
            get { return false; }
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
            get { return false; }
        }

        public bool CanResizeVertically
        {
            get { return false; }
        }

        public bool CanCollapse
        {
            get { return false; }
        }

        /// <summary>
        /// Not a number; CanCollapse is false.
        /// </summary>
        public double CollapsedHeight
        {
            get { return Double.NaN; }
        }

        public string DisplayName
        {
            get { return "Trade Armor"; }
        }
        //NOTE IF THIS VALUE CHANGE - Also change the HeaderContractName
        public string ContractName
        {
            get { return "TradeArmorView"; }
        }
        //NOTE IF THIS VALUE CHANGE - Also change the ContractName
        public string HeaderContractName
        {
            get { return "TradeArmorHeader"; }
        }

        /// <summary>
        /// Size takes width then height, so the window opens 615 wide and 525 high.
        /// </summary>
        public Size InitialSize
        {
            get { return new Size(615, 525); }
        }

        public int MaxInstanceCount
        {
            // Reports a limit of four instances.
            get { return 4; }
        }

        public Size MinimumSize
        {
            get { return new Size(100, 100); }
        }
    }
}
