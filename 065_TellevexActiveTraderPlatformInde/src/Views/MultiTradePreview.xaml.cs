/*
 * Code-behind for a modal window that previews and then confirms several trades, and moves
 * keyboard focus as the view model changes state. Each data context change detaches the handler
 * from the old view model and attaches it to the new one, so only the current view model drives
 * the window. On load, the preview state focuses the edit-errors or place-orders button, and the
 * confirm state focuses the view-orders button. Later PreviewConfirmState changes repeat the
 * confirm check, and closing detaches the handler.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Util;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views {
    
    
    /// <summary>
    /// Interaction logic for MultiTradePreview.xaml
    /// </summary>
    [Export("MultiTradePreview", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MultiTradePreview : ATModalWindow {
        
        /// <summary>
        /// Stored once so that attaching and detaching always use the same delegate.
        /// </summary>
        private readonly PropertyChangedEventHandler _propertyChangedHandler;

        private IMultiTradeViewModel ViewModel { get; set; }

        [ImportingConstructor]
        public MultiTradePreview() {
            this.InitializeComponent();
            DataContextChanged += OnDataContextChanged;

            _propertyChangedHandler = OnPreviewConfirmStateChanged;

            Loaded += OnLoaded;
            Closing += OnMultiTradePreviewClosing;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {

            // This must run before ViewModel is replaced, while it still holds the previous
            // context; otherwise the old view model keeps calling into this window.
            RemoveViewModelEventHandlers();

            // A context that is not an IMultiTradeViewModel leaves ViewModel null, and the attach
            // step then does nothing.
            ViewModel = DataContext as IMultiTradeViewModel;

            AttachViewModelEventHandlers();

        }

        private void RemoveViewModelEventHandlers() {
            if (ViewModel is INotifyPropertyChanged) {
                ((INotifyPropertyChanged) ViewModel).PropertyChanged -= _propertyChangedHandler;
            }
        }
        private void AttachViewModelEventHandlers() {
            if (ViewModel is INotifyPropertyChanged) {
                ((INotifyPropertyChanged) ViewModel).PropertyChanged += _propertyChangedHandler;
            }
        }


        private void OnLoaded(object sender, RoutedEventArgs e) {
            if (ViewModel != null) {
                if (ViewModel.IsInPreviewState) {
                    // With one or more trades in error, focus goes to the button for fixing errors
                    // rather than the one that places orders.
                    if (ViewModel.TradesWithErrors.Count > 0) {
                        EditErrorsButton.Focus();
                    }
                    else {
                        PlaceOrdersButton.Focus();
                    }
                }
                else {
                    UpdatePreviewConfirmView();
                }
            }

            // Gives the proxy resource the same data context, when the XAML declares one under
            // this key.
            if (Resources.Contains("DataContextProxy")) {
                ((Utility.DataContextProxy)Resources["DataContextProxy"]).DataSource = DataContext;
            }
        }

        private void OnPreviewConfirmStateChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "PreviewConfirmState") {
                UpdatePreviewConfirmView();
            }
        }

        /// <summary>
        /// Only called with a non-null ViewModel: OnLoaded checks for null first, and the property
        /// handler is only ever attached to a view model.
        /// </summary>
        private void UpdatePreviewConfirmView() {

            if (ViewModel.IsInConfirmState) {
                UISync.Post(() => ViewOrdersButton.Focus());
            }
        }

        private void OnMultiTradePreviewClosing(object sender, CancelEventArgs e) {
            // Detaching on close keeps the view model from calling into a window that is gone.
            RemoveViewModelEventHandlers();
        }

    }
}
