/*
 * Drives the row-details area of one multi-trade entry. When the details grid loads, it moves
 * keyboard focus to the first tab-stop control and sets the GTC time combo box. When the order
 * type selection changes, it switches the control to a matching visual state. Every state name
 * used here must exist in the XAML markup, because GoToState changes nothing for an unknown name.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using static Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.Trade;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Row details control for a single entry of a multi-trade ticket.
    /// </summary>
    public partial class MultiTradeRowDetailControl
    {



        #region Constructors And Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiTradeRowDetailControl"/> class.
        /// </summary>
        public MultiTradeRowDetailControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The sender is expected to be a Panel; any other sender ends the handler with nothing
        /// changed.
        /// </summary>
        private void RowDetailsGrid_Loaded(object sender, RoutedEventArgs e)
        {



            // Any exception from the steps below is discarded, so a failure leaves focus and the
            // combo box as they were and never reaches the caller.
            try
            {
                var control = sender as Panel;
                if (control == null)
                {
                    return;
                }

                // ChildrenOfType walks the panel's descendants, and the first one with IsTabStop
                // set gets focus, so element order in the markup decides where the user lands.
                var focusable = control.ChildrenOfType<Control>().Where(c => c.IsTabStop).FirstOrDefault();
                if (focusable != null)
                {
                    focusable.Focus();
                }

                // The GTC combo selection is copied from the view model's GTCTime once on each
                // load.
                var dataContext = this.DataContext as TradeViewModel;
                GTCTimeComboBox.SelectedItem = dataContext.GTCTime;
            }
            catch (Exception)
            {
            }
        }

        private void cboOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            var multiTradeItem = this.DataContext as MultiTradeItem;
            // Falls back to NoneSelected when the item, its trade or its order type is missing,
            // which leads to the NoOrderType state.
            var orderTypes = OrderTypes.NoneSelected;

            if (multiTradeItem != null && multiTradeItem.TradeItem != null && multiTradeItem.TradeItem.OrderType != null)
            {
                orderTypes = multiTradeItem.TradeItem.OrderType.Key;
            }
            switch (orderTypes)
            {
                case OrderTypes.Market:
                    VisualStateManager.GoToState(this, "Market", true);
                    break;
                case OrderTypes.Limit:
                    VisualStateManager.GoToState(this, "Limit", true);

                    break;
                case OrderTypes.StopLoss:
                    VisualStateManager.GoToState(this, "Stop", true);
                    break;
                case OrderTypes.StopLimit:
                    // Stop-limit uses StopAndLimit unless the security is known to be a bond,
                    // which reuses the Stop state: a stock gives StopAndLimit, a bond gives Stop,
                    // and no security gives StopAndLimit.
                    if (multiTradeItem == null || multiTradeItem.TradeItem == null || multiTradeItem.TradeItem.Security == null)
                    {
                        VisualStateManager.GoToState(this, "StopAndLimit", true);
                    }
                    else if (multiTradeItem.TradeItem.Security.Type != SecurityType.Bond)
                    {
                        VisualStateManager.GoToState(this, "StopAndLimit", true);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "Stop", true);
                    }

                    break;

                case OrderTypes.TrailingStopLimitDollar:
                    VisualStateManager.GoToState(this, "TrailingStopLimitDollar", true);
                    break;
                case OrderTypes.TrailingStopLimitPercent:
                    VisualStateManager.GoToState(this, "TrailingStopLimitPercent", true);
                    break;
                case OrderTypes.TrailingStopDollar:
                    VisualStateManager.GoToState(this, "TrailingStopDollar", true);
                    break;
                case OrderTypes.TrailingStopPercent:
                    VisualStateManager.GoToState(this, "TrailingStopPercent", true);
                    break;
                // Covers NoneSelected and any order type key not listed above.
                default:
                    VisualStateManager.GoToState(this, "NoOrderType", true);
                    break;
            }


        }



        #endregion

    }
}
