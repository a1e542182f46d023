/*
 * Code-behind that only loads the XAML-defined layout of the replace-order control.
 */
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
  public partial class DirectedTradeReplaceOrderControl
  { 
    public DirectedTradeReplaceOrderControl()
    {
        this.InitializeComponent();
    }
  }
}
