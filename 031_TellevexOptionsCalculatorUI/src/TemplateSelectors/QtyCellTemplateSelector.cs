/*
 * Chooses the quantity cell template by RowType. Strategy total, insert and totals rows show an
 * empty cell. Order and simulated order rows get the editable quantity template, and every other
 * row type gets the read-only one.
 */
namespace Tellevex.OptionsCalculator.UI.TemplateSelectors
{
    using System.Windows;
    using Controls = System.Windows.Controls;
    using Tellevex.OptionsCalculator.BusinessLogic.Models;
    using Tellevex.OptionsCalculator.UI.Helpers;
    using Tellevex.OptionsCalculator.Common.Models;
    using Of = Tellevex.OptionsCalculator.Common;

    public class QtyCellTemplateSelector : Controls.DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate dataTemplate = new DataTemplate();
            // A direct cast, so a non-null item that is not an Order throws InvalidCastException.
            // A null item returns the empty template created above.
            var order = (Order)item;
            if (order != null)
            {
                if (order.RowType == StrategyRowType.StrategyTotal 
                    || order.RowType == StrategyRowType.InsertRow
                    || order.RowType == StrategyRowType.TotalsRow)
                {
                    dataTemplate = Application.Current.Resources["EmptyCellTemplate"] as DataTemplate;
                }
                else if (order.RowType == StrategyRowType.Order 
                    || order.RowType == StrategyRowType.SimulatedOrder)
                {
                    // Only real and simulated order rows can have their quantity edited.
                    dataTemplate = Application.Current.Resources["QtyEditDataTemplate"] as DataTemplate;
                }
                
                else
                {
                    // Covers the remaining types, such as ClosingTrade, SimulatedStrategy and
                    // SimulatedChildRow.
                    dataTemplate = Application.Current.Resources["QtyReadOnlyDataTemplate"] as DataTemplate;
                }
            }

            return dataTemplate;
        }
    }
}
