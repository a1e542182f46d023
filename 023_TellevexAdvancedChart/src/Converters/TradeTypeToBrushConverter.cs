using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Tellevex.Ralrivik.Commons.Services.Recognia;

namespace Tellevex.AdvancedChart.Converters
{
    /// <summary>
    /// Colours an event by trade type: Bullish and Bearish use application brushes, and anything
    /// else uses UndefinedBrush.
    /// </summary>
    public class TradeTypeToBrushConverter : IValueConverter
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TradeTypeToBrushConverter"/> class.
        /// </summary>
        public TradeTypeToBrushConverter()
        {
            // The default undefined colour is opaque white, and it can be replaced through the
            // setter.
            UndefinedBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        }

        #endregion Public Constructors

        #region Public Properties  
        public Brush BullishBrush
        {
            // The brush is looked up in application resources on every read, so a replaced
            // resource is picked up. If the key is missing, the result is null.
            get { return Application.Current.Resources["TellevexChartGainForegroundBrush"] as Brush; }
        }

        public Brush BearishBrush
        {
            get { return Application.Current.Resources["TellevexChartLossForegroundBrush"] as Brush; }
        }

        public Brush UndefinedBrush
        {
            get; 
            set;
        }

        #endregion Public Properties

        #region IValueConverter Members

        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter. Not used by this converter.</param>
        /// <param name="culture">The culture. Not used by this converter.</param>
        /// <returns>
        /// The converted value. The return value. If the method returns null, the valid null value is used.
        /// A return value of <see cref="T:System.Windows.DependencyProperty"/>.<see cref="F:System.Windows.DependencyProperty.UnsetValue"/> indicates that the converter did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> if it is available, or else will use the default value.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            RecogniaEventTradeType type = RecogniaEventTradeType.None;
            // IsDefined accepts the enum value itself, its underlying integer, or an exact name
            // string, but it throws on null or on a mismatched integer type. Values that are not
            // defined fall back to None.
            if (Enum.IsDefined(typeof(RecogniaEventTradeType), value))
            {
                type = (RecogniaEventTradeType)Enum.Parse(typeof(RecogniaEventTradeType), value.ToString(), true);
            }

            switch (type)
            {
                case RecogniaEventTradeType.Bullish:
                    return BullishBrush;
                case RecogniaEventTradeType.Bearish:
                    return BearishBrush;
                default:
                    return UndefinedBrush;                    
            }
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// A return value of <see cref="T:System.Windows.DependencyProperty"/>.<see cref="F:System.Windows.DependencyProperty.UnsetValue"/> indicates that the converter did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> if it is available, or else will use the default value.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

        #endregion IValueConverter Members
    }
}
