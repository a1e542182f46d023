/*
 * Picks a menu item template. A MenuItemData whose TemplateName exactly matches the root-template
 * key gets RootTemplate. Any other MenuItemData gets NormalTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class WatchListMenuTemplateSelector : DataTemplateSelector
    {
        private const string RootItemTemplate = "WatchListItemsRootItemTemplate";

        #region Public Properties
        public DataTemplate RootTemplate { get; set; }

        public DataTemplate NormalTemplate { get; set; }

        #endregion

        #region Public Method

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var menuItem = item as MenuItemData;
            DataTemplate template = null;

            // The comparison is ordinal and case-sensitive. Null items, or items that are not
            // MenuItemData, return null.
            if (menuItem != null && menuItem.TemplateName == RootItemTemplate)
                template = RootTemplate;
            else if (menuItem != null)
                template = NormalTemplate;

            return template;
        }

        #endregion
    }
}
