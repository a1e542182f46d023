/*
 * Maps a decimal to a brush from the current theme: above zero gives the gain brush, below zero
 * the loss brush, and zero the no-change brush or another resource key. The theme manager is
 * filled in by composition when the converter is built.
 */
using Tellevex.Kali.Common.Util;
using System;
using System.ComponentModel.Composition;
using System.Windows.Data;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class PositiveNegativeColorConverter : IValueConverter
    {
        public PositiveNegativeColorConverter()
        {
            // Imports must be satisfied here, before any Convert call reads ThemeManager.
            ClassFactory.Container.SatisfyImportsOnce(this);
        }

        [Import]
        public IThemeManager ThemeManager { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value is decimal)
            {
                decimal amount = (decimal)value;
                if (amount > 0)
                {
                    value = ThemeManager.ThemeResources["GlobalGainBrush_d"];
                }
                else if (amount < 0)
                {
                    value = ThemeManager.ThemeResources["GlobalLossBrush_d"];
                }
                else
                {
                    string brush = "GlobalNoChangeBrush_d";
                    // A non-blank string parameter replaces the default key, and it only does so
                    // when the amount is zero.
                    if(parameter != null && parameter is string && !String.IsNullOrWhiteSpace(parameter.ToString()))
                    {
                        brush = parameter.ToString();
                    }
                    value = ThemeManager.ThemeResources[brush];
                }
            }

            // Values that are not decimals, such as a boxed int or double, come back unchanged.
            return value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way use only.
            throw new NotImplementedException();
        }

    }
}
