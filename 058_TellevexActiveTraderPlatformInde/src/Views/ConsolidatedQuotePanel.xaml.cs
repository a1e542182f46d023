/*
 * Code-behind for a panel that, on its first Loaded event, copies its DataContext into the
 * DataContextProxy resource if it has one. Bindings that read from that resource then see the same
 * view model as the panel.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public partial class ConsolidatedQuotePanel : UserControl
    {
        public ConsolidatedQuotePanel()
        {
            InitializeComponent();
            Loaded += OnConsolidatedQuotePanelLoaded;
        }

        void OnConsolidatedQuotePanelLoaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes first so it runs only once. If the panel is reloaded, or
            // its DataContext changes later, the new value is not pushed to the proxy.
            Loaded -= OnConsolidatedQuotePanelLoaded;

            // A panel without the resource skips the copy. A resource under this key that isn't a
            // DataContextProxy makes the cast throw.
            if (this.Resources.Contains("dataContextProxy"))
            {
                ((DataContextProxy)this.Resources["dataContextProxy"]).DataSource = this.DataContext;
            }
        }
    }
}
