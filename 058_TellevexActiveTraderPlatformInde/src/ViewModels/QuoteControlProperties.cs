/*
 * Describes how the quote view behaves as a hosted window through constant flags, the contract
 * names that pair the view with its symbol header, and fixed starting and minimum sizes, all
 * exported through MEF as IControlProperties.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// With the shared creation policy, MEF gives every importer the same instance, which carries
    /// no per-window state because every member returns a constant.
    /// </summary>
    [Export(typeof (IControlProperties))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class QuoteControlProperties : IControlProperties
    {
        #region IControlProperties Members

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
            get { return true; }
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
            get { return "QuoteView"; }
        }

        public string DisplayName
        {
            get { return "Quotes"; }
        }

        public string HeaderContractName
        {
            get { return "QuoteSymbolHeader"; }
        }

        public Size InitialSize
        {
            get
            {
                return
                    new Size(264d,
                             194d);
            }
        }

        /// <summary>
        /// Int32.MaxValue sets no practical limit on how many quote views may be open.
        /// </summary>
        public int MaxInstanceCount
        {
            get { return Int32.MaxValue; }
        }

        public Size MinimumSize
        {
            get
            {
                // The minimum keeps the initial width of 264 and lets the height drop from 194 to
                // 95.
                return
                    new Size(264d,
                             95d);
            }
        }

        public double CollapsedHeight
        {
            // NaN supplies no collapsed height, which fits CanCollapse returning false.
            get { return Double.NaN; }
        }

        #endregion
    }
}
