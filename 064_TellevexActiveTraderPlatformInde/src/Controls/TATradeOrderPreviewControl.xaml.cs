/*
 * Code-behind for a user control that adds nothing beyond loading its XAML-defined layout at
 * construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public partial class TATradeOrderPreviewControl : System.Windows.Controls.UserControl
    {
        public TATradeOrderPreviewControl()
        {
            this.InitializeComponent();
        }
    }
}
