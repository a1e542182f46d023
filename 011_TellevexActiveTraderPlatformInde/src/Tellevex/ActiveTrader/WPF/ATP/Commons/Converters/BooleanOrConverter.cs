/*
 * Multi-binding converter that returns true as soon as any value is a boxed true bool, and false
 * otherwise, including for an empty array, nulls or non-bool values; converting back is not
 * supported.
 */
using System;
using System.Windows.Data;

namespace Tellevex.ActiveTrader.WPF.ATP.Commons.Converters
{
    public class BooleanOrConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            foreach (object value in values)
            {
                if (value != null && value.GetType() == typeof(bool))
                {
                    if ((bool)value == true)
                    { return true; }
                }
            }
            return false;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
