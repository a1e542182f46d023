/*
 * A binding converter that maps a price to a y coordinate on the assigned ChartPane. It returns -1
 * when no pane is set or the value is not a boxed double, so a boxed int also gives -1.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.Converters
{
    public class PriceToYConverter : IValueConverter
    {
        public ChartPane ChartPane { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double && ChartPane != null)
            {
                double dVal = (double)value;
                return ChartPane.ConvertValueToY(dVal);
            }
            return -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
