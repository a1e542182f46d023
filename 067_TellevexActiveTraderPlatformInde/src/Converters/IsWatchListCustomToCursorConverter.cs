using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    /// <summary>
    /// This converter converts a watch list custom item's IsJustAdded flag to a cursor; true means we show I-beam cursor; 
    /// false means we show a normal cursor
    /// </summary>
    public class IsWatchListCustomToCursorConverter : IValueConverter
    {
        /// <summary>
        /// Converts the IsJustAdded flag to a cursor.  
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Returns the I-beam cursor if the flag is true; otherwise the arrow cursor</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a non-null bool; null or any other type makes this unboxing cast
            // throw.
            var isJustAdded = (bool)value;
            
            if (!isJustAdded)
                return Cursors.Arrow;
            else
                return Cursors.IBeam;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>value passed</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cursor is handed back unchanged rather than converted to a bool.
            return value;
        }
    }
}
