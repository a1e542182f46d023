/*
 * A tab control with its own default style key that creates ATTabItem containers for its items.
 * The attribute tells design tools that ItemContainerStyle targets ATTabItem.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [System.Windows.StyleTypedProperty
        (Property = "ItemContainerStyle", StyleTargetType = typeof(ATTabItem))]

    public class ATTabControl : RadTabControl
    {
        public ATTabControl()
        {
            this.DefaultStyleKey = typeof(ATTabControl);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ATTabItem();
        }
    }
}
