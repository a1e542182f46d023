/*
 * Turns a line style enum value into a stroke dash pattern; Solid, NoLine and any value that is
 * not a LineStyleType give null, leaving the stroke without a dash pattern.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Tellevex.WealthLab.Chart.Enums;

namespace Tellevex.AdvancedChart.Converters
{
    public class LineStyleToStrokeDashArrayConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is LineStyleType)
            {
                LineStyleType lineStyleType = (LineStyleType)value;
                switch (lineStyleType)
                {
                    case LineStyleType.NoLine:
                    case LineStyleType.Solid:
                        break;
                    case LineStyleType.Dashed:                        
                        // Dash array entries alternate dash and gap lengths in multiples of the
                        // stroke thickness: Dashed draws 5 on and 1 off, Dotted 1 on and 5 off.
                        return new DoubleCollection() {5,1};
                    case LineStyleType.Dotted:                        
                        return new DoubleCollection() {1,5};
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
