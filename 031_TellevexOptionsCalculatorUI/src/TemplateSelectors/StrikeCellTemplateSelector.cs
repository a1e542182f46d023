/*
 * Chooses the strike cell template by RowType. Real order rows get the strike comboboxes, and
 * simulated child, simulated order and simulated closing trade rows get the stock strike template.
 * Strategy total and totals rows get null, and all other rows get the read-only strike template. A
 * null item gets a new, empty template rather than null.
 */
namespace Tellevex.OptionsCalculator.UI.TemplateSelectors
{
    using System.Windows;
    using Controls = System.Windows.Controls;
    using Tellevex.OptionsCalculator.BusinessLogic.Models;
    using Tellevex.OptionsCalculator.UI.Views;
    using Tellevex.OptionsCalculator.Common.Models;

    public class StrikeCellTemplateSelector : Controls.DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate dataTemplate = new DataTemplate();
            var order = (Order)item;
            if (order != null)
            {
                // Only real Order rows get the strike comboboxes; SimulatedOrder is handled by the
                // next branch.
                if (order.RowType == StrategyRowType.Order)
                {
                    dataTemplate = Application.Current.Resources["StrikeComboboxesCellTemplate"] as DataTemplate;   
                }
                else if(order.RowType == StrategyRowType.SimulatedChildRow
                        || order.RowType == StrategyRowType.SimulatedOrder
                        || order.RowType == StrategyRowType.SimulatedClosingTrade)
                {
                    dataTemplate = Application.Current.Resources["StrikeStockCellTemplate"] as DataTemplate;
                }
                else if (order.RowType == StrategyRowType.StrategyTotal || order.RowType == StrategyRowType.TotalsRow)
                {
                    // An explicit null, unlike the empty template returned for a null item, so the
                    // cell is left without a chosen template.
                    dataTemplate = null;
                }
                else
                {
                    // Catch-all for types such as ClosingTrade, SimulatedStrategy and InsertRow.
                    dataTemplate = Application.Current.Resources["StrikeReadonlyCellTemplate"] as DataTemplate;
                }
            }

            return dataTemplate;
        }
    }
}
