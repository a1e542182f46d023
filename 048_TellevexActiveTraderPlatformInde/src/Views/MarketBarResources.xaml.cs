/*
 * Resource dictionary code-behind. In design mode only, it first merges the shared control styles
 * and the black-theme brushes, then loads its own XAML. It then gives a market bar view model from
 * the locator to the DataContextProxy resource if that key exists.
 */
using System.ComponentModel;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public partial class MarketBarResources
    {
        public MarketBarResources()
        {
            DependencyObject root = Application.Current.MainWindow;
            // The following auto-styling on MarketBarResources so it looks good in design time.
            if (DesignerProperties.GetIsInDesignMode(root))
            {
                // A fake resource dictionary
                var resources = new ResourceDictionary
                {
                    Source = new System.Uri("/Themes;component/Controls/AllControls.xaml", System.UriKind.Relative)
                };
                MergedDictionaries.Add(resources);

                // Set the app theme to BlackTheme.
                resources = new ResourceDictionary
                {
                    Source = new System.Uri("/Themes;component/Brushes/BlackTheme/BrushResources.xaml", System.UriKind.Relative)
                };
                MergedDictionaries.Add(resources);
            }

            // The merges run before InitializeComponent, so the designer already has those styles
            // and brushes when this dictionary's own XAML loads.
            InitializeComponent();

            var marketBarViewModel = new MarketBarViewModelLocator().ViewModel;
            // Without a DataContextProxy entry, the view model is fetched but not used.
            if (Contains("DataContextProxy"))
            {
                var dataContextProxy = (DataContextProxy)(this["DataContextProxy"]);
                dataContextProxy.DataSource = marketBarViewModel;
            }
        }
    }
}
