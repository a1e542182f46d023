/*
 * Code-behind for the trade header, exported through MEF under the contract name "TradeHeader" as
 * a UserControl with a non-shared policy, so each import gets a new instance.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.ComponentModel.Composition;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TradeHeader.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("TradeHeader", typeof(UserControl))]
    public partial class TradeHeader : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TradeHeader"/> class.
        /// </summary>
        public TradeHeader()
        {
            this.InitializeComponent();
        }

    }
}
