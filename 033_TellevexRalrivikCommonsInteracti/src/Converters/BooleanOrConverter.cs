using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Tellevex.Ralrivik.Commons.Interactivity.Converters
{
	/// <summary>
	/// Multivalue converter with an OR condition for boolean values
	/// </summary>
	public class BooleanOrConverter : IMultiValueConverter
	{
		/// <summary>
		/// Converts the specified values.
		/// </summary>
		/// <param name="values">The values.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>Value...</returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Values that are not booleans, including null and DependencyProperty.UnsetValue, are
			// ignored. An empty array gives false, and {false, "x", true} gives true.
			return values.OfType<Boolean>().Any(value => value);
		}

		/// <summary>
		/// Converts the back.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetTypes">The target types.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>values...</returns>
		/// <exception cref="System.NotSupportedException"></exception>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// Only one-way bindings are supported; a two-way binding throws here.
			throw new NotSupportedException();
		}
	}
}
