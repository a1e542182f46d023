/*
 * Supplies a XAML user control through MEF under the contract name OrderStatusHeader, with a new
 * instance for every import.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    [Export("OrderStatusHeader", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class OrderStatusHeader
    {
        public OrderStatusHeader()
        {
            // Loads the control's XAML-defined content; without this call the header shows
            // nothing.
            this.InitializeComponent();
        }
    }
}
