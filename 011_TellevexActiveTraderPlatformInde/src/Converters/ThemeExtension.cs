/*
 * Lets XAML name a resource through Key; setting it stores the name and also hands the same value
 * to the inherited dynamic resource lookup.
 */
using System.Windows;
using System.Windows.Markup;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    [MarkupExtensionReturnType(typeof(object))]
    public class ThemeExtension : DynamicResourceExtension
    {
        private string _key;
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
                base.ResourceKey = value;
            }
        }
    }
}
