/*
 * Turns a Recognia line type into a brush for the chart's lines; ConvertBack never converts.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Tellevex.Components;
using Tellevex.Ralrivik.Commons.Services.Recognia;

namespace Tellevex.AdvancedChart.Converters
{
    /// <summary>
    /// Colours a Recognia line by its type: support green, resistance red, stop and pivot purple.
    /// Anything else gives null.
    /// </summary>
    public class TrendLineTypeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a RecogniaTrendLineType, null included, returns null here
            // instead of failing in the cast below.
            if (!(value is RecogniaTrendLineType))
            {
                return null;
            }

            switch ((RecogniaTrendLineType)value)
            {
                case RecogniaTrendLineType.Support:
                    return new SolidColorBrush(ColorComboBox.Green);
                case RecogniaTrendLineType.Resistance:
                    return new SolidColorBrush(ColorComboBox.Red);
                // Every type other than Support and Resistance lands here, so a new enum member is
                // drawn purple with no change to this switch; each call builds a new brush.
                default:
                    return new SolidColorBrush(ColorComboBox.Purple);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // UnsetValue tells the binding there is nothing to write back, so a two-way binding
            // leaves its source alone.
            return DependencyProperty.UnsetValue;
        }
    }
}
