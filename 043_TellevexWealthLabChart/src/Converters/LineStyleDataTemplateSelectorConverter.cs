/*
 * A binding converter that turns a LineStyleInfo into a freshly loaded control tree: the histogram
 * template for histogram styles and the line template for every other style. Any other value,
 * including null, gives null, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.WealthLab.Chart.Converters
{
    public class LineStyleDataTemplateSelectorConverter : IValueConverter
    {
        public DataTemplate HistogramLineStyleTemplate { get; set; }

        public DataTemplate LineStyleTemplate { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LineStyleInfo)
            {
                // LoadContent builds a new element tree on each conversion.
                if ((value as LineStyleInfo).LineStyle != LineStyleType.Histogram)
                    return LineStyleTemplate.LoadContent();
                else
                    return HistogramLineStyleTemplate.LoadContent();
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
