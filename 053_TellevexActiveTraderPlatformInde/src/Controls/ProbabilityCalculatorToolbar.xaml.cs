/*
 * User control with no code-side logic; its constructor only loads the markup defining its
 * content.
 */
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
  public partial class ProbabilityCalculatorToolbar : UserControl
  {
    public ProbabilityCalculatorToolbar()
    {
      InitializeComponent();
    }
  }
}
