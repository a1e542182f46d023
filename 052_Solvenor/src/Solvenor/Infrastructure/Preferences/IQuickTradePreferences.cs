/*
 * Declares quick-trade preferences on top of the shared IPreferences contract; the stock and
 * option ticket settings share one type.
 */
namespace Solvenor.Infrastructure.Preferences
{
    public interface IQuickTradePreferences : IPreferences
    {
        string DefaultAccount { get; set; }
        bool SkipOrderConfirmation { get; set; }
        TradeTicketPreferences StockTradeTicketPreferences { get; set; }
        TradeTicketPreferences OptionTradeTicketPreferences { get; set; }

        bool SkipSLOPreview { get; set; }
        bool SkipSLOConfirmation { get; set; }
    }
}
