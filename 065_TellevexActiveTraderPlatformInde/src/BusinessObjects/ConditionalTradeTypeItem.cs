/*
 * Pairs a conditional trade type with the one-letter code and the display text used in
 * ConditionalTrade's type lists.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class ConditionalTradeTypeItem
    {
        public ConditionalTrade.ConditionalTradeType Key { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public ConditionalTradeTypeItem(ConditionalTrade.ConditionalTradeType key, string code, string desc)
        {
            Key = key;
            Code = code;
            Description = desc;
        }
    }
}
