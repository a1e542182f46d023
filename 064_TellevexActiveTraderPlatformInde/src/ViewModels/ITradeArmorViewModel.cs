namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// The view model behind Trade Armor's view.
    /// </summary>
    public interface ITradeArmorViewModel
    {
    }
}
