/*
 * Picks a cell style for the option chain grid from the row item and the side of the cell's
 * column. In primary columns the style follows the item's InTheMoney flag, and in secondary
 * columns it follows SecondaryInTheMoney on multi-side items. Columns without a side, and cases
 * that fit neither branch, get the primary standard style. An item that is not an option chain
 * item gets null, so the selector picks no style.
 */
using System.Windows.Controls;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public class CellStyleSelector : StyleSelector
    {
        #region Properties

        public System.Windows.Style PrimaryInTheMoneyStyle { get; set; }
        public System.Windows.Style PrimaryStandardStyle { get; set; }
        public System.Windows.Style SecondaryInTheMoneyStyle { get; set; }
        public System.Windows.Style SecondaryStandardStyle { get; set; }
        #endregion // Properties

        #region Methods

        public override System.Windows.Style
        SelectStyle(object item, System.Windows.DependencyObject container)
        {
            BaseOptionChainItemData data = item as BaseOptionChainItemData;

            if (null == data)
            {
                return null;
            }

            GridViewCell cell = container as GridViewCell;

            IOptionChainGridViewColumn column =
                cell.Column as IOptionChainGridViewColumn;

            // A column that does not implement the option chain column interface has no side, so
            // it gets the primary standard style.
            if (null == column)
            {
                return PrimaryStandardStyle;
            }

            if (column.Side == OptionSide.Primary)
            {
                if (!data.InTheMoney)
                {
                    return PrimaryStandardStyle;
                }
                else
                {
                    return PrimaryInTheMoneyStyle;
                }
            }

            // For a secondary column whose item is not multi-side, the cast below yields null, and
            // the method falls through to the primary standard style.
            if (column.Side == OptionSide.Secondary)
            {
                MultiSideOptionChainItemData mdata =
                    data as MultiSideOptionChainItemData;

                if (null != mdata)
                {
                    if (!mdata.SecondaryInTheMoney)
                    {
                        return SecondaryStandardStyle;
                    }
                    else
                    {
                        return SecondaryInTheMoneyStyle;
                    }
                }
            }

            // Reached for columns whose side is Neither and for secondary columns on single-side
            // items.
            return PrimaryStandardStyle;
        }
        #endregion Methods
    }
}
