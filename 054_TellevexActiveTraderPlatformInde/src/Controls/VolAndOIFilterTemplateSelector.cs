/*
 * Chooses the volume and open-interest filter menu template by item kind. Headers get
 * HeaderTemplate, VolumeFilterMenuItem gets VolumeTemplate and OpenInterestFilterMenuItem gets
 * OpenInterestTemplate. Null, non-MenuItemData and any other menu item get NormalTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class VolAndOIFilterTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate VolumeTemplate { get; set; }
        public DataTemplate OpenInterestTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            MenuItemData menuItem = item as MenuItemData;

            DataTemplate template = NormalTemplate;

            if (menuItem != null)
            {
                // The checks run in order and stop at the first match, so a header item gets
                // HeaderTemplate whatever its subtype.
                if (menuItem.IsHeader)
                {
                    template = HeaderTemplate;
                }
                else if (menuItem is VolumeFilterMenuItem)
                {
                    template = VolumeTemplate;
                }
                else if (menuItem is OpenInterestFilterMenuItem)
                {
                    template = OpenInterestTemplate;
                }
            }

            return template;
        }
    }
}
