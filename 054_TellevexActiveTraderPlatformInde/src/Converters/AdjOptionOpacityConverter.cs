/*
 * Gives adjusted option row headers a fixed opacity. Convert ignores the bound value, the
 * parameter and the culture, and returns 0.75 for any input, null included. ConvertBack hands the
 * value back unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using System.Globalization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    /// <summary>
    /// Sets the opacity on an adjusted option row header
    /// </summary>
    public class AdjOptionOpacityConverter : IValueConverter
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            value = 0.75;
            return value;
        }//end Convert()

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }//end ConvertBack()
    }//end class AdjOptionOpacityConverter
}
