/*
 * MEF exports this control as a UserControl under a named contract, builds a new instance for each
 * import, and injects the snapshot view model.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views {
	[Export("AccountSnapshotView", typeof(UserControl))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class AccountSnapshotView : UserControl {
		[ImportingConstructor]
		public AccountSnapshotView(IAccountSnapshotViewModel viewModel) {
			this.InitializeComponent();
			// The XAML bindings resolve against the injected view model.
			this.DataContext = viewModel;
		}
	}
}
