/*
 * Expands two-letter day codes such as "Mo" into three-letter abbreviations such as "Mon" for
 * display, one way only.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class DayOfWeekConverter : IValueConverter
    {
        private static readonly Dictionary<string, string> DayNames = new Dictionary<string, string>
                                                                          {
                                                                              {"Su", "Sun"},
                                                                              {"Mo", "Mon"},
                                                                              {"Tu", "Tue"},
                                                                              {"We", "Wed"},
                                                                              {"Th", "Thu"},
                                                                              {"Fr", "Fri"},
                                                                              {"Sa", "Sat"}
                                                                          };


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string shortDays = value as string;
            // Null and non-string values give an empty string rather than null.
            if (shortDays != null)
            {
                // Keys are matched exactly and case-sensitively, so an unknown or differently
                // cased value like "mo" or "Monday" is shown as given.
                if (!DayNames.ContainsKey(shortDays))
                    return shortDays;

                return DayNames[shortDays];
            }
            else
                return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back to the source is not supported and throws.
            throw new NotSupportedException();
        }
    }
}
