using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The account picker with the chosen account's balances, at the top of the trade tickets.
    /// </summary>
    public partial class AccountBalancesControl : UserControl
    {
        public AccountBalancesControl()
        {
            InitializeComponent();
        }
    }
}
