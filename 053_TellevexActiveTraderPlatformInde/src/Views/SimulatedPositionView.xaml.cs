/*
 * Modal dialog for entering a simulated position. The view model arrives through the importing
 * constructor and becomes the DataContext. Cancel closes the dialog with a false result, and Apply
 * closes it with true only once the view model validates the contracts.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Interaction logic for SimulatedPositionView.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("SimulatedPositionView", typeof(ATModalWindow))]
    public partial class SimulatedPositionView
    {

        [ImportingConstructor]
        public SimulatedPositionView(ISimulatedPositionViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OnSimulatedPositionViewLoaded(object sender, RoutedEventArgs e)
        {
            // Focus starts on the strategy box.
            cboStrategy.Focus();
            ISimulatedPositionViewModel viewModel = DataContext as ISimulatedPositionViewModel;
            if (viewModel != null)
            {
                // Any strategy other than Stock gets its leg item and header templates from this
                // view's resources.
                if (viewModel.SelectedStrategy.Key != Utility.ProfitLossHelper.StrategyType.Stock)
                {
                    //SelectedStrategy Stock template has been defined under xaml or else we can apply stock template from viewmodel.
                    itcLegs.ItemTemplate = Resources["LegTemplate"] as DataTemplate;
                    itcLegs.HeaderTemplate = Resources["LegHeaderTemplate"] as DataTemplate;
                }
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and returns false
            // to the caller.
            DialogResult = false;
        }

        private void OnApplyButtonClick(object sender, RoutedEventArgs e)
        {
            ISimulatedPositionViewModel viewModel = DataContext as ISimulatedPositionViewModel;
            // If validation fails, DialogResult stays unset and the dialog remains open for
            // correction.
            if (viewModel.ValidatePLSimulatedContracts())
            {
                DialogResult = true;
            }
        }
    }
}
