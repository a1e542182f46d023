/*
 * Picks the style for each menu item: an item whose MenuItemData text is null or empty gets
 * NoHoverMenuItemStyle, and every other item gets OptionChainMenuItemStyle. Both styles are
 * settable properties and are returned as they are.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class CustomTemplateSelector : StyleSelector
    {
        #region Properties

        public Style OptionChainMenuItemStyle { get; set; }
        public Style NoHoverMenuItemStyle { get; set; }

        #endregion

        #region Constructor

        public CustomTemplateSelector()
        {
        }

        #endregion

        /// <summary>
        /// Treats item as MenuItemData and does not look at the container.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            MenuItemData elem = item as MenuItemData;

            Style star = new Style();
            star = OptionChainMenuItemStyle;

            if(string.IsNullOrEmpty(elem.Text))
            {
                star = NoHoverMenuItemStyle;
            }
            else
            {
                star = OptionChainMenuItemStyle;
            }
            return star;
        }
    }
}
