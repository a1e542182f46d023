/*
 * Code-behind for a resource dictionary of watch list data templates. When the application's main
 * window is in design mode, the constructor merges two dictionaries from the Themes assembly: the
 * black-theme brushes and all control styles. This lets the templates' resource references resolve
 * in the designer. At run time only InitializeComponent runs, loading the XAML.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Telerik.Windows.Controls;

#endregion Using Directives
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public partial class WatchListDataTemplates : ResourceDictionary
    {

        /// <summary>
        /// Initializes a new instance of the <see 
        /// cref="WatchListDataTemplates"/> class.
        /// </summary>
        public WatchListDataTemplates()
        {
            // The main window serves only as the element passed to the design-mode check.
            UIElement root = Application.Current.MainWindow;
            if (DesignerProperties.GetIsInDesignMode(root))
            {
                ResourceDictionary themes = new ResourceDictionary();

                themes = new ResourceDictionary();
                themes.Source = new Uri("/Themes;component/BrushResources-BlackTheme.xaml", UriKind.Relative);
                this.MergedDictionaries.Add(themes);

                themes = new ResourceDictionary();
                themes.Source = new Uri("/Themes;component/Controls/AllControls.xaml", UriKind.Relative);
                this.MergedDictionaries.Add(themes);
            }
            // Merging runs before this call, so the theme resources are already present when the
            // templates' XAML is parsed.
            this.InitializeComponent();
        }
     }
}
