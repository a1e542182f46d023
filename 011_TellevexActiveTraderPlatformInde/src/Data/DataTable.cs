namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// A light table for grids and export: named columns and rows whose values are kept by column
    /// name. Enumerating the table yields the rows' objects (ElementType instances), which bind and
    /// export like ordinary objects with one property per column.
    /// </summary>
    public class DataTable : IEnumerable
    {
        public DataTable()
        {
            Columns = new ObservableCollection<DataColumn>();
            Rows = new ObservableCollection<DataRow>();
        }

        public ObservableCollection<DataColumn> Columns { get; private set; }

        public ObservableCollection<DataRow> Rows { get; private set; }

        /// <summary>
        /// The type every row object is created as; it derives from DynamicObject.
        /// </summary>
        public Type ElementType
        {
            get { return typeof(DynamicObject); }
        }

        /// <summary>
        /// A new empty row of this table, holding null under every column, so that its object shows
        /// every column of the table; it is not added to Rows.
        /// </summary>
        public DataRow NewRow()
        {
            var row = new DataRow(this);
            foreach (var column in Columns)
            {
                row[column.ColumnName] = null;
            }

            return row;
        }

        public IEnumerator GetEnumerator()
        {
            return Rows.Select(row => row.RowObject).GetEnumerator();
        }
    }
}
