/*
 * Shows the delete button template only on order and simulated order rows. Every other row, and a
 * null item, gets a new empty DataTemplate, so no button appears.
 */
namespace Tellevex.OptionsCalculator.UI.TemplateSelectors
{
    using System.Windows;
    using Controls = System.Windows.Controls;
    using Tellevex.OptionsCalculator.BusinessLogic.Models;
    using Tellevex.OptionsCalculator.UI.Views;
    using Tellevex.OptionsCalculator.Common.Models;

    public class DeleteButtonTemplateSelector : Controls.DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate dataTemplate = new DataTemplate();
            var order = (Order)item;
            if (order != null)
            {
                // This if has no else, so any other RowType keeps the empty template created
                // above.
                if (order.RowType == StrategyRowType.Order
                    || order.RowType == StrategyRowType.SimulatedOrder)
                    dataTemplate = Application.Current.Resources["DeleteButtonTemplate"] as DataTemplate;
            }
            
            return dataTemplate;
        }
    }
}
