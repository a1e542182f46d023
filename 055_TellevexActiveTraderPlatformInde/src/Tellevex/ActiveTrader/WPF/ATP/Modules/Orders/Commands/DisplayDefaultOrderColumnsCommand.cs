/*
 * Resets the saved order-column layout to eight default columns, through a MEF-exported command
 * named DisplayDefaultOrderColumns. It follows the same path as the all-columns command. Execute
 * parses the embedded XML and loads it as ColumnDefinitions. It then copies each column's ID and
 * Width into an OrdersColumnPreference and assigns the list to the imported preferences'
 * OrderColumns.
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
    [Export("DisplayDefaultOrderColumns", typeof(ICommand))]
    public class DisplayDefaultOrderColumnsCommand : ICommand
    {
        /// <summary>
        /// These eight ids are also the first eight of the all-columns list, kept in the same
        /// order.
        /// </summary>
        private const string DEFAULT_COLUMNS =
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
                "</columns>" +
            "</columnDefinitions>";

        private IOrdersPreferences _preferences;
        [ImportingConstructor]
        public DisplayDefaultOrderColumnsCommand([Import] IOrdersPreferences ordersPreferences)
        {
            this._preferences = ordersPreferences;
        }

        #region ICommand Members

        /// <summary>
        /// Enabled only when an IOrdersPreferences instance was imported, because Execute has no
        /// other guard before it dereferences _preferences.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return this._preferences != null;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            XElement element = XElement.Parse(DEFAULT_COLUMNS);
            ColumnDefinitions definitions = ColumnDefinitions.Load(element);

            var orderColumns = from c in definitions.Columns
                               select new OrdersColumnPreference
                               {
                                   ColumnID = c.ID,
                                   ColumnWidth = c.Width
                               };

            // The whole OrderColumns value is replaced with the eight-entry list. No earlier
            // column entry or width is merged into it.
            this._preferences.OrderColumns = orderColumns.ToList<OrdersColumnPreference>();
        }

        #endregion
    }
}
