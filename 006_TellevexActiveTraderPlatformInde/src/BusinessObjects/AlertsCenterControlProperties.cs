/*
 * Supplies a fixed set of window-behaviour settings for the alerts center panel, exported through
 * MEF as an IControlProperties part so a host can discover it alongside other panels' settings.
 * Every property returns a constant, so the object holds no state and a single shared instance
 * serves all importers.
 */
using System.ComponentModel.Composition;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects {
    [Export(typeof (IControlProperties))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AlertsCenterControlProperties : IControlProperties {
        public bool CanClose {
            get { return true; }
        }

        public bool CanDock {
            get { return true; }
        }

        public bool CanFloat {
            get { return true; }
        }

        public bool CanLink {
            get { return false; }
        }

        public bool CanMaximize {
            get { return true; }
        }

        public bool CanMinimize {
            get { return true; }
        }

        public bool CanResizeHorizontally {
            get { return true; }
        }

        public bool CanResizeVertically {
            get { return true; }
        }

        public bool CanTearOff {
            get { return true; }
        }

        public bool CanCollapse {
            get { return false; }
        }

        /// <summary>
        /// ContractName and HeaderContractName are plain strings, so a mismatch with the names
        /// parts are exported under is not caught at compile time.
        /// </summary>
        public string ContractName {
            get { return "AlertsCenterView"; }
        }

        public string DisplayName {
            get { return "MESSAGE CENTER"; }
        }

        public string HeaderContractName {
            get { return "AlertsCenterHeader"; }
        }

        /// <summary>
        /// Sizes are in WPF device-independent units; the initial 501 by 294 is larger than the 264
        /// by 225 minimum in both dimensions.
        /// </summary>
        public System.Windows.Size InitialSize {
            get { return new System.Windows.Size(501, 294); }
        }

        public int MaxInstanceCount {
            get { return 1; }
        }

        public System.Windows.Size MinimumSize {
            get { return new System.Windows.Size(264, 225); }
        }

        public double CollapsedHeight {
            get { return 600; }
        }
    }
}
