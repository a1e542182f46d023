/*
 * WPF user control for conditional trades that MEF creates fresh for each import; it binds the
 * injected view model as its data context and exposes the accounts combo box as the first element
 * to focus.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("ConditionalTradeView", typeof(UserControl))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class ConditionalTradeView : UserControl, Abstractions.IView
	{
		private IConditionalTradeViewModel _viewModel;

		[ImportingConstructor]
		public ConditionalTradeView(IConditionalTradeViewModel conditionalTradeViewModel)
		{
			InitializeComponent();
			_viewModel = conditionalTradeViewModel;
			// Every binding in the XAML resolves against this view model.
			this.DataContext = _viewModel;
		}

		private void OnDottedLineLoaded(object sender, RoutedEventArgs e)
		{
			Line line = sender as Line;
			// Aliased edge mode draws the dotted line without anti-aliasing.
			RenderOptions.SetEdgeMode(line, System.Windows.Media.EdgeMode.Aliased);
		}

		public System.Windows.Controls.Control StartupFocusElement
		{
			get
			{
				Control focusElement = null;
				// Always the accounts list inside AccountsControl.
				focusElement = this.AccountsControl.cboAccountsList;
				return focusElement;
			}
		}
	}
}
