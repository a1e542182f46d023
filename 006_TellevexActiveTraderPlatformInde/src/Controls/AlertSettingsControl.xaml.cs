/*
 * Builds the alert settings view: MEF creates a new instance for each import and injects the view
 * model, which becomes the binding source for the XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [Export("AlertSettingsControl", typeof (UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AlertSettingsControl : UserControl, IView
    {
        [ImportingConstructor]
        public AlertSettingsControl(AlertSettingsViewModel alertSettingsViewModel) {
            InitializeComponent();
            DataContext = alertSettingsViewModel;
        }

        /// <summary>
        /// Startup focus goes to the control itself rather than to a child element.
        /// </summary>
        public Control StartupFocusElement { get { return this; } }
    }
}
