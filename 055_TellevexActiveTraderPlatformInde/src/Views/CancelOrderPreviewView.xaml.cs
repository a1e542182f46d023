/*
 * Code-behind for a modal window that tracks whichever CancelOrderViewModel is its DataContext. It
 * moves its CloseCancelWindowEvent subscription from the old view model to the new one. It closes
 * on that event or on the close button, and it clears its DataContext once closed.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// The cancel-order preview and confirmation window that CancelOrderViewModel opens modally with
    /// itself as DataContext; it closes when the view model raises CloseCancelWindowEvent.
    /// </summary>
    [Export(typeof(IDisplayCancelOrderPreview))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class CancelOrderPreviewView : ATModalWindow, IDisplayCancelOrderPreview
    {
        public CancelOrderPreviewView()
        {
            InitializeComponent();
            // The old view model is unhooked first, so a replaced view model can no longer close
            // this window. A DataContext of any other type is ignored.
            DataContextChanged += (s, e) =>
            {
                var oldViewModel = e.OldValue as CancelOrderViewModel;
                if (oldViewModel != null)
                    oldViewModel.CloseCancelWindowEvent -= OnCloseCancelWindow;
                var viewModel = e.NewValue as CancelOrderViewModel;
                if (viewModel != null)
                    viewModel.CloseCancelWindowEvent += OnCloseCancelWindow;
            };
            // Setting DataContext to null raises DataContextChanged, which unhooks the view
            // model's event, so the view model stops referencing the closed window.
            Closed += (s, e) => DataContext = null;
        }

        /// <summary>
        /// This call blocks until the window closes. The bool? result of Window.ShowDialog is
        /// discarded.
        /// </summary>
        void IDisplayCancelOrderPreview.ShowDialog()
        {
            ShowDialog();
        }

        private void OnCloseCancelWindow(object sender, EventArgs e)
        {
            Close();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
