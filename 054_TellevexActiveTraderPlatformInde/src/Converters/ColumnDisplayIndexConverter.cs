/*
 * Gives a column's display position. Convert returns the index of the column name, passed as the
 * parameter, within the bound List<string>. For example, parameter "Ask" in ["Bid", "Ask"] gives
 * 1, and a name not in the list gives -1. ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Collections.Generic;
using System.Globalization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class ColumnDisplayIndexConverter : IValueConverter
    {
        public ColumnDisplayIndexConverter()
            : base()
        {
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<string> displayIndices = value as List<string>;
            string columnname = parameter as string;
            if (displayIndices == null || columnname == null)
            {
                return false;
            }
            return displayIndices.IndexOf(columnname);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //This ConvertBack method is not required for one way binding.
            return null;
        }

        #endregion
    }
}
