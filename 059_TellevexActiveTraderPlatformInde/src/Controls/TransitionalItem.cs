/*
 * A content control that asks an injected selector for its ContentTemplate each time its content
 * changes, so the template follows whatever content is assigned.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class TransitionalItem : ContentControl
    {
        private readonly IDataTemplateSelector _templateSelector;

        public TransitionalItem(IDataTemplateSelector templateSelector)
        {
            _templateSelector = templateSelector;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            // The container is passed as null, so the selector must decide from the content alone;
            // a null result clears the template.
            ContentTemplate = _templateSelector.SelectTemplate(newContent, null);
        }
    }
}
