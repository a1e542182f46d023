/*
 * A tab item whose static constructor overrides the default style key, so its own style is looked
 * up.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ATTabItem : RadTabItem
    {
        static ATTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ATTabItem),
                new FrameworkPropertyMetadata(typeof(ATTabItem)));
        }
    }
}
