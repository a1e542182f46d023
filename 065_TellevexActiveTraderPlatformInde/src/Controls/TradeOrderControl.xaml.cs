/*
 * WPF user control code-behind whose constructor only builds the content defined in its XAML
 * markup.
 */
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Interaction logic for TradeOrderControl.xaml
    /// </summary>
    public partial class TradeOrderControl : UserControl
    {
        
        public TradeOrderControl()
        {
            // Without this call the XAML markup is never loaded, so the control shows nothing.
            InitializeComponent();
        }
    }
}
