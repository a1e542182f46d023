/*
 * Formats numbers for bindings without blanking zero: a double or long zero becomes "0.00" and an
 * int zero becomes "0". Other doubles, longs and ints are formatted with the binding's format
 * parameter under a copied culture whose decimal digits depend on the value. Numeric strings
 * always go through string.Format. ConvertBack returns DependencyProperty.UnsetValue when the text
 * parses as none of int, long or double.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class StringNumberConverterNonBlank : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the culture is cloned here, and the digit settings below are written through
            // its NumberFormat.
            var newCulture = (CultureInfo)culture.Clone();

            if (value is double)
            {
                double result = (double)value;
                var resultStr = result.ToString();
                int decindex = resultStr.IndexOf('.');
                string decstr = "";

                if (decindex > 0)
                {
                    decstr = resultStr.Substring(decindex, resultStr.Length - decindex);
                }

                // decstr includes the dot, so 3.14159 gives ".14159", which is longer than 3 and
                // selects four decimals, while 3.5 gives ".5" and two decimals.
                if (decstr.Length > 3)
                {
                    newCulture.NumberFormat.NumberDecimalDigits = 4;
                    newCulture.NumberFormat.CurrencyDecimalDigits = 4;
                }
                else
                {
                    newCulture.NumberFormat.NumberDecimalDigits = 2;
                    newCulture.NumberFormat.CurrencyDecimalDigits = 2;
                }
                if (result.Equals(0.0))
                {
                    return "0.00";
                }

                return result.ToString(parameter.ToString(), newCulture);
            }

            if (value is long)
            {
                newCulture.NumberFormat.NumberDecimalDigits = 0;
                newCulture.NumberFormat.CurrencyDecimalDigits = 0;
                long result = (long)value;
                if (result.Equals(0))
                {
                    // A long zero shows as "0.00" even though other longs are formatted with no
                    // decimals.
                    return "0.00";
                }
                return result.ToString(parameter.ToString(), newCulture);
            }

            if (value is int)
            {
                newCulture.NumberFormat.NumberDecimalDigits = 0;
                newCulture.NumberFormat.CurrencyDecimalDigits = 0;
                int result = (int)value;
                if (result.Equals(0))
                {
                    return "0";
                }
                return result.ToString(parameter.ToString(), newCulture);
            }

            if (value is string)
            {
                newCulture.NumberFormat.NumberDecimalDigits = 0;
                newCulture.NumberFormat.CurrencyDecimalDigits = 0;
                newCulture.NumberFormat.CurrencyNegativePattern = 1;
                string strResult = (string)value;
                double result;
                if (Double.TryParse(strResult, out result))
                {
                    // Checking number of decimal digits to determine if value
                    // needs to be formatted with 4 decimal digits
                    double absResult = result;
                    if (absResult < 0)
                    {
                        absResult = -absResult;
                    }
                    int decindex = strResult.IndexOf('.');
                    string decstr = "";

                    if (decindex > 0)
                    {
                        decstr = strResult.Substring(decindex, strResult.Length - decindex);
                    }

                    // More than two fractional characters in the text replace the caller's format
                    // with {0:N4}, so "2.5000" is shown as 2.5000 whatever parameter was given.
                    if (decstr.Length > 3)
                    {
                        parameter = "{0:N4}";
                    }

                    if (strResult.Equals(0))
                    {
                        return "0";
                    }
                    // parameter must be a composite format such as {0:N2}; a plain format like N2
                    // has no placeholder and comes back as literal text.
                    return string.Format(newCulture, parameter.ToString(), result);
                }
            }

            // Unparsable strings and values of any other type are passed through as they are.
            return value;
        }

        /// <summary>
        /// Parses in the order int, long, double; UnsetValue tells WPF that no value was produced,
        /// so the bound source keeps its value instead of being set to 0.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int result;

            if (Int32.TryParse(value.ToString(), out result))
            {
                return result;
            }

            long resultLong;

            if (Int64.TryParse(value.ToString(), out resultLong))
            {
                return resultLong;
            }

            double resultDouble;

            if (Double.TryParse(value.ToString(), out resultDouble))
            {
                return resultDouble;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
