/*
 * Code-behind for a modal dialog whose OK and Cancel buttons set DialogResult to true or false for
 * the scenario that opened it.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// UI for the OrderUp alerts scenario.
    /// </summary>
    public partial class OrderUpAlertsDialog : ATModalWindow
    {
        public OrderUpAlertsDialog()            
        {
            InitializeComponent();            
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // The opening scenario's Closed handler treats only true as success, so Cancel and any
            // other close report false.
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
