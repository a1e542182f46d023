using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// Gets the trailing stop price of an order row.
    /// </summary>
    public interface IGetTrailingPriceCommand : ICommand
    {
    }
}
