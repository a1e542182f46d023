/*
 * Supplies the choosable columns for two positions grids. Two private tables of id and header
 * pairs hold the columns in display order. GetAllColumns picks one table by OAColumnsType and
 * wraps each pair in a fresh OAPositionsColumnInfo at the shared default width. The column objects
 * raise change notifications for their selected and enabled state, so a chooser bound to them
 * updates as the user picks columns.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// The columns users can pick for the positions grids of the P&amp;L calculator and the
    /// probability calculator, each with the id the view model exports by, a header and a default
    /// width.
    /// </summary>
    public static class OAPositionsColumnNames
    {
        /// <summary>
        /// Each inner array is an id and a header: element 0 becomes ColumnID, and element 1 fills
        /// both Description and Text. Row order here is the order GetAllColumns returns.
        /// </summary>
        private static readonly string[][] PLCalcColumns =
        {
            new[] { "IsSimulatedPosition", "IsSimulatedPosition" },
            new[] { "Strategy", "Strategy" },
            new[] { "Quantity", "Quantity" },
            new[] { "Bid", "Bid" },
            new[] { "Ask", "Ask" },
            new[] { "EvalPrice", "Eval Price" },
            new[] { "Basis", "Basis" },
            new[] { "TheoPrice", "Theo Price" },
            new[] { "TheoPL", "Theo PL" },
            new[] { "ProbProfit", "Prob Profit" },
            new[] { "UnrealizedGainLoss", "Unrealized G/L" },
            new[] { "ImpliedVolatility", "IV" },
            new[] { "Delta", "Delta" },
            new[] { "Gamma", "Gamma" },
            new[] { "Theta", "Theta" },
            new[] { "Vega", "Vega" },
            new[] { "Rho", "Rho" },
        };

        /// <summary>
        /// Used for every type that is not OAColumnsType.PLCalc. It is the P&amp;L table without
        /// Eval Price, Theo Price, Theo PL and Unrealized G/L, with the remaining columns in the
        /// same relative order.
        /// </summary>
        private static readonly string[][] ProbCalcColumns =
        {
            new[] { "IsSimulatedPosition", "IsSimulatedPosition" },
            new[] { "Strategy", "Strategy" },
            new[] { "Quantity", "Quantity" },
            new[] { "Bid", "Bid" },
            new[] { "Ask", "Ask" },
            new[] { "Basis", "Basis" },
            new[] { "ProbProfit", "Prob Profit" },
            new[] { "ImpliedVolatility", "IV" },
            new[] { "Delta", "Delta" },
            new[] { "Gamma", "Gamma" },
            new[] { "Theta", "Theta" },
            new[] { "Vega", "Vega" },
            new[] { "Rho", "Rho" },
        };

        /// <summary>
        /// Every column gets this width on creation, because the tables carry no per-column width.
        /// </summary>
        private const double DefaultColumnWidth = 80;

        /// <summary>
        /// A new list of new column objects on every call, so selection state is not shared
        /// between callers.
        /// </summary>
        public static IEnumerable<IOAPositionsColumnInfo> GetAllColumns(OAColumnsType type)
        {
            // Only PLCalc selects the first table; any other value gets the probability calculator
            // columns.
            var columns = type == OAColumnsType.PLCalc ? PLCalcColumns : ProbCalcColumns;
            // ToList runs the projection once, so enumerating the result again returns the same
            // objects. A bare Select would rebuild them on each pass and drop any IsSelected
            // change.
            return columns.Select(c => (IOAPositionsColumnInfo)new OAPositionsColumnInfo
            {
                ColumnID = c[0],
                Description = c[1],
                Text = c[1],
                ColumnWidth = DefaultColumnWidth
            }).ToList();
        }

        /// <summary>
        /// A column chooser entry that also carries the column id, header and width.
        /// </summary>
        public interface IOAPositionsColumnInfo : IShuttleBoxItem, INotifyPropertyChanged
        {
            string ColumnID { get; set; }

            string Description { get; set; }

            double ColumnWidth { get; set; }
        }

        public class OAPositionsColumnInfo : ObservableObject, IOAPositionsColumnInfo
        {
            private bool _isSelected;
            private bool _isEnabled = true;

            public string ColumnID { get; set; }

            public string Description { get; set; }

            public double ColumnWidth { get; set; }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    // Raises IsSelected only on a real change, while IsEnabled below notifies on
                    // every assignment, even of the same value.
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        RaisePropertyChanged("IsSelected");
                    }
                }
            }

            public bool IsEnabled
            {
                get { return _isEnabled; }
                set
                {
                    _isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }

            public string Text { get; set; }

            /// <summary>
            /// Computed from Children on each read and never announced through property change.
            /// Columns from GetAllColumns leave Children null, so they report false.
            /// </summary>
            public bool HasChildren { get { return Children != null && Children.Count > 0; } }

            public ObservableCollection<IShuttleBoxItem> Children { get; set; }
        }
    }
}
