using System.Windows;
using System.Windows.Controls;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Allows to Handler Template Selector
    /// </summary>
    public class AccountBrowserMenuTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the NormalTemplate
        /// </summary>
        public DataTemplate NormalTemplate { get; set; }

        /// <summary>
        /// Gets or sets the HeaderTemplate
        /// </summary>
        public DataTemplate HeaderTemplate { get; set; }

        /// <summary>
        /// Handles the selection of the template
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            MenuItemData itemData = item as MenuItemData;
            DataTemplate template = null;
            // Non-menu data gets no template, leaving the choice to the default WPF lookup.
            if(itemData == null)
            {
                return template;
            }

            // Items with children, such as the root and section items, get the header template;
            // leaves and empty sections get the normal one.
            if (itemData.Items != null && itemData.Items.Count > 0)
            {
                template = HeaderTemplate;
            }
            else
            {
                template = NormalTemplate;
            }

            return template; 
        }   
    }
}
