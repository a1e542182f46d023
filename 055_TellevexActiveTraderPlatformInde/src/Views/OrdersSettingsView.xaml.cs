/*
 * Settings user control exported under "OrdersSettingsView", with a new instance for each import.
 * MEF injects an OrderSettingsViewModel, which the constructor sets as the DataContext once the
 * XAML has loaded.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Interaction logic for OrdersSettingsView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("OrdersSettingsView", typeof(UserControl))]
    public partial class OrdersSettingsView : UserControl
    {
        [ImportingConstructor]
        public OrdersSettingsView(OrderSettingsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
