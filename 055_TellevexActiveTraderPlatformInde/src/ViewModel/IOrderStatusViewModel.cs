using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    /// <summary>
    /// The view model of the Orders tool's grid.
    /// </summary>
    public interface IOrderStatusViewModel
    {
        /// <summary>Which orders the grid shows (all, without cancelled, only filled).</summary>
        OrderStatusFilter StatusFilter { get; set; }

        /// <summary>Loads the grid's columns from the saved preferences.</summary>
        ICommand LoadColumnsCommand { get; }

        ViewAction NeedViewAction { get; }
    }
}
