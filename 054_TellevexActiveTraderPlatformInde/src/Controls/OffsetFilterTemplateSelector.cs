/*
 * Chooses the template for each entry of an offset filter menu. Items with IsHeader set get
 * HeaderTemplate, and OffsetFilterMenuItem entries flagged IsCustomOffset get
 * CustomOffsetTemplate. Every other item, including null or anything that is not a MenuItemData,
 * gets NormalTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{

    public class OffsetFilterTemplateSelector : DataTemplateSelector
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
                // The header test runs first, so a header item gets HeaderTemplate even if it is
                // also a custom offset item.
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
