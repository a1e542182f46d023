/*
 * Code-behind for a settings window that has each ChartSettingsViewModel assigned as its
 * DataContext load its chart settings, then forwards Apply and Cancel clicks to it.
 */
namespace Tellevex.AdvancedChart.Views
{
    using System.Windows;
    using Tellevex.AdvancedChart.ViewModels;

    public partial class ChartSettingsView : Window
    {
        public ChartSettingsView()
        {
            InitializeComponent();
            // The dialog shows the settings of the chart it is opened for.
            DataContextChanged += (sender, e) =>
            {
                // A null or other DataContext is skipped, so clearing the context loads nothing.
                var viewModel = e.NewValue as ChartSettingsViewModel;
                if (viewModel != null)
                {
                    viewModel.InitializeChartSettings();
                }
            };
        }

        private void ApplyClick(object sender, RoutedEventArgs e)
        {
            // Clicks do nothing when the DataContext is not a ChartSettingsViewModel.
            var viewModel = DataContext as ChartSettingsViewModel;
            if (viewModel != null)
            {
                viewModel.OnApply();
            }
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ChartSettingsViewModel;
            if (viewModel != null)
            {
                viewModel.OnCancel();
            }
        }
    }
}
