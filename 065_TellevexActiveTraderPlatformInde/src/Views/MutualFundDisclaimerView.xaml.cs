/*
 * Modal disclaimer prompt exported to MEF under a named contract; NonShared creation gives every
 * import a new window, so one dialog's result never carries into the next.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("MutualFundDisclaimerView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MutualFundDisclaimerView : ATModalWindow
    {
        public MutualFundDisclaimerView()
        {
            InitializeComponent();
        }

        private void AgreeButtonClick(object sender, RoutedEventArgs e)
        {
            // Agree yields true and Cancel yields false, so the caller can tell the two choices
            // apart.
            DialogResult = true;
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
