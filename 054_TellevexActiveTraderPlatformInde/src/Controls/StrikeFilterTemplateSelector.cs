/*
 * Chooses the strike filter menu template. Header items get HeaderTemplate, and a
 * StrikeFilterMenuItem whose FilterType is SpecifyRange gets CustomRangeTemplate. All other items,
 * null included, get NormalTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class StrikeFilterTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate CustomRangeTemplate { get; set; }


        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            MenuItemData menuItem = item as MenuItemData;
            DataTemplate template = NormalTemplate;

            if (menuItem != null && menuItem.IsHeader)
            {
                template = HeaderTemplate;
            }
            else if(menuItem != null && menuItem is StrikeFilterMenuItem && (menuItem as StrikeFilterMenuItem).FilterType == StrikeFilter.SpecifyRange)
            {
                template = CustomRangeTemplate;
            }

            return template;
        }
    }
}
