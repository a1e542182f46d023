/*
 * Chooses a row style for the option chain grid. Grouping items get GroupingStyle, any other item
 * gets NormalRowStyle, and a container that is not a GridViewRow gets null, so no style is chosen.
 */
using System.Windows.Controls;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public class RowStyleSelector : StyleSelector
    {
        #region Properties

        public System.Windows.Style GroupingStyle { get; set; }
        public System.Windows.Style NormalRowStyle { get; set; }
        #endregion // Properties

        #region Methods

        public override System.Windows.Style
        SelectStyle(object item, System.Windows.DependencyObject container)
        {
            GridViewRow row = container as GridViewRow;

            if (null == row)
            {
                return null;
            }

            // This type test runs before the default return, so a grouping item never receives the
            // normal row style.
            if (item is GroupingOptionChainItemData)
            {
                return GroupingStyle;
            }

            return NormalRowStyle;
        }
        #endregion Methods
    }
}
