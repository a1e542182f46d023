/*
 * User control whose content comes solely from its XAML markup, loaded in the constructor.
 */
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
  public partial class ProfitLossCalculatorChartSettings : UserControl
  {
    public ProfitLossCalculatorChartSettings()
    {
      InitializeComponent();
    }
  }
}
