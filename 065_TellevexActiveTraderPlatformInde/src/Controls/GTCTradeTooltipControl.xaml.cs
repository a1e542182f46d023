/*
 * Code-behind that only loads the XAML-defined layout of this tooltip.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
  public partial class GTCTradeTooltipControl
  {
    public GTCTradeTooltipControl()
    {
      this.InitializeComponent();
    }
  }
}
