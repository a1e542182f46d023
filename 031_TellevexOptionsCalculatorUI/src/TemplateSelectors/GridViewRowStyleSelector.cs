/*
 * Maps each Order row's RowType to a row style from application resources. Insert, simulated
 * strategy, strategy total and controls rows each have their own style, and every other row type
 * uses the order row style. A null item gets a new, empty Style.
 */
namespace Tellevex.OptionsCalculator.UI.TemplateSelectors
{
    using System.Windows;
    using System.Windows.Controls;
    using Tellevex.OptionsCalculator.BusinessLogic.Models;
    using Tellevex.OptionsCalculator.Common.Models;
    using Of = Tellevex.OptionsCalculator.Common;

    /// <summary>
    /// Control row style selectors
    /// </summary>
    public class GridViewRowStyleSelector : StyleSelector
    {
        /// <summary>
        /// Row style selector method
        /// </summary>
        /// <param name="item">Order object associated with row</param>
        /// <param name="container">depended object container</param>
        /// <returns>style for row</returns>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Returned only for a null item; it is not one of the resource styles.
            Style newStyle = new Style();
            // A direct cast, so a non-null item that is not an Order throws InvalidCastException.
            var order = (Order)item;
            if (order != null)
            {
                if (order.RowType == StrategyRowType.InsertRow)
                {
                    newStyle = Application.Current.Resources["InsertRowStyle"] as Style;
                }
                else if (order.RowType == StrategyRowType.SimulatedStrategy)
                {
                    newStyle = Application.Current.Resources["SimulatedStrategyRowStyle"] as Style;
                }
                else if (order.RowType == StrategyRowType.StrategyTotal)
                {
                    newStyle = Application.Current.Resources["StrategyRowStyle"] as Style;
                }
                else if (order.RowType == StrategyRowType.Controls)
                {
                        // Controls rows use the PC_NoAccountsRowStyle resource.
                        newStyle = Application.Current.Resources["PC_NoAccountsRowStyle"] as Style;
                }
                else
                {
                    // Catch-all branch: Order, SimulatedOrder, ClosingTrade, TotalsRow and any
                    // other remaining RowType all share this style.
                    newStyle = Application.Current.Resources["OrderRowStyle"] as Style;
                }
            }

            return newStyle;
        }
    }
}
