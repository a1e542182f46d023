/*
 * Picks a grid row style by comparing each OptionTrade's price with its bid and ask, choosing
 * among three settable styles.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    public class TodaysBiggestTradesRowStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item != null && item is OptionTrade)
            {
                OptionTrade rowData = (OptionTrade)item;
                // A price equal to both bid and ask (for example all 1.50) is tested first so it
                // counts as between, not at or above ask.
                if (rowData.Price == rowData.Bid && rowData.Price == rowData.Ask)
                {
                    return BetweenBidAndAsk;
                }
                if (rowData.Price >= rowData.Ask)
                {
                    return AtOrAboveAsk;
                }
                if (rowData.Price <= rowData.Bid)
                {
                    return AtOrBelowBid;
                }
            }
            // Null items, other types and prices strictly between bid and ask fall through to this
            // style.
            return BetweenBidAndAsk;
        }

        public Style AtOrAboveAsk { get; set; }
        public Style AtOrBelowBid { get; set; }
        public Style BetweenBidAndAsk { get; set; }
    }
}
