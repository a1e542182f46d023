/*
 * Extends RadGridView with a HeaderCellWidthChanged event, which code in the same assembly raises
 * through OnRaiseHeaderCellWidthChanged. It also makes data rows use CustomGridRow containers,
 * while group items keep GridViewGroupRow.
 */
using System;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ATRadGridView : RadGridView
    {
        public event EventHandler<CellWidthChangedEventArgs<Double>> HeaderCellWidthChanged;

        internal void OnRaiseHeaderCellWidthChanged(GridViewHeaderCell cell, double oldValue, double newValue)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave a null handler.
            EventHandler<CellWidthChangedEventArgs<double>> handler = HeaderCellWidthChanged;
            if (handler != null)
            {
                handler(this, new CellWidthChangedEventArgs<double>(cell, oldValue, newValue));
            }
        }

        protected override System.Windows.DependencyObject CreateItem()
        {
            return new CustomGridRow();
        }

        protected override System.Windows.DependencyObject GetContainerForItemOverride(object item)
        {
            if (item is Telerik.Windows.Data.IGroup)
            {
                return new GridViewGroupRow();
            }
            return this.CreateItem();
        }

        /// <summary>
        /// Items that already are a CustomGridRow or GridViewGroupRow serve as their own rows and
        /// are not wrapped.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is CustomGridRow || item is GridViewGroupRow);
        }
    }
}
