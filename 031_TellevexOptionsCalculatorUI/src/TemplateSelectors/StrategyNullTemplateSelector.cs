/*
 * Blanks the cell on strategy total rows. Every other row uses whatever the base
 * DataTemplateSelector returns; for the stock WPF selector that is null, which leaves the cell's
 * default presentation.
 */
namespace Tellevex.OptionsCalculator.UI.TemplateSelectors
{
    using System.Windows;
    using Controls = System.Windows.Controls;
    using Tellevex.OptionsCalculator.BusinessLogic.Models;
    using Tellevex.OptionsCalculator.UI.Views;
    using Tellevex.OptionsCalculator.Common.Models;

    public class StrategyNullTemplateSelector : Controls.DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate dataTemplate = new DataTemplate();
            // A direct cast, so a non-null item that is not an Order throws InvalidCastException.
            // A null item returns the new, empty template created above.
            var order = (Order)item;
            if (order != null)
            {
                if (order.RowType == StrategyRowType.StrategyTotal)
                {
                    dataTemplate = Application.Current.Resources["EmptyCellTemplate"] as DataTemplate;
                }
                else
                {
                    // The base implementation ignores both arguments.
                    dataTemplate = base.SelectTemplate(item, container);
                }
            }

            return dataTemplate; 
        }
    }
}
