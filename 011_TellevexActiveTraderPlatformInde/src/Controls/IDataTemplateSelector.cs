namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.Windows;

    /// <summary>
    /// Picks the data template for an item of a LiquidQuoteControl or a slide host.
    /// </summary>
    public interface IDataTemplateSelector
    {
        DataTemplate SelectTemplate(object item, DependencyObject container);
    }
}
