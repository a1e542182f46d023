/*
 * Builds the global settings view, whose bindings run against the injected
 * GlobalSettingsViewModel. It is exported under the "GlobalSettingsControl" contract as a
 * UserControl, and NonShared means each import gets a new instance.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Interaction logic for GlobalSettingsControl.xaml
    /// </summary>
    [Export("GlobalSettingsControl", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class GlobalSettingsControl : IView
    {
        #region Constructors and Destructors

        [ImportingConstructor]
        public GlobalSettingsControl(GlobalSettingsViewModel globalSettingsViewModel)
        {
            // InitializeComponent must run first so the XAML-defined elements exist before
            // DataContext is assigned.
            InitializeComponent();
            this.DataContext = globalSettingsViewModel;
        }

        #endregion
        /// <summary>
        /// Returns the AccountCB element as this view's startup focus element.
        /// </summary>
        public Control StartupFocusElement
        {
            get
            {
                return AccountCB;
            }
        }
    }
}
