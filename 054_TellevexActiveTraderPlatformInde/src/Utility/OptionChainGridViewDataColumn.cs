/*
 * Telerik data grid column that adds an option side and two names linking it to the matching put
 * or call column.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public class OptionChainGridViewDataColumn : GridViewDataColumn, IOptionChainGridViewColumn
    {
        public string OppositeSideColumnName { get; set; }

        public string BaseColumnName { get; set; }

        public OptionSide Side { get; set; }

        /// <summary>
        /// This explicit implementation gives the interface the width inherited from the grid
        /// column.
        /// </summary>
        double IOptionChainGridViewColumn.ActualWidth
        {
            get { return ActualWidth; }
        }
    }

}
