/*
 * Code-behind for the modal settings window. It binds the window to a SettingsContainerViewModel
 * and copies the view model's DialogResult onto the window once Apply succeeds. On any close
 * without a true result, it asks the view model to cancel.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("SettingsContainerView", typeof(Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls.ATModalWindow))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SettingsContainerView
    {
        [ImportingConstructor]
        public SettingsContainerView(SettingsContainerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Closing += OnSettingsContainerViewClosing;
            // Unhooked again in the Closing handler.
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnSettingsContainerViewClosing(object sender, CancelEventArgs e)
        {
            // A null or false result, as the cancel button sets, reverts the settings.
            if (!DialogResult.GetValueOrDefault() || !DialogResult.HasValue)
            {
                (DataContext as SettingsContainerViewModel).CancelSettings();
            }
            SettingsContainerViewModel model = DataContext as SettingsContainerViewModel;
            if (model != null)
            {
                model.PropertyChanged -= OnViewModelPropertyChanged;
            }
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SettingsContainerViewModel viewModel = sender as SettingsContainerViewModel;
            if (viewModel != null && "DialogResult".Equals(e.PropertyName))
            {
                // Reacts only to DialogResult, which the view model sets after a successful Apply.
                DialogResult = viewModel.DialogResult;
            }
        }
    }
}
