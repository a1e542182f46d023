/*
 * Shared formatting helpers for trade description builders. Prices go through
 * NumericHelper.Convert with the "24D" parameter, and percents get a trailing "%". A quote price
 * can also be picked by the trade's based-on setting. A conversion failure yields an empty string
 * instead of an exception, so a description still builds with a blank price.
 */
#region Namespaces

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

#endregion

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public abstract class BaseDescriptionBuilder
    {
        #region Methods

        protected string GetPrice(Trade trade, Quote quote)
        {
            // NaN means no based-on key matched, so GetPrice returns the "[Price]" placeholder
            // rather than a formatted number.
            double price = double.NaN;

            if (trade.BasedOn.Key == Trade.BasedOnTypes.BasedOnLast)
            {
                price = quote.LastPrice;
            }
            else if (trade.BasedOn.Key == Trade.BasedOnTypes.BasedOnAsk)
            {
                price = quote.AskPrice;
            }
            else if (trade.BasedOn.Key == Trade.BasedOnTypes.BasedOnBid)
            {
                price = quote.BidPrice;
            }

            if (double.IsNaN(price))
            {
                return "[Price]";
            }
            else
            {
                return FormatPrice(price);
            }
        }

        protected string FormatPercent(double percent)
        {
            return string.Format("{0}%", percent);
        }

        protected string FormatPercent(string percent)
        {
            return string.Format("{0}%", percent);
        }

        protected string FormatPrice(double price)
        {
            // double.ToString() uses the current culture, so the decimal separator passed on
            // follows that culture.
            return ConvertValue(price.ToString(), "24D");
        }

        protected string FormatPrice(string price)
        {
            return ConvertValue(price, "24D");
        }

        protected static string ConvertValue(string value, string parameter)
        {
            // Any exception from the converter is swallowed here, and both FormatPrice overloads
            // inherit this empty-string fallback.
            try
            {
                return NumericHelper.Convert(value, parameter);
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }

        protected string ConvertValue(double value, string parameter)
        {
            return ConvertValue(value.ToString(), parameter);
        }

        #endregion
    }
}
