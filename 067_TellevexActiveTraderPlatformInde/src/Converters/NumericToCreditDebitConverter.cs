using System;
using System.Globalization;
using System.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
	/// <summary>
	/// This converter converts a numeric to "Credit" or "Debit" string.
	/// </summary>
	public class NumericToCreditDebitConverter : IValueConverter
	{
	    /// <summary>
		/// Converts a numeric value to a Credit or Debit string
		/// </summary>
		/// <param name="value">The numeric to check.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>Credit, Debit.</returns>
	    
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value shows an empty string instead of Credit or Debit.
            if (value == null)
                return "";
            
            // The value must be a boxed decimal; an int or double throws on this unboxing cast.
            var incomingValue = (decimal)value;
            // Only values above zero are Credit; zero and negatives both show Debit.
            return incomingValue > 0 ? "Credit" : "Debit";
        }

        /// <summary>
        /// Just returns the value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
	}
}
