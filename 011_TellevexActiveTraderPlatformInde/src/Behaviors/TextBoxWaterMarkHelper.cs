/*
 * Declares attached properties for a TextBox watermark: its text, a brush that defaults to black
 * and an opacity that defaults to 0.5. Each property has the static Get/Set pair that XAML uses to
 * set and bind it. The class only stores these values.
 */
using System.Windows;
using System.Windows.Media;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public static class TextBoxWaterMarkHelper
    {
        /// <summary>
        /// XAML finds an attached property through the Get and Set methods named after it, so these
        /// names must match the accessor suffixes below.
        /// </summary>
        public const string WatermarkPropertyName = "Watermark";
        public const string ForegroundPropertyName = "Foreground";
        public const string OpacityPropertyName = "Opacity";

        public static readonly DependencyProperty WatermarkProperty 
            = DependencyProperty.RegisterAttached(WatermarkPropertyName, typeof(string), typeof(TextBoxWaterMarkHelper), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The one black brush created here is the shared default for every object that does not
        /// set its own.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty 
            = DependencyProperty.RegisterAttached(ForegroundPropertyName, typeof(Brush), typeof(TextBoxWaterMarkHelper), 
                new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public static readonly DependencyProperty OpacityProperty 
            = DependencyProperty.RegisterAttached(OpacityPropertyName, typeof(double), typeof(TextBoxWaterMarkHelper), 
                new PropertyMetadata(0.5));

        public static void SetWatermark(DependencyObject dependencyObject, string value)
        {
            dependencyObject.SetValue(WatermarkProperty, value);
        }

        public static string GetWatermark(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(WatermarkProperty);
        }

        public static void SetForeground(DependencyObject dependencyObject, Brush value)
        {
            dependencyObject.SetValue(ForegroundProperty, value);
        }

        public static Brush GetForeground(DependencyObject dependencyObject)
        {
            return (Brush)dependencyObject.GetValue(ForegroundProperty);
        }

        public static void SetOpacity(DependencyObject dependencyObject, double value)
        {
            dependencyObject.SetValue(OpacityProperty, value);
        }

        public static double GetOpacity(DependencyObject dependencyObject)
        {
            return (double)dependencyObject.GetValue(OpacityProperty);
        }
    }
}
