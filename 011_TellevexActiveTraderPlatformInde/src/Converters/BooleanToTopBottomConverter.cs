/*
 * Maps a bool to a vertical alignment, true to Top and false to Bottom, and maps the alignment
 * back to a bool.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class BooleanToTopBottomConverter : IValueConverter
    {
        #region Public Methods
        public object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value fails the cast and yields Bottom.
            try
            {
                bool arrowType = (bool)value;
                return ((arrowType) ? VerticalAlignment.Top : VerticalAlignment.Bottom);
            }
            catch
            {
                //Just return Bottom if anything goes wrong
                return VerticalAlignment.Bottom;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only Top maps back to true; Bottom, Center, Stretch and any value that is not a
            // VerticalAlignment give false.
            try
            {
                VerticalAlignment arrowType = (VerticalAlignment)value;
                return (arrowType == VerticalAlignment.Top);
            }
            catch
            {
                //Just return false if anything goes wrong
                return false;
            }
        }
        #endregion // Public Methods
    }
}
