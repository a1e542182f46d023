/*
 * Picks a Style for a change-direction code: "U" gives the gain style, "D" the loss style and an
 * empty string the zero style.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class ChangeStatusColorConverter : IValueConverter
    {
        private static System.Windows.Style _gainChangeStyle;
        private static System.Windows.Style _lossChangeStyle;
        private static System.Windows.Style _zeroChangeStyle;

        /// <summary>
        /// Runs once, on first use of the type, so Application.Current must exist and hold these
        /// resources by then. Later changes to them are not seen, and a missing key or a non-Style
        /// resource leaves the field null.
        /// </summary>
        static ChangeStatusColorConverter()
        {
            _gainChangeStyle = Application.Current.Resources["GainChangeStyle"] as Style;
            _lossChangeStyle = Application.Current.Resources["LossChangeStyle"] as Style;
            _zeroChangeStyle = Application.Current.Resources["ZeroChangeStyle"] as Style;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                String status = value as String;
                if ("U".Equals(status))
                {
                    return _gainChangeStyle;
                }
                else if ("D".Equals(status))
                {
                    return _lossChangeStyle;
                }
                else if (string.IsNullOrEmpty(status))
                {
                    return _zeroChangeStyle;
                }
            }
            // Any other code gives null, leaving the style unset.
            return null;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hands the value back unchanged.
            return value;
        }

        #endregion
    }
}
