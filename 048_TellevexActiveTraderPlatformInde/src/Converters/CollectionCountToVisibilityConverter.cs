/*
 * Turns a bound collection into Visibility by comparing its Count with a rule given as the
 * converter parameter, written as a comparison prefix and an integer, for example ">= 2". Any
 * value that is not an ICollection, a blank parameter, an unknown prefix or an unparsable number
 * yields Collapsed. The parameter is trimmed, its prefix picks a ParameterOperand, and the rest is
 * parsed and compared with Count. ConvertBack returns UnsetValue.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class CollectionCountToVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collection = value as ICollection;
            if (collection == null)
            {
                return Visibility.Collapsed;
            }
            var strFilter = parameter as string;
            if (string.IsNullOrWhiteSpace(strFilter))
            {
                return Visibility.Collapsed;
            }
            strFilter = strFilter.Trim();

            var filterOperand = ParameterOperand.Equals;
            // The order matters: "<=" is tested before "<" and ">=" before ">", so that "<= 3" is
            // not read as "<" followed by "= 3". A leading "=" also covers "==".
            if (strFilter.IndexOf("=") == 0 || strFilter.IndexOf("==") == 0)
            {
                filterOperand = ParameterOperand.Equals;
            }
            else if (strFilter.IndexOf("<=") == 0)
            {
                filterOperand = ParameterOperand.LessEqualThen;
            }
            else if (strFilter.IndexOf("<") == 0)
            {
                filterOperand = ParameterOperand.LessThen;
            }
            else if (strFilter.IndexOf(">=") == 0)
            {
                filterOperand = ParameterOperand.GreaterEqualThen;
            }
            else if (strFilter.IndexOf(">") == 0)
            {
                filterOperand = ParameterOperand.GreaterThan;
            }
            else
            {
                return Visibility.Collapsed;
            }

            var prefixOffset = 1;
            // Two-character prefixes skip 2 characters. For "== 5" the remainder is "5", while
            // "=5" skips 1.
            if (filterOperand == ParameterOperand.GreaterEqualThen || filterOperand == ParameterOperand.LessEqualThen || strFilter.IndexOf("==") == 0)
            {
                prefixOffset = 2;
            }

            int thresholdCount;
            try
            {
                // Substring plus Trim leaves only the number. For "<= 3" this gives "3", and a
                // Parse failure, such as "<x", is caught and collapses the element.
                strFilter = strFilter.Substring(prefixOffset, strFilter.Length - prefixOffset).Trim();
                thresholdCount = Int32.Parse(strFilter);
            }
            catch
            {
                return Visibility.Collapsed;
            }

            // Worked example: with ">0" and an empty collection, 0 > 0 is false, so the result is
            // Collapsed; with 2 items it is Visible.
            var actualCount = collection.Count;
            var showElement = false;
            switch (filterOperand)
            {
                case ParameterOperand.Equals:
                    showElement = actualCount == thresholdCount;
                    break;
                case ParameterOperand.GreaterThan:
                    showElement = actualCount > thresholdCount;
                    break;
                case ParameterOperand.GreaterEqualThen:
                    showElement = actualCount >= thresholdCount;
                    break;
                case ParameterOperand.LessThen:
                    showElement = actualCount < thresholdCount;
                    break;
                case ParameterOperand.LessEqualThen:
                    showElement = actualCount <= thresholdCount;
                    break;
                default:
                    break;
            }

            if (showElement)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        private enum ParameterOperand
        {
            Equals,
            LessThen,
            LessEqualThen,
            GreaterThan,
            GreaterEqualThen
        }
    }
}
