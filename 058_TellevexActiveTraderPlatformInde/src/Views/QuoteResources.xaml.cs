/*
 * A resource dictionary of quote templates. The first instance built merges itself into the
 * application's resources, which lets application-level lookups find these templates. In the
 * designer it also merges the control and brush theme dictionaries so its resources can resolve
 * there. Equality is decided by the ToString text, and the hash code is a constant.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public partial class QuoteResources : ResourceDictionary
    {
        /// <summary>
        /// This flag is static, so only the first instance constructed in the process is added to
        /// the application resources.
        /// </summary>
        static bool _addedToAppResources = false;

        public QuoteResources()
        {
            UIElement mainWindow = Application.Current.MainWindow;
            // These theme merges happen only in design mode. At run time the theme resources are
            // not merged here.
            if (  System.ComponentModel.DesignerProperties.GetIsInDesignMode(mainWindow))
            {
                MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(@"/Themes;component/Controls/AllControls.xaml", UriKind.Relative) });
                MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri(@"/Themes;component/Brushes/BlackTheme/BrushResources.xaml", UriKind.Relative) });
            }
           
            if ( ! _addedToAppResources)
            {
                // The dictionary is merged before InitializeComponent, so it joins the application
                // resources while still empty and gets its entries when the XAML loads.
                Application.Current.Resources.MergedDictionaries.Add(this);
                _addedToAppResources = true;
            }
            InitializeComponent();
        }

        public override bool Equals(object obj)
        {

            ResourceDictionary rdObj = obj as ResourceDictionary;
            if (rdObj != null)
            {
                // Two resource dictionaries are equal exactly when their ToString text matches.
                if (this.ToString() != rdObj.ToString())
                    return false;
                else
                    return true;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Every instance returns the same hash code, which keeps GetHashCode consistent with
            // Equals when instances compare equal by their text.
            return "Quotes".GetHashCode();
        }            
    }
}
