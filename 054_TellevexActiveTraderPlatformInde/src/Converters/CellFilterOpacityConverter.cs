/*
 * Maps a cell's filtered flag to an opacity. True dims the cell to 0.2, and false or any non-bool
 * value, null included, keeps it at 1. ConvertBack reverses the mapping.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using System.Globalization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class CellFilterOpacityConverter : IValueConverter
    {
        private const double filteredOpacity = 0.2d;
        private const double unfitleredOpacity = 1d;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool isFilted = (bool)value;
                return isFilted ? filteredOpacity : unfitleredOpacity;
            }

            return unfitleredOpacity;
        }//end Convert()

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                double opacityValue = (double)value;
                // The comparison is exact, so only 0.2 maps back to true. A value of 1, 0.5 or any
                // other double maps to false, and so does a non-double value.
                return opacityValue == filteredOpacity ? true : false;
            }

            return false;
        }//end ConvertBack()
    }//end class CellFilterOpacityConverter
}
