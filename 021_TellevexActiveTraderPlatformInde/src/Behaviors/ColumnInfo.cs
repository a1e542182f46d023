/*
 * Describes one grid column with a unique key, header text, bound property name, width, a numeric
 * flag and a cell format style. Every setter is private, so the values are fixed once either
 * constructor has run.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class ColumnInfo
    {
        public FilterColumnFormatStyles CellFormat { get; private set; }
        public string UniqueName { get; private set; }
        public string DisplayName { get; private set; }
        public string BindingProperty { get; private set; }
        public double Width { get; private set; }
        public bool IsNumeric { get; private set; }

        /// <summary>
        /// The shorter constructor passes everything on to the full one and sets the cell format to
        /// FilterColumnFormatStyles.None.
        /// </summary>
        public ColumnInfo(string uniqueColumnName,
                          string displayName,
                          string bindingPropertyName,
                          double columnWidth,
                          bool isNumeric)
            : this(uniqueColumnName, displayName, bindingPropertyName, columnWidth, isNumeric, FilterColumnFormatStyles.None)
        { }

        /// <summary>
        /// Copies each argument straight into its property. No argument is checked, so null names
        /// and any width, including zero or a negative value, are stored as given.
        /// </summary>
        public ColumnInfo(string uniqueColumnName,
                          string displayName,
                          string bindingPropertyName,
                          double columnWidth,
                          bool isNumeric,
                          FilterColumnFormatStyles cellFormat)
        {
            this.UniqueName = uniqueColumnName;
            this.DisplayName = displayName;
            this.BindingProperty = bindingPropertyName;
            this.Width = columnWidth;
            this.IsNumeric = isNumeric;
            this.CellFormat = cellFormat;
        }
    }
}
