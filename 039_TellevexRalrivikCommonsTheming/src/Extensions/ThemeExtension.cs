/*
 * Markup extension that looks up a resource dynamically by key, so the value follows later
 * resource changes such as theme swaps.
 */
using System.Windows;
using System.Windows.Markup;

namespace Tellevex.Ralrivik.Commons.Theming.Extensions
{
    [MarkupExtensionReturnType(typeof(object))]
    public class ThemeExtension : DynamicResourceExtension
    {
        private string _key;

        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                ResourceKey = value;
            }
        }
    }
}
