/*
 * Formats numbers for WPF bindings. Convert turns a double, long, int or numeric string into text
 * using the binding's format parameter on a private copy of the culture, and numeric zero comes
 * out as an empty string. ConvertBack parses text back into the narrowest of int, long or double.
 * The decimal-digit count set on the copied culture is what standard formats such as N or C use,
 * so one parameter can give two or four decimals depending on the value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class StringNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Culture and number format are copied so the digit counts set below never change the
            // culture object the binding passed in.
            var newCulture = (CultureInfo)culture.Clone();
            newCulture.NumberFormat = (NumberFormatInfo)culture.NumberFormat.Clone();

            if (value is double)
            {
                double result = (double)value;
                var resultStr = result.ToString();
                // The fraction is read from the default ToString text, and decstr keeps the dot,
                // so a length over 3 means three or more fractional digits: 1.2345 gives ".2345"
                // and four decimals, while 1.25 gives ".25" and two.
                int decindex = resultStr.IndexOf('.');
                string decstr = "";

                if (decindex > 0)
                {
                    decstr = resultStr.Substring(decindex, resultStr.Length-decindex);
                }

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
                // Zero is returned as an empty string rather than formatted.
                if (result.Equals(0.0))
                {
                    return "";
                }

                // parameter is the numeric format string, for example N or C, which picks up the
                // digit count chosen above.
                return result.ToString(parameter.ToString(), newCulture);
            }

            // Whole numbers get zero decimals, so an N format shows no fractional part.
            if (value is long)
            {
                newCulture.NumberFormat.NumberDecimalDigits = 0;
                newCulture.NumberFormat.CurrencyDecimalDigits = 0;
                long result = (long)value;
                if (result.Equals(0))
                {
                    return "";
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
                    return "";
                }
                return result.ToString(parameter.ToString(), newCulture);
            }

            if (value is string)
            {
                newCulture.NumberFormat.NumberDecimalDigits = 0;
                newCulture.NumberFormat.CurrencyDecimalDigits = 0;
                // Pattern 1 puts the minus sign before the currency symbol, as in -$5 rather than
                // ($5).
                newCulture.NumberFormat.CurrencyNegativePattern = 1;
                string strResult = (string)value;
                double result;
                // Parsing uses the current culture, not the binding culture; a string that fails
                // to parse falls through and is returned unchanged.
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

                    // Three or more fractional characters in the source text replace the caller's
                    // format with {0:N4}, so "2.5000" is shown as 2.5000 whatever parameter was
                    // given.
                    if (decstr.Length > 3)
                    {
                        parameter = "{0:N4}";
                    }


                    if (strResult.Equals(0))
                    {
                        return "";
                    }
                    // A parameter containing a colon is taken as a composite format such as {0:C}
                    // and passed to string.Format; any other parameter, null included, is used as
                    // a plain format string for ToString.
                    if (parameter != null && parameter.ToString().Contains(":"))
                    {
                        return string.Format(newCulture, parameter.ToString(), result);

                    }
                    else
                    {
                        return result.ToString(parameter == null ? null : parameter.ToString(), newCulture);

                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Tries int, then long, then double, each with the current culture, so "42" comes back as
        /// int, "3000000000" as long and "1.5" as double; text matching none of them yields int 0.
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

            return 0;
        }
    }
}
