/*
 * Joins a string array into one space-separated string for display, and splits edited text back
 * into an array.
 */
namespace Tellevex.OptionsCalculator.UI.Converters
{
    using System;
    using System.Linq;
    using System.Windows.Data;

    public class StringToStringArrayConverter : IValueConverter
    {
        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            var result = string.Empty;
            // Any value that is not a string array, including null, comes out as an empty string.
            var words = value as string[];

            if (words == null)
            {
                return result;
            }

            // Null, empty and whitespace-only entries are dropped, and a space follows every kept
            // word. For example, {"a", "", "b"} becomes "a b " with a trailing space.
            result = words.Where(item => !string.IsNullOrWhiteSpace(item))
                .Aggregate(result, (current, item) => current + item + " ");

            return result;
        }

        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            var text = value as string;

            if (text != null)
            {
                // Splits on single spaces, so "a b " gives {"a", "b", ""}. The empty entries this
                // produces are dropped again by Convert on the next round trip.
                return text.Split(' ');
            }

            return null;
        }
    }
}
