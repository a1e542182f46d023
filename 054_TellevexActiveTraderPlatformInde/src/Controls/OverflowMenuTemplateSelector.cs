/*
 * Chooses the template for each overflow menu entry using the same rules as the offset filter
 * selector. Header items get HeaderTemplate, and OffsetFilterMenuItem entries with IsCustomOffset
 * get CustomOffsetTemplate. Null, non-MenuItemData and all remaining items get NormalTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class OverflowMenuTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate CustomOffsetTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            MenuItemData menuItem = item as MenuItemData;

            DataTemplate template = NormalTemplate;

            if (menuItem != null)
            {
                // The header check comes first, so it takes priority over the custom offset check.
                if (menuItem.IsHeader)
                {
                    template = HeaderTemplate;
                }
                else if (menuItem is OffsetFilterMenuItem && (menuItem as OffsetFilterMenuItem).IsCustomOffset)
                {
                    template = CustomOffsetTemplate;
                }
            }

            return template;
        }
    }
}
