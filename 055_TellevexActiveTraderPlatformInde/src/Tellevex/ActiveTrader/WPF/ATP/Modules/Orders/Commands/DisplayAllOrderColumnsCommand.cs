/*
 * Replaces the saved order-column layout with every column listed in an embedded XML definition,
 * through a MEF-exported command named DisplayAllOrderColumns. The only state is the orders
 * preferences object, which comes in through the importing constructor. Execute parses the XML and
 * loads it as ColumnDefinitions. It then copies each column's ID and Width into an
 * OrdersColumnPreference and assigns the finished list to OrderColumns in one step.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Orders.Commands
{
    [Export("DisplayAllOrderColumns", typeof(ICommand))]
    public class DisplayAllOrderColumnsCommand : ICommand
    {
        /// <summary>
        /// Lists 27 column ids in display order. The first eight, in the same order, are exactly
        /// the layout that DisplayDefaultOrderColumnsCommand applies.
        /// </summary>
        private const string ALL_COLUMNS =
            "<columnDefinitions>" +
                "<columns>" +
                    "<column><id>Symbol</id></column>" +
                    "<column><id>Action</id></column>" +
                    "<column><id>Status</id></column>" +
                    "<column><id>OrderType</id></column>" +
                    "<column><id>TradeDesc</id></column>" +
                    "<column><id>TIF</id></column>" +
                    "<column><id>Account</id></column>" +
                    "<column><id>OrderDateTime</id></column>" +
                    "<column><id>LastPrice</id></column>" +
                    "<column><id>LastTick</id></column>" +
                    "<column><id>Bid</id></column>" +
                    "<column><id>Ask</id></column>" +
                    "<column><id>OrderNumber</id></column>" +
                    "<column><id>MarketSession</id></column>" +
                    "<column><id>CancelDate</id></column>" +
                    "<column><id>Basket</id></column>" +
                    "<column><id>TradeType</id></column>" +
                    "<column><id>Destination</id></column>" +
                    "<column><id>ExchangeFund</id></column>" +
                    "<column><id>ExchangeFundDescription</id></column>" +
                    "<column><id>SecurityDescription</id></column>" +
                    "<column><id>CUSIP</id></column>" +
                    "<column><id>ISIN</id></column>" +
                    "<column><id>Currency</id></column>" +
                    "<column><id>TrailingType</id></column>" +
                    "<column><id>TrailAmount</id></column>" +
                    "<column><id>Conditions</id></column>" +
                "</columns>" +
            "</columnDefinitions>";

        private IOrdersPreferences _preferences;

        [ImportingConstructor]
        public DisplayAllOrderColumnsCommand([Import] IOrdersPreferences ordersPreferences)
        {
            this._preferences = ordersPreferences;
        }

        #region ICommand Members

        /// <summary>
        /// WPF calls this each time RequerySuggested fires. The command stays disabled only when
        /// the container supplied no preferences object, which Execute would otherwise dereference.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return this._preferences != null;
        }

        /// <summary>
        /// Passes subscriptions straight to CommandManager.RequerySuggested, so bound controls
        /// re-check CanExecute on WPF's general requery events; this class never raises the event
        /// itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // The constant string is parsed again on every run, so each execution works from a
            // fresh definition.
            XElement element = XElement.Parse(ALL_COLUMNS);
            ColumnDefinitions definitions = ColumnDefinitions.Load(element);

            var orderColumns = from c in definitions.Columns
                     select new OrdersColumnPreference
                     {
                         ColumnID = c.ID,
                         ColumnWidth = c.Width
                     };

            // ToList materializes the projection before assignment, so OrderColumns receives a
            // concrete list of 27 entries rather than a deferred query over definitions.
            this._preferences.OrderColumns = orderColumns.ToList<OrdersColumnPreference>();
        }

        #endregion
    }
}
