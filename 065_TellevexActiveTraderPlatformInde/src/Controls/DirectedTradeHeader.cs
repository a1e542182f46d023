/*
 * Supplies a header user control through MEF under the contract name DirectedTradeHeader;
 * NonShared gives every import a new instance.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    using Telerik.Windows.Controls;

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("DirectedTradeHeader", typeof(UserControl))]
    public partial class DirectedTradeHeader : UserControl
    {
        public DirectedTradeHeader()
        {
            // Builds the control's content from its markup.
            InitializeComponent();
        }
    }
}
