/*
 * Hosts the option chain settings view and exports it to MEF under the contract name
 * OptionChainSettingsControl. NonShared creation gives each import its own control, and each
 * control uses the imported view model as its DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [Export("OptionChainSettingsControl", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class OptionChainSettingsControl : UserControl
    {
        [ImportingConstructor]
        public OptionChainSettingsControl(OptionChainSettingsViewModel viewModel)
        {
            InitializeComponent();
            // DataContext is assigned after InitializeComponent, so the XAML bindings resolve
            // against the view model.
            DataContext = viewModel;
        }
    }
}
