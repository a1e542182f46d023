using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Tellevex.WealthLab.Chart.Converters
{
    /// <summary>
    /// Shows an opacity (0 to 1) as a whole percentage in the opacity slider's text box, and reads
    /// the typed percentage back, e.g. 0.35 is shown as "35" and "35" is read as 0.35. Text that is
    /// not a number is not taken over.
    /// </summary>
    public class OpacityToPercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double))
                return string.Empty;
            return Math.Round((double)value * 100).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double percent;
            if (value == null || !double.TryParse(value.ToString(), NumberStyles.Float, culture, out percent))
                return DependencyProperty.UnsetValue;
            return percent / 100;
        }
    }
}
