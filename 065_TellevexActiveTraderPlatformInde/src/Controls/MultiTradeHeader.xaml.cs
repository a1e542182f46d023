/*
 * Header control exported to MEF as a UserControl under its contract name, created anew for each
 * import, that only loads its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
  [Export("MultiTradeHeader", typeof (UserControl))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public partial class MultiTradeHeader
  {
    public MultiTradeHeader()
    {
      this.InitializeComponent();
    }
  }
}
