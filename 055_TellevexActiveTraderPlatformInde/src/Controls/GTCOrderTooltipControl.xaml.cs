/*
 * Code-behind for a tooltip user control that has no logic of its own. The constructor only loads
 * the content defined in the XAML.
 */
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Interaction logic for GTCOrderTooltipControl.xaml
    /// </summary>
    public partial class GTCOrderTooltipControl : UserControl
    {
        public GTCOrderTooltipControl()
        {
            InitializeComponent();
        }
    }
}
