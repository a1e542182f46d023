/*
 * A binding converter that picks the gain or loss brush from application resources by comparing a
 * number with a break value. The value's text is parsed as a double, with blank text counting as
 * 0, and the optional parameter gives the break value, default 0. Only values strictly below the
 * break get the loss brush: -0.5 is a loss, 0 is a gain.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Tellevex.WealthLab.Chart.Converters
{
    public class GainLossToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            const double defaultBreakValue = 0;

            if (value == null)
                return null;

            var stringValue = String.IsNullOrWhiteSpace(value.ToString()) ? "0" : value.ToString();

            // parameter contains the break value
            double breakValue = parameter == null ? defaultBreakValue : double.Parse(parameter.ToString());

            return double.Parse(stringValue) < breakValue ? LossBrush : GainBrush;
        }

        /// <summary>
        /// The resource lookup runs on every read and gives null when the key is missing or the
        /// resource is not a Brush.
        /// </summary>
        public Brush GainBrush => Application.Current.Resources["TellevexChartGainForegroundBrush"] as Brush;
        public Brush LossBrush => Application.Current.Resources["TellevexChartLossForegroundBrush"] as Brush;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
