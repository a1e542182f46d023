/*
 * Chooses the strategy name cell template. An exact "Unpaired" strategy total gets its own
 * template. Other strategy totals, simulated strategies and closing trades get the strategy
 * dropdown. Order rows get the order dropdown, and totals rows get the totals template. The two if
 * statements run in sequence, so the second can overwrite what the first picked.
 */
namespace Tellevex.OptionsCalculator.UI.TemplateSelectors
{
    using System.Windows;
    using Controls = System.Windows.Controls;
    using Tellevex.OptionsCalculator.BusinessLogic.Models;
    using Tellevex.OptionsCalculator.UI.Views;
    using Tellevex.OptionsCalculator.Common.Models;

    public class StrategyNameTemplateSelector : Controls.DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Stays as a new, empty template for a null item and for row types no branch matches.
            DataTemplate dataTemplate = new DataTemplate();
            var order = (Order)item;
            if (order != null)
            {
                // The comparison is case-sensitive. The template set here survives only because
                // the second if and its else-ifs never match an "Unpaired" strategy total.
                if (order.StrategyFullName == "Unpaired" && order.RowType == StrategyRowType.StrategyTotal)
                {
                    dataTemplate = Application.Current.Resources["PC_UnpairedStrategyCellTemplate"] as DataTemplate;
                }

                // && binds tighter than ||, so the name test applies only to StrategyTotal. A
                // total named in another letter case, such as "UNPAIRED", fails both ifs and keeps
                // the empty template. StrategyFullName must be non-null on StrategyTotal rows,
                // because ToLower is called on it.
                if (order.RowType == StrategyRowType.StrategyTotal
                    && order.StrategyFullName.ToLower() != "unpaired"
                    || order.RowType == StrategyRowType.SimulatedStrategy
                    || order.RowType == StrategyRowType.ClosingTrade
                    || order.RowType == StrategyRowType.SimulatedClosingTrade)
                {
                    dataTemplate = Application.Current.Resources["StrategyDropdownTemplate"] as DataTemplate;
                }
                else if (order.RowType == StrategyRowType.Order || order.RowType == StrategyRowType.SimulatedOrder)
                {
                    // Real and simulated order legs get the order dropdown instead of the strategy
                    // one.
                    dataTemplate = Application.Current.Resources["OrderDropdownTemplate"] as DataTemplate;
                }
                else if (order.RowType == StrategyRowType.TotalsRow)
                {
                    // The grand totals row shows the totals cell template.
                    dataTemplate = Application.Current.Resources["TotalsCellTemplate"] as DataTemplate;
                }
            }

            return dataTemplate; 
        }
    }
}
