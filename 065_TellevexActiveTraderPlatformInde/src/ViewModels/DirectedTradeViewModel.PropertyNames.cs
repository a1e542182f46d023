/*
 * Holds the property-name strings the directed-trade ticket compares against in property-change
 * notifications, so each handler tests a name against one constant instead of a repeated literal.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// The property names the directed-trade ticket listens for: of the quote (top of book, time
    /// and sales), of the current trade, and its own ShowPresetButtons.
    /// </summary>
    public partial class DirectedTradeViewModel
    {
        /// <summary>
        /// Each value must match its property's name exactly, because a change notification carries
        /// the name as a string. If a property is renamed and its constant is not updated, the
        /// handler stops matching, and the compiler reports nothing.
        /// </summary>
        private const string PROPERTYNAME_ASKPRICE = "AskPrice";
        private const string PROPERTYNAME_ASKSIZE = "AskSize";
        private const string PROPERTYNAME_BIDPRICE = "BidPrice";
        private const string PROPERTYNAME_BIDSIZE = "BidSize";
        private const string PROPERTYNAME_TIMEANDSALEINFO = "TimeAndSaleInfo";
        private const string PROPERTYNAME_SHOW_PRESET_BUTTONS = "ShowPresetButtons";
        /// <summary>
        /// The constants are private, so only the parts of DirectedTradeViewModel can use them.
        /// </summary>
        private const string PROPERTYNAME_DISPLAYQUANTITY = "DisplayQuantity";
        private const string PROPERTYNAME_QUANTITY = "Quantity";
        private const string PROPERTYNAME_TRADESTATE = "TradeState";
        private const string PROPERTYNAME_TRADETYPE = "TradeType";
        private const string PROPERTYNAME_TRADEACTION = "TradeAction";
        private const string PROPERTYNAME_SECURITY = "Security";
        private const string PROPERTYNAME_ORDERTYPE = "OrderType";
        private const string PROPERTYNAME_LIMITSTOPPRICE = "LimitStopPrice";
        private const string PROPERTYNAME_STOPPRICE = "StopPrice";
        private const string PROPERTYNAME_AMOUNT = "Amount";
        private const string PROPERTYNAME_BASEDON = "BasedOn";
        private const string PROPERTYNAME_DISCRETIONARYAMOUNT = "DiscretionaryAmount";
        private const string PROPERTYNAME_PEGGED = "Pegged";
        private const string PROPERTYNAME_ROUTE = "Route";
        private const string PROPERTYNAME_TIF = "TIF";
        private const string PROPERTYNAME_CONDITION = "Condition";
        private const string PROPERTYNAME_TRADECATEGORY = "TradeCategory";
    }
}
