/*
 * User control with no code-side logic; its constructor only loads the XAML markup that defines
 * its content.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
  public partial class ProfitLossCalculatorToolbar : UserControl
  {
    public ProfitLossCalculatorToolbar()
    {
      InitializeComponent();
    }
  }
}
