/*
 * Builds a condition preview from its markup when constructed, with no other logic; it carries no
 * MEF export attributes.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    using Tellevex.ActiveTrader.PlatformIndependent;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

    public partial class ConditionPreviewControl : UserControl
    {
        public ConditionPreviewControl()
        {
            InitializeComponent();
        }
    }
}
