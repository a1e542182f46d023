using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Defines how the account browser control is allowed to dock with other controls
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IControlProperties))]
    public class AccountBrowserControlProperties : IControlProperties
    {
        /// <summary>
        /// Create a new settings object.
        /// </summary>
        [ImportingConstructor]
        public AccountBrowserControlProperties()
        { }

        /// <summary>
        /// Gets the CanDock value of the AccountBrowser
        /// </summary>
        public bool CanDock { get { return true; } }

        /// <summary>
        /// Gets the CanLink value of the AccountBrowser
        /// </summary>
        public bool CanLink { get { return false; } }

        /// <summary>
        /// Gets the CanCollapse value of the AccountBrowser
        /// </summary>
        public bool CanCollapse { get { return false; } }

        /// <summary>
        /// Gets the CanFloat value of the AccountBrowser
        /// </summary>
        public bool CanFloat { get { return true; } }

        /// <summary>
        /// Gets the CanMaximize value of the AccountBrowser
        /// </summary>
        public bool CanMaximize { get { return true; } }

        /// <summary>
        /// Gets the CanClose value of the AccountBrowser
        /// </summary>
        public bool CanClose { get { return true; } }

        /// <summary>
        /// Gets the CanMinimize value of the AccountBrowser
        /// </summary>
        public bool CanMinimize { get { return true; } }

        /// <summary>
        /// Gets the CanResizeHorizontally value of the AccountBrowser
        /// </summary>
        public bool CanResizeHorizontally { get { return true; } }

        /// <summary>
        /// Gets the CanResizeVertically value of the AccountBrowser
        /// </summary>
        public bool CanResizeVertically { get { return true; } }

        /// <summary>
        /// Gets the ContractName value of the AccountBrowser
        /// </summary>
        public string ContractName { get { return "AccountBrowserView"; } }

        /// <summary>
        /// Gets the CanTearOff value of the AccountBrowser
        /// </summary>
        public bool CanTearOff { get { return true; } }

        /// <summary>
        /// Gets the CollapsedHeight value of the AccountBrowser
        /// </summary>
        public double CollapsedHeight { get { return 200; } }

        /// <summary>
        /// Gets the DisplayName value of the AccountBrowser
        /// </summary>
        public string DisplayName { get { return null; } }

        /// <summary>
        /// Gets the HeaderContractName value of the AccountBrowser
        /// </summary>
        public string HeaderContractName { get { return "AccountBrowserHeader"; } }

        /// <summary>
        /// Gets the InitialSize of the AccountBrowser
        /// </summary>
        public Size InitialSize { get { return new Size(825, 408); } }

        /// <summary>
        /// Gets the MaxInstanceCount value of the AccountBrowser
        /// </summary>
        public int MaxInstanceCount { get { return int.MaxValue; } }

        /// <summary>
        /// Gets the MinimumSize value of the AccountBrowser
        /// </summary>
        public Size MinimumSize { get { return new Size(264, 225); } }
    }
}
