/*
 * Resource dictionary for the watch list views. Only inside a designer, it first merges the black
 * theme's brushes and the shared control styles from the Themes assembly, then loads its own XAML.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public partial class WatchListResources
    {
        public WatchListResources()
        {
            UIElement app = null;
            app = Application.Current.MainWindow;

            if (DesignerProperties.GetIsInDesignMode(app))
            {
                ResourceDictionary theme;
                theme = new ResourceDictionary();
                theme.Source = new Uri("/Themes;component/Brushes/BlackTheme/BrushResources.xaml", UriKind.Relative);
                MergedDictionaries.Add(theme);

                theme = new ResourceDictionary();
                theme.Source = new Uri("/Themes;component/Controls/AllControls.xaml", UriKind.Relative);
                MergedDictionaries.Add(theme);
            }

            // Runs after the merge, so the dictionary's own XAML can use the merged brushes and
            // styles in design mode.
            InitializeComponent();
        }
    }
}
