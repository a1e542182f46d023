/*
 * Picks a grid row style for each historical time-and-sales entry by comparing its last price with
 * bid and ask, and looks the chosen style up by key in the application resources.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public class TimeAndSalesRowStyleSelector : StyleSelector
    {
        private const string TimeAndSaleEqualBidStyle = "TimeAndSaleEqualBidStyle";
        private const string TimeAndSaleEqualAskStyle = "TimeAndSaleEqualAskStyle";
        private const string TimeAndSaleNotEqualsBidAndAskStyle = "TimeAndSaleNotEqualsBidAndAskStyle";

        public Style EqualsAsk { get; set; }
        public Style EqualsBid { get; set; }
        public Style NotEqualsBidAndAsk { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Items that are null or not HistoricalTimeAndSales get this new empty Style instead
            // of a resource style.
            var style = new Style();

            if(item != null && item is HistoricalTimeAndSales)
            {
                var timeAndSale = (HistoricalTimeAndSales)item;

                // The first test wins when last equals both bid and ask. For example, last 10 with
                // bid 10 and ask 10 gives the not-equal style, last 9.5 with bid 10 gives the bid
                // style, and last 10.5 with ask 10 gives the ask style.
                if(timeAndSale.LastPrice == timeAndSale.BidPrice && timeAndSale.LastPrice == timeAndSale.AskPrice)
                    style = Application.Current.Resources[TimeAndSaleNotEqualsBidAndAskStyle] as Style;
                else if(timeAndSale.LastPrice <= timeAndSale.BidPrice)
                    style = Application.Current.Resources[TimeAndSaleEqualBidStyle] as Style;
                else if(timeAndSale.LastPrice >= timeAndSale.AskPrice)
                    style = Application.Current.Resources[TimeAndSaleEqualAskStyle] as Style;
                else
                    style = Application.Current.Resources[TimeAndSaleNotEqualsBidAndAskStyle] as Style;
            }

            return style;
        }
    }
}
