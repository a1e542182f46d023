/*
 * Holds a menu's item data and passes RadMenu item clicks to it. When the clicked RadMenuItem's
 * Header is a MenuItemData, that item's OnClick runs. Subscribing and unsubscribing must be paired
 * on the same RadMenu.
 */
#region Using Directives

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Collections.ObjectModel;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.Kali.Common.PAL;
using System.Collections;

using Telerik.Windows.Controls;
using Telerik.Windows;

#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class MenuItemDataCollection : ObservableObject
    {
        public MenuItemDataCollection() { }
        
        /// <summary>
        /// Filled in by MEF composition; nothing in this class reads it.
        /// </summary>
        [Import]
        public IThemeManager ThemeManager { get; set; }

        ObservableCollection<MenuItemData> _childItems = new ObservableCollection<MenuItemData>();
        /// <summary>
        /// Hands out the ObservableCollection itself through IList, so items added or removed raise
        /// change notifications for a bound menu.
        /// </summary>
        public IList<MenuItemData> Items { get { return _childItems; } }

        public void SubscribeToRadMenuClick(RadMenu radMenu)
        {
            radMenu.ItemClick += radMenu_ItemClick;
        }

        public void UnsubscribeToRadMenuClick(RadMenu radMenu)
        {
            radMenu.ItemClick -= radMenu_ItemClick;
        }

        void radMenu_ItemClick(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // The sender is the RadMenu, so the clicked item comes from e.Source; clicks from
            // other sources, and items whose Header is not a MenuItemData, are ignored.
            RadMenuItem radMenuItem = e.Source as RadMenuItem;
            if (radMenuItem != null)
            {
                MenuItemData mnuItemData = radMenuItem.Header as MenuItemData;
                if (mnuItemData != null)
                    mnuItemData.OnClick();
            }
        }
    }
}
