/*
 * Code-behind for a modal dialog that only reports whether the user accepted or cancelled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    public partial class GTCExpirationAlertsDialog : ATModalWindow
    {
        public GTCExpirationAlertsDialog()
        {
            InitializeComponent();
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true is how this dialog tells its caller the input was
            // accepted.
            this.DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
