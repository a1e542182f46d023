/*
 * Maps a trigger type item, as a WPF binding converter, to the most decimal places its value may
 * have: volume allows none, either percentage change allows two, and anything else allows four.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using static Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.TradeCondition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class TriggerTypeToMaxDecimalsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value casts to a null item and gets the default of four, but a non-null value
            // of another type makes this cast throw.
            var triggerTypeItem = (TriggerTypeItem)value;

            if (triggerTypeItem != null)
            {
                if (triggerTypeItem.Key == TriggerTypes.Volume)
                {
                    return 0;
                }
                
                if (triggerTypeItem.Key == TriggerTypes.PercentageChangeDown || triggerTypeItem.Key == TriggerTypes.PercentageChangeUp)
                {
                    return 2;
                }
            }

            return 4;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return VerticalAlignment.Top;
        }
    }
}
