/*
 * Code-behind for a trade entry view that takes its view model through constructor injection and
 * uses it as DataContext. It reacts to two property changes: a DialogResult change on a replace
 * trade goes to the hosting modal window, and a NeedViewAction of Close detaches the view's
 * handlers. For replace trades, focus goes to the quantity box once the layout root loads.
 * StartupFocusElement picks the first focused control from the trade state. Each Loaded removes
 * handlers before adding them again, so one subscription is kept per handler.
 */
using static Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views {
    /// <summary>
    /// Interaction logic for TradeView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("TradeView", typeof(UserControl))]
    public partial class TradeView : UserControl, IView {

        private ViewModels.ITradeViewModel _viewModel;
        [ImportingConstructor]
        public TradeView(ViewModels.ITradeViewModel tradeViewModel) {
            this.InitializeComponent();
            LayoutRoot.Loaded += OnLayoutRootLoaded;
            
            _viewModel = tradeViewModel;
            DataContext = _viewModel;
            if(_viewModel != null) {
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
            Loaded += OnTradeViewLoaded;

           
        }

        private void OnLayoutRootLoaded(object sender, RoutedEventArgs e) {
            // Only replace trades start in the quantity box. The handler then removes itself, so
            // later layout loads skip it unless OnTradeViewLoaded adds it back.
            if (_viewModel != null && _viewModel.TradeItem != null && _viewModel.TradeItem.IsReplace) this.tradeOrderControl.txtQty.Focus();
            LayoutRoot.Loaded -= OnLayoutRootLoaded;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Passed on only for replace trades. The parent must be an ATModalWindowWithView, or
            // the cast gives null and the assignment throws.
            if (e.PropertyName == "DialogResult" && _viewModel.TradeItem.IsReplace) {
                ((Window) (this.Parent as Controls.ATModalWindowWithView)).DialogResult = _viewModel.DialogResult;
            }
            // See if we need to close the editor.
            else if (e.PropertyName == "NeedViewAction" && _viewModel is global::Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels.TradeViewModel) {
                if (((global::Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels.TradeViewModel) _viewModel).NeedViewAction == ViewAction.Close) {
                    CloseView();
                }
            }
        }

		private void OnTradeViewLoaded(object sender, RoutedEventArgs e) {
            // Removing before adding leaves exactly one subscription, whether or not the
            // constructor's or an earlier load's subscription is still in place.
            LayoutRoot.Loaded -= OnLayoutRootLoaded;
            LayoutRoot.Loaded += OnLayoutRootLoaded;
			if(_viewModel != null) {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
			}
		}

        /// <summary>
        /// Detaches the layout, view model and Loaded handlers, so a closed view stops reacting to
        /// its view model and to later loads. DataContext stays set.
        /// </summary>
        private void CloseView() {
            LayoutRoot.Loaded -= OnLayoutRootLoaded;
            if (null != _viewModel) {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
            this.Loaded -= OnTradeViewLoaded;
        }

		#region IStartupFocus Implementation

		public System.Windows.Controls.Control StartupFocusElement {
			get {
                System.Windows.Controls.Control TradeStartupFocusElement = null;
				switch(_viewModel.TradeItem.TradeState) {
					case TradeOperationType.Confirm:
						TradeStartupFocusElement = this.btnNewTrade as System.Windows.Controls.Control; // Set focus to the New Trade button
						break;

					case TradeOperationType.Edit:
						TradeStartupFocusElement = tradeOrderControl.AccountsControl.cboAccountsList; // Set focus to the accounts list
						break;

					case TradeOperationType.Verify:
						TradeStartupFocusElement = this.btnPlace as System.Windows.Controls.Control; // Set focus to the Place button
						break;

					// Any other trade state focuses the whole order control.
					default:
						TradeStartupFocusElement = tradeOrderControl;
						break;
				}
				return TradeStartupFocusElement;
			}
		}

		#endregion

	}
}
