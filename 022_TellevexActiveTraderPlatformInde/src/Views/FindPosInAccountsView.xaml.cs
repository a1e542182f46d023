using System.ComponentModel.Composition;
using System.Windows.Controls;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("FindPosInAccountsView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class FindPosInAccountsView : UserControl
    {
        private IFindPosInAccountsViewModel _viewModel;

        /// <summary>
        /// MEF injects the view model; the view is NonShared, so each export builds a fresh view.
        /// </summary>
        [ImportingConstructor]
        public FindPosInAccountsView(IFindPosInAccountsViewModel findPosInAccountsViewModel)
        {
            this.InitializeComponent();
            _viewModel = findPosInAccountsViewModel;
            // The grid, totals and Close All button bind their paths against this view model.
            DataContext = _viewModel;
        }

        /// <summary>
        /// Keeps the view model's selection in step with the grid's rows, from which the trade
        /// context of the context menu is built.
        /// </summary>
        private void OnPositionsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var item in e.RemovedItems)
            {
                _viewModel.SelectedPosItems.Remove(item);
            }

            foreach (var item in e.AddedItems)
            {
                _viewModel.SelectedPosItems.Add(item);
            }
        }
    }
}
