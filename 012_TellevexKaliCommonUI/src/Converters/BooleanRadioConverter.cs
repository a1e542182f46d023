using System;
using System.Globalization;
using System.Windows.Data;

namespace Tellevex.Kali.CommonUI.Converters
{
    /// <summary>
    /// This turns a boolean value into a checked state for radio buttons by comparing it with the boolean parameter
    /// </summary>
    [ValueConversion(typeof(bool?), typeof(bool))]
    public class BooleanRadioConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must read "True" or "False" in any letter case; anything else throws.
            bool parameterValue = bool.Parse(parameter.ToString());

            if (value == null)
                return false;

            // True when value equals the parameter. A null value always shows as unchecked.
            return !((bool)value ^ parameterValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool parameterValue = bool.Parse(parameter.ToString());

            return !((bool)value ^ parameterValue);
        }

        #endregion
    }
}
