using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The one-line quote that the trade tickets, time and sales and the option tools show above their
    /// own content; it shows the quote of the view model it is given as DataContext.
    /// </summary>
    public partial class QuickQuoteUserControl : UserControl
    {
        public static readonly DependencyProperty LayoutProperty =
            DependencyProperty.Register("Layout", typeof(QuickQuoteLayout), typeof(QuickQuoteUserControl),
                                        new PropertyMetadata(QuickQuoteLayout.SingleLine));

        public QuickQuoteUserControl()
        {
            InitializeComponent();
        }

        public QuickQuoteLayout Layout
        {
            get { return (QuickQuoteLayout)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }
    }
}
