/*
 * Chooses the Ask column cell template from an Order row's RowType. Strategy total and totals rows
 * get the empty cell template, and every other row type gets the ask button template; both come
 * from application resources.
 */
namespace Tellevex.OptionsCalculator.UI.TemplateSelectors
{
    using System.Windows;
    using Controls = System.Windows.Controls;
    using Tellevex.OptionsCalculator.BusinessLogic.Models;
    using Tellevex.OptionsCalculator.UI.Views;
    using Tellevex.OptionsCalculator.Common.Models;

    public class AskCellTemplateSelector : Controls.DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Returned only when item is null: a new, empty DataTemplate rather than null.
            DataTemplate dataTemplate = new DataTemplate();
            // A direct cast, so a non-null item that is not an Order throws InvalidCastException.
            var order = (Order)item;
            if (order != null)
            {
                if (order.RowType == StrategyRowType.StrategyTotal 
                    || order.RowType == StrategyRowType.TotalsRow)
                {
                    dataTemplate = Application.Current.Resources["EmptyCellTemplate"] as DataTemplate;
                }
                else
                {
                    dataTemplate = Application.Current.Resources["AskButtonDataTemplate"] as DataTemplate;
                }
            }
            
            return dataTemplate;
        }
    }
}
