using System.Windows;
using System.Windows.Controls;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Looks up the template in application resources by the field's DataTemplateID name, e.g. IV30
    /// maps to the key "IV30"; it also serves an ItemsControl as its ItemTemplateSelector.
    /// </summary>
    public class QuoteFieldDataTemplateSelector : DataTemplateSelector, IDataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            System.Windows.DataTemplate template = null;
            // Non-QuoteField items and IDs with no matching resource both yield null, leaving the
            // caller to fall back.
            if (item is QuoteField)
            {
                QuoteField field = item as QuoteField;
                template = Application.Current.Resources[field.DataTemplateID.ToString()] as System.Windows.DataTemplate;
            }
            return template;
        }
    }
}
