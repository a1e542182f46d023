namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;

    using Tellevex.ActiveTrader.PlatformIndependent.Arranger;
    using Tellevex.ActiveTrader.PlatformIndependent.Balances;
    using Tellevex.ActiveTrader.PlatformIndependent.Clocks;
    using Tellevex.ActiveTrader.PlatformIndependent.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Quotes;
    using Tellevex.ActiveTrader.PlatformIndependent.Trades.DirectedTrade;
    using Tellevex.ActiveTrader.PlatformIndependent.Trades.DirectedTrade.CCMEventAnnouncements;
    using Tellevex.ActiveTrader.PlatformIndependent.Trades.DirectedTrade.Commands;
    using Tellevex.ActiveTrader.PlatformIndependent.Trades.DirectedTrade.Properties;
    using Tellevex.ActiveTrader.PlatformIndependent.Trades.Order;
    using Tellevex.ActiveTrader.PlatformIndependent.Utilities;

    using Telerik.Windows.Controls;

    public partial class DirectedTradeOrderPreviewControl : UserControl
    {
        /// <summary>
        /// Not marked for export, so this preview is created in code or XAML rather than obtained
        /// through MEF composition.
        /// </summary>
        public DirectedTradeOrderPreviewControl()
        {
            // Builds the XAML tree for the read-only preview; named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
