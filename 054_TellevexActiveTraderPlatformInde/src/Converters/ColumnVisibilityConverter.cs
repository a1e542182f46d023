/*
 * Reports whether a column is listed as visible. Convert returns true when the bound List<string>
 * contains the column name given as the parameter, using case-sensitive ordinal string equality.
 * It returns false when the name is absent or when either input is null or of another type.
 */
using System.Windows.Data;
using System.Windows;
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class ColumnVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<string> visibleColumnNameList = value as List<string>;

            string columnname = parameter as string;

            if (visibleColumnNameList == null || columnname == null)
            {
                return false;
            }
            return visibleColumnNameList.Contains(columnname);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //This ConvertBack method is not required for one way binding.
            return null;
        }

        #endregion
    }
}
