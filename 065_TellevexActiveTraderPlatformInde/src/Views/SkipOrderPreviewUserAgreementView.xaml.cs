/*
 * Code-behind for a modal agreement window that records the user's answer in the
 * TradeSettingsViewModel's Result. Agree stores true, and Cancel or closing the window any other
 * way stores false. Every path ends with DialogResult true, so callers learn the answer from
 * Result, not DialogResult.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views {
	/// <summary>
	/// Interaction logic for SkipOrderPreviewUserAgreementView.xaml
	/// </summary>
	[Export("SkipOrderPreviewUserAgreementView", typeof(ATModalWindow))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class SkipOrderPreviewUserAgreementView : ATModalWindow {
		public SkipOrderPreviewUserAgreementView() {
			this.InitializeComponent();

            Closing += OnClosing;
		}

        private void OnAgreeButtonClick(object sender, RoutedEventArgs e) {
            (DataContext as TradeSettingsViewModel).Result = true;
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e) {
            (DataContext as TradeSettingsViewModel).Result = false;
            DialogResult = true;
        }

        private void OnClosing(object sender, CancelEventArgs e) {
            // Removed first so that setting DialogResult below cannot re-enter this handler.
            Closing -= OnClosing;
            // No value means neither button was used, for example the window was closed from its
            // frame. That case counts as a refusal.
            if (!DialogResult.HasValue) {
                (DataContext as TradeSettingsViewModel).Result = false;
                DialogResult = true;
            }
        }
    }
}
