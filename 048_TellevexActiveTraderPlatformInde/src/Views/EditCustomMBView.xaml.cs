/*
 * Modal edit window that MEF builds with its EditCustomMBViewModel, which becomes the window's
 * DataContext. The window closes with a true result when the view model raises a DialogResult
 * change whose value is true. The close button closes it with a false result. On Closed it removes
 * both event subscriptions, deactivates the view model and clears the DataContext.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("EditCustomMBView", typeof(ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class EditCustomMBView : ATModalWindow
    {
        [ImportingConstructor]
        public EditCustomMBView(EditCustomMBViewModel viewModel)
        {
            InitializeComponent();
            this.Closed += OnEditCustomMBViewClosed;
            this.DataContext = viewModel;
            viewModel .PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnEditCustomMBViewClosed(object sender, EventArgs e)
        {
            // Removing the PropertyChanged handler drops the view model's reference to this
            // window, so a view model that outlives the dialog does not keep it alive.
            this.Closed -= OnEditCustomMBViewClosed;
            var viewModel = this.DataContext as EditCustomMBViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                viewModel.Deactivate();
                this.DataContext = null;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var viewModel = this.DataContext as EditCustomMBViewModel;
            // A DialogResult of false or null is ignored here, so the view model can only close
            // the window with a true result.
            if (e.PropertyName.Equals("DialogResult") && viewModel != null && viewModel.DialogResult.HasValue)
            {
                if (viewModel.DialogResult.Value)
                {
                    this.DialogResult = true;
                }
            }
        }
    }
}
