using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The trade ticket's preview and confirmation of the order it holds.
    /// </summary>
    public partial class TradeOrderPreviewControl : UserControl
    {
        public TradeOrderPreviewControl()
        {
            InitializeComponent();
        }
    }
}
