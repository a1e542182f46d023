namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// The view model of the conditional (OTO, OCO, OTOCO, contingent) trade ticket.
    /// </summary>
    public interface IConditionalTradeViewModel
    {
    }
}
