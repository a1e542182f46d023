/*
 * Picks one of two configured Geometry values from a bool, and maps a geometry back to true only
 * when it equals TrueValue.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class BooleanToGeometryConverter : IValueConverter
    {
        #region Public Properties
        public Geometry TrueValue { get; set; }
        public Geometry FalseValue { get; set; }
        #endregion // Public Properties
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value fails the unboxing cast and falls through to FalseValue.
            try
            {
                return ((bool)value) ? TrueValue : FalseValue;
            }
            catch
            {
                //Just return FalseValue if anything goes wrong
                return FalseValue;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // A null value throws on Equals and is reported as false; any geometry not equal to
            // TrueValue, including FalseValue, also gives false.
            try
            {
                return value.Equals(TrueValue);
            }
            catch
            {
                return false;
            }
        }
        #endregion // IValueConverter Members
    }
}
