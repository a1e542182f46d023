/*
 * Describes to the hosting layout how the account snapshot tool window may behave, and is exported
 * once and shared through MEF as IControlProperties. Every member is a constant getter, so the
 * host gets the same answers on every call. ContractName and HeaderContractName name the MEF
 * contracts for the body and header controls, and the header name matches the
 * AccountSnapshotHeader export.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [Export(typeof(IControlProperties))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AccountSnapshotControlProperties : IControlProperties
    {
        public bool CanDock
        {
            get { return true; }
        }

        public bool CanLink
        {
            get { return false; }
        }

        public bool CanCollapse
        {
            get { return false; }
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

        public string ContractName
        {
            get { return "AccountSnapshotView"; }
        }

        public bool CanTearOff
        {
            get { return true; }
        }

        public double CollapsedHeight
        {
            get { return double.NaN; }
        }

        public string DisplayName
        {
            get { return "ACCOUNT SUMMARY"; }
        }

        public string HeaderContractName
        {
            get { return "AccountSnapshotHeader"; }
        }

        /// <summary>
        /// Same value as MinimumSize, and both resize flags are false, so the window is described
        /// as fixed at 264 by 333.
        /// </summary>
        public Size InitialSize
        {
            get { return new Size(264, 333); }
        }

        /// <summary>
        /// Reports four to the host as the instance limit for this tool.
        /// </summary>
        public int MaxInstanceCount
        {
            get { return 4; }
        }

        public Size MinimumSize
        {
            get { return new Size(264, 333); }
        }
    }
}
