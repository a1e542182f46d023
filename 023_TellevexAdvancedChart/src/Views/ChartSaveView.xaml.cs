/*
 * Code-behind for the save-chart window: the Save and Cancel click handlers pass straight through
 * to the view model held in DataContext.
 */
namespace Tellevex.AdvancedChart.Views
{
    using System.Windows;
    using Tellevex.AdvancedChart.ViewModels;

    /// <summary>
    /// The save-chart dialog over a <see cref="ChartSaveViewModel"/>.
    /// </summary>
    public partial class ChartSaveView : Window
    {
        public ChartSaveView()
        {
            InitializeComponent();
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // If DataContext is unset or is not a ChartSaveViewModel, the click does nothing and
            // raises no error.
            var viewModel = DataContext as ChartSaveViewModel;
            if (viewModel != null)
            {
                viewModel.OnSave();
            }
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ChartSaveViewModel;
            if (viewModel != null)
            {
                viewModel.OnCancel();
            }
        }
    }
}
