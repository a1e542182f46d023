/*
 * Selects the template for watch list grid cells. SelectTemplate ignores the item and container
 * and returns ValidTemplate every time, which is null if it was never set.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class WatchListGridCellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate InvalidTemplate { get; set; }

        public DataTemplate ValidTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return ValidTemplate;
        }
    }
}
