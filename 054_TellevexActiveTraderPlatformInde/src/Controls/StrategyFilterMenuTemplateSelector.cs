/*
 * Chooses the strategy filter menu template. Items whose IsHeader is true get HeaderTemplate, and
 * everything else, including null or non-MenuItemData items, falls back to NormalTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class StrategyFilterMenuTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HeaderTemplate { get; set; }
        public DataTemplate NormalTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            MenuItemData menuItem = item as MenuItemData;
            DataTemplate template = NormalTemplate;

            if (menuItem != null && menuItem.IsHeader)
            {
                template = HeaderTemplate;
            }
            return template;
        }
    }
}
