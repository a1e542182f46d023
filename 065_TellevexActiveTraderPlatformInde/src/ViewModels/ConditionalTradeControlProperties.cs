/*
 * Describes the window behaviour of the conditional trade view through IControlProperties: it can
 * be closed, floated, minimised and collapsed, but not docked, linked, maximised or resized. Every
 * member returns a constant, so the object holds no state.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Exported as IControlProperties with a shared creation policy, so a MEF container hands the
    /// same instance to every importer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IControlProperties))]
    public class ConditionalTradeControlProperties : IControlProperties
    {
        public ConditionalTradeControlProperties()
        {
        }

        public bool CanClose
        {
            get { return true; }
        }

        public bool CanDock
        {
            get { return false; }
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
            get { return false; }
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
            get { return true; }
        }

        public String ContractName
        {
            get { return "ConditionalTradeView"; }
        }

        public String DisplayName
        {
            get { return "CONDITIONAL TRADE"; }
        }

        public string HeaderContractName
        {
            get { return "ConditionalTradeHeader"; }
        }

        /// <summary>
        /// The initial and minimum sizes are both 555 by 441, which matches both resize flags being
        /// false.
        /// </summary>
        public Size InitialSize
        {
            get { return new Size(555, 441); }
        }

        public int MaxInstanceCount
        {
           // int.MaxValue puts no practical cap on the number of open instances.
           get { return int.MaxValue; }
        }

        public Size MinimumSize
        {
            get { return new Size(555, 441); }
        }

        public double CollapsedHeight
        {
            get { return 372; }
        }
    }
}
