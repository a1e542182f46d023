/*
 * User control that MEF exports as a non-shared part; it takes a market bar view model from the
 * locator as its DataContext. Unloading clears the DataContext and removes the Unloaded handler. A
 * later Loaded event gets a view model again and re-attaches that handler.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("MarketBarView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MarketBarView
    {
        [ImportingConstructor]
        public MarketBarView()
        {
            InitializeComponent();

            this.DataContext = new MarketBarViewModelLocator().ViewModel;

            this.Unloaded += OnMarketBarViewUnloaded;
            this.Loaded += OnMarketBarViewLoaded;
        }

        private void OnMarketBarViewLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // On the first load the constructor has already set the DataContext, so this branch
            // only runs after an unload.
            if (this.DataContext == null)
            {
                this.DataContext = new MarketBarViewModelLocator().ViewModel;
                this.Unloaded += OnMarketBarViewUnloaded;
            }
        }

        private void OnMarketBarViewUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs once per load; if the control is later loaded again the Loaded handler restores its DataContext.
            this.Unloaded -= OnMarketBarViewUnloaded;
            this.DataContext = null;
        }
    }
}
