/*
 * Chooses the option type menu template. Items with IsHeader set get HeaderTemplate, and all
 * others, including null and objects that are not MenuItemData, get NormalTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class OptionTypeMenuTemplateSelector : DataTemplateSelector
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
