/*
 * Modal option agreement window, exported to MEF by name and created anew for each import, which
 * the user dismisses with a close button.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("OptionAgreementView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class OptionAgreementView : ATModalWindow
    {
        public OptionAgreementView()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing reports true rather than false.
            DialogResult = true;
        }
    }
}
