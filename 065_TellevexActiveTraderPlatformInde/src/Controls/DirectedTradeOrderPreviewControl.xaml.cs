/*
 * Builds a directed trade order preview from its markup; unlike the header controls, it carries no
 * MEF export attributes.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;


    using Telerik.Windows.Controls;

    public partial class DirectedTradeOrderPreviewControl : UserControl
    {
        public DirectedTradeOrderPreviewControl()
        {
            InitializeComponent();
        }
    }
}
