using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// A Telerik grid column that knows its side, its paired column on the other side, and its base
    /// template name, so matching call and put columns can be linked.
    /// </summary>
    public class OptionChainGridViewColumn : GridViewColumn, IOptionChainGridViewColumn
    {
        /// <summary>
        /// Gets or sets the column name associated with the corresponding put or call column.
        /// </summary>
        /// <value>
        /// The name of the column associated with the corresponding put or call column.
        /// </value>
        public string OppositeSideColumnName { get; set; }

        /// <summary>
        /// Gets or sets the name of the column template configured for the corresponding put or call columns.
        /// </summary>
        /// <value>
        /// The name of the column associated with the corresponding put or call column.
        /// </value>
        public string BaseColumnName { get; set; }

        public OptionSide Side { get; set; }

        /// <summary>
        /// The interface width simply exposes the column's actual rendered width.
        /// </summary>
        double IOptionChainGridViewColumn.ActualWidth
        {
            get { return ActualWidth; }
        }
    }

}
