/*
 * A MEF-exported quote view. It is NonShared, so each import gets a new instance. Each instance
 * creates its own IQuoteViewModel through ClassFactory and makes it the DataContext. On the first
 * Loaded event it hands that view model to the DataContextProxy resource, if the view has one.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("QuoteView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class QuotesView : UserControl
    {
        public QuotesView()
        {
            InitializeComponent();

            // Loaded is subscribed before the DataContext is assigned. The handler runs later,
            // when the view is loaded, so the view model is already set by then.
            IQuoteViewModel quoteViewModel = ClassFactory.CreateInstance<IQuoteViewModel>();
            Loaded += OnQuotesViewLoaded;
            DataContext = quoteViewModel;
        }

        void OnQuotesViewLoaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes first so the proxy is set only on the first load. A
            // DataContext replaced later does not reach the proxy.
            Loaded -= OnQuotesViewLoaded;
            
            // A view without this resource skips the copy. If the key holds something other than a
            // DataContextProxy, the cast throws.
            if (this.Resources.Contains("dataContextProxy"))
            {
                ((DataContextProxy)this.Resources["dataContextProxy"]).DataSource = this.DataContext;
            }
        }
    }

}
