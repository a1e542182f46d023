using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Static helpers that bind a MenuItemDataCollection to a RadMenu as its DataContext, and later
    /// undo or restyle that binding.
    /// </summary>
    public static class RadMenuItemData
    {
        private const string DictionaryName = "CommonUI;component/ToolContainer/MenuItemDataDictionary.xaml";

        public const string DefaultDataTemplateKey = "defaultMenuItemTemplate";
        public const string MenuItemBindingsKey = "menuItemContainerBindings";

        /// <summary>
        /// Binds with the templates of MenuItemDataDictionary.xaml.
        /// </summary>
        public static void SetMenuItemData(RadMenu radMenu, MenuItemDataCollection menuItems)
        {
            SetMenuItemData(radMenu, menuItems, null);
        }

        /// <summary>
        /// Sets the data for a Telerik RadMenu.
        /// </summary>
        public static void SetMenuItemData(RadMenu radMenu, MenuItemDataCollection menuItems, ResourceDictionary menuItemTemplates)
        {
            // Each item shows its text and its child items; the containers follow the items' state.
            if (menuItemTemplates == null)
            {
                menuItemTemplates = new ResourceDictionary { Source = new Uri("/" + DictionaryName, UriKind.Relative) };
            }
            radMenu.ItemTemplate = (DataTemplate)menuItemTemplates[DefaultDataTemplateKey];
            radMenu.ItemContainerStyle = (Style)menuItemTemplates[MenuItemBindingsKey];

            // Set the DataContext, also do a data binding to ItemsSource of the RadMenu
            radMenu.DataContext = menuItems;

            // A binding to update when the Items property changes via property notification.
            radMenu.SetBinding(
                ItemsControl.ItemsSourceProperty,
                new Binding { Path = new PropertyPath("Items"), Mode = BindingMode.OneWay }
            );

            // Setup a event on the RadMenu to register and unregister events for all the items
            menuItems.SubscribeToRadMenuClick(radMenu);
        }

        /// <summary>
        /// Unregisters eventdata and clears data context for RadMenu.
        /// </summary>
        public static void ClearMenuItemData(RadMenu radMenu)
        {
            // Since the MenuItemData is set as the DataContext, we have to clear them
            // and unregister their events first.
            if (radMenu.DataContext != null)
            {
                // Only a MenuItemDataCollection is unsubscribed and cleared; any other DataContext
                // is left on the menu as it is.
                var oldItems = radMenu.DataContext as MenuItemDataCollection;
                if (oldItems != null)
                {
                    // Unsubscribe before clearing the DataContext, otherwise the collection keeps
                    // its click handlers on this menu.
                    oldItems.UnsubscribeToRadMenuClick(radMenu);
                    oldItems = null;

                    // Clear the datacontext
                    radMenu.DataContext = null;
                }
            }

            // Clear Resource values set by Template selector
            radMenu.ItemTemplateSelector = null;
        }

        /// <summary>
        /// Applies style setting to context menu.
        /// In order to apply the style change, do a ClearValue, setting Style to Resource, and re-set DataContext.
        /// </summary>
        public static void ApplyStyle(RadMenu radMenu, Style menuStyle)
        {
            // Save the DataContext
            var contextMenuItems = radMenu.DataContext;
            // Clearing first and then restoring the same DataContext makes the ItemsSource binding
            // re-evaluate, so items are rebuilt under the new style.
            radMenu.ClearValue(FrameworkElement.DataContextProperty);
            radMenu.Style = menuStyle;
            // Restores the saved value, which may be null if no items were set.
            radMenu.DataContext = contextMenuItems;
        }
    }
}
