/*
 * Decides whether a field of a pattern-event view is shown, given the event as the bound value and
 * the field's name as the converter parameter. GetVisibility compares the upper-cased name against
 * a fixed set of field names, then checks the event's class and whether it is a technical event.
 * Anything that is not a RecogniaEvent, and any unrecognised name, gives Collapsed; converting
 * back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Tellevex.Ralrivik.Commons.Services.Recognia;

namespace Tellevex.AdvancedChart.Converters
{
    public class RecogniaEventToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var recogniaEvent = value as RecogniaEvent;
            if(recogniaEvent != null)
                return GetVisibility(recogniaEvent, parameter.ToString());            
            else
                return Visibility.Collapsed;
        }

        private Visibility GetVisibility(RecogniaEvent recogniaEvent, string itemName)
        {
            switch (itemName.ToUpper())
            {
                // Event date, price period detail and opportunity type are shown for every event.
                case "EVENTDATE":
                    return Visibility.Visible;                
                case "PRICEPERIODDETAIL":
                    return Visibility.Visible;

                case "PRICEPERIODPOPUP":
                    // A TrendChanged event breaks out of the switch and reaches the final
                    // Collapsed return; every other class shows the popup's price period.
                    if (recogniaEvent.Class != RecogniaEventClass.TrendChanged)
                    {
                        return Visibility.Visible;
                    }

                    break;
                case "PRICETHRESHOLD":
                    // Price threshold and close price are complementary: the threshold shows for
                    // non-technical events, the close price for technical ones.
                    if(!recogniaEvent.IsTechnicalEvent)
                    {
                        return Visibility.Visible;
                    }
                    
                    return Visibility.Collapsed;
                case "TARGETPRICERANGE":
                    if (recogniaEvent.Class == RecogniaEventClass.Breakout)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                case "CLOSEPRICE":
                    if(recogniaEvent.IsTechnicalEvent)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                case "INBOUNDTRENDDURATION":
                    // For technical events only the upward bounce and pullback candidates show the
                    // inbound trend duration; for other events it shows only for Breakout and
                    // TrendChanged.
                    if (recogniaEvent.IsTechnicalEvent)
                     {
                        switch (recogniaEvent.Class )
                        {
                            case RecogniaEventClass.TrendGeneric:
                                return Visibility.Collapsed;                        
                            case RecogniaEventClass.UpBounceCandidate:
                            case RecogniaEventClass.UpPullbackCandidate:
                                return Visibility.Visible;
                            case RecogniaEventClass.DownBounceCandidate:
                                return Visibility.Collapsed;
                            case RecogniaEventClass.DownPullbackCandidate:
                                return Visibility.Collapsed;              
                            default:
                                return Visibility.Collapsed;                            
                        }                        
                    }
                    else
                    {
                        if (recogniaEvent.Class == RecogniaEventClass.Breakout || recogniaEvent.Class == RecogniaEventClass.TrendChanged)
                        {
                            return Visibility.Visible;
                        }
                        return Visibility.Collapsed;                        
                    }
                    
                case "OPPORTUNITYTYPE":
                    return Visibility.Visible;
                
                // Pattern duration shows in the detail view for Breakout and TrendChanged, but in
                // the popup only for Breakout.
                case "PATTERNDURATIONDETAIL":
                    if (recogniaEvent.Class == RecogniaEventClass.Breakout || recogniaEvent.Class == RecogniaEventClass.TrendChanged)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;

                case "PATTERNDURATIONPOPUP":
                    if(recogniaEvent.Class == RecogniaEventClass.Breakout)
                    {
                        return Visibility.Visible;
                    }                    
                    return Visibility.Collapsed;
                case "VOLUMEDETAIL":
                    if (recogniaEvent.IsTechnicalEvent)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                case "VOLUMEPOPUP":
                    // The volume popup follows the volume detail rule but also hides the field for
                    // the TechnicalCategory class.
                    if (recogniaEvent.IsTechnicalEvent && recogniaEvent.Class != RecogniaEventClass.TechnicalCategory)
                    {
                        return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                default:
                    return Visibility.Collapsed;
            }

            // Reached only from the PRICEPERIODPOPUP case when the event is TrendChanged.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
