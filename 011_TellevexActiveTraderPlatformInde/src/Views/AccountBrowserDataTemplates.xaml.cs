/*
 * Resource dictionary whose constructor, when the main window reports design mode, first merges
 * the white-theme brushes and the shared control styles so the data templates can resolve their
 * resources in the designer; at run time only the XAML content is loaded.
 */
using System;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public partial class AccountBrowserDataTemplates : ResourceDictionary
    {
        public AccountBrowserDataTemplates()
        {
            #region support design time
            UIElement currentRoot = Application.Current.MainWindow;

            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(currentRoot))
            {
                ResourceDictionary rd = new ResourceDictionary();
                rd.Source = new Uri("/Themes;component/BrushResources-WhiteTheme.xaml", UriKind.Relative);
                this.MergedDictionaries.Add(rd);

                rd = new ResourceDictionary();
                rd.Source = new Uri("/Themes;component/Controls/AllControls.xaml", UriKind.Relative);
                this.MergedDictionaries.Add(rd);
            }
            #endregion

            InitializeComponent();
        }
    }
}
