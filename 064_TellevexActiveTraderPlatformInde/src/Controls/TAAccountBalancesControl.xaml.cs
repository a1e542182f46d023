using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Trade Armor's account picker with the chosen account's balances.
    /// </summary>
    public partial class TAAccountBalancesControl : UserControl
    {
        public TAAccountBalancesControl()
        {
            InitializeComponent();
        }
    }
}
