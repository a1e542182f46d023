/*
 * Turns an ExpirationData into display text for an expiration or its tooltip. With the parameter
 * "ToolTip" it returns only the type name, Weekly or Quarterly, or an empty string for any other
 * type. Otherwise it formats the date and appends " (W)" or " (Q)" for those two types. Any value
 * that is not ExpirationData yields "N/A", and ConvertBack returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using System.Globalization;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class ExpirationDateConverter : IValueConverter
    {
        /// <summary>
        /// Converts the ExpirationData into a month/day display string, or into its type name for a tooltip.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ExpirationData)
            {
                ExpirationData ed = (ExpirationData)value;
                string val = string.Empty;

                // The match is case-sensitive, and the tooltip path returns before any date
                // formatting.
                if (parameter != null && parameter.Equals("ToolTip"))
                {
                    switch (ed.Type)
                    {
                        case ExpirationType.Weekly:
                            return "Weekly";
                        case ExpirationType.Quarterly:
                            return "Quarterly";
                        default:
                            return string.Empty;
                    }
                }

                val = string.Empty;
                // Only January dates carry the year. The text is the abbreviated month and
                // two-digit day, with yyyy added for January. Month names follow the current
                // culture because no provider is passed. The space after each colon is a literal
                // in the custom format, so the text begins with a space.
                if (ed.Date.Month != 1)
                {
                    val = string.Format("{0: MMM dd}", ed.Date);
                }
                else
                {
                    val = string.Format("{0: MMM dd yyyy}", ed.Date);
                }

                switch (ed.Type)
                {
                    case ExpirationType.Weekly:
                        return val + " (W)";
                    case ExpirationType.Quarterly:
                        return val + " (Q)";
                    default:
                        return val;
                }
            }

            return "N/A";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
