/*
 * Code-behind for a XAML resource dictionary whose constructor loads the resources declared in its
 * markup.
 */
using System.Windows;
using System.Windows.Interactivity;
using Telerik.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public partial class MarketBarRadMenuResources : ResourceDictionary
    {
        
        public MarketBarRadMenuResources()
        {
            // Without this call the dictionary stays empty, because its entries exist only in the
            // paired XAML.
            InitializeComponent();
        }
    }
}
