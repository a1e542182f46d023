/*
 * Code-behind that only loads the XAML-defined layout of this preview row-detail control.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
  public partial class MultiTradePreviewRowDetailControl
  {
    public MultiTradePreviewRowDetailControl()
    {
      this.InitializeComponent();
    }
  }
}
