/*
 * Selects the template for history menu entries, giving the normal template to every item except a
 * MenuItemData whose Text is "DateRange" shown in a RadMenuItem.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
	
	public class HistoryMenuTemplateSelector : DataTemplateSelector
	{
		public DataTemplate	NormalMenuItemTemplate { get; set; }
		public DataTemplate	CustomRangeTemplate { get; set; }
		public Style		CustomRangeStyle { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			MenuItemData menuData = item as MenuItemData;
			DataTemplate template = NormalMenuItemTemplate;			// base template is a normal menu item with no extra UI features

			var menuItem = container as RadMenuItem;

			// Custom date range menu item
			if (menuData != null && menuItem != null && menuData.Text == "DateRange")
			{
				// For the date range item the selector also restyles the container, sets its
				// header template and attaches a new CustomMenuItemBehavior, each time it is
				// called for that container.
				template = CustomRangeTemplate;
				menuItem.Style = CustomRangeStyle;
				menuItem.HeaderTemplate = template;
				var behavior = new CustomMenuItemBehavior();
				behavior.Attach(menuItem);
			}

			return template;
		}
	}

}
