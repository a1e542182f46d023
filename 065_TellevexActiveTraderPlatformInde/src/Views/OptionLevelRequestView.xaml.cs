/*
 * Code-behind for a modal window whose close button ends the dialog with a true result.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views {
    /// <summary>
    /// Interaction logic for OptionLevelRequestView.xaml
    /// </summary>
    [Export("OptionLevelRequestView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class OptionLevelRequestView : ATModalWindow {
        public OptionLevelRequestView() {
            this.InitializeComponent();

            btnClose.Click += OnCloseButtonClick;
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e) {
            if (btnClose != null) {
                // The handler removes itself, so it runs at most once for this window.
                btnClose.Click -= OnCloseButtonClick;
            }
            // Setting DialogResult closes a window that was shown with ShowDialog.
            DialogResult = true;
        }
    }
}
