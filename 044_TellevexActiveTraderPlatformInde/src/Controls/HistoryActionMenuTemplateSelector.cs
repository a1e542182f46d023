/*
 * Picks the action-menu template for a history row: a row whose display symbol is null, empty or
 * whitespace gets WithoutSymbolTemplate, and anything else, even a non-History item, gets
 * WithSymbolTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
	public class HistoryActionMenuTemplateSelector : DataTemplateSelector
	{
		public DataTemplate WithSymbolTemplate { get; set; }
		public DataTemplate WithoutSymbolTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			var history = item as History;
			var template = WithSymbolTemplate;
			if (history != null && string.IsNullOrWhiteSpace(history.DisplaySymbol))
				template = WithoutSymbolTemplate;

			return template;
		}
	}
}
