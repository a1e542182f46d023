/*
 * Context menu contract that additionally exposes a settable tab chart view model.
 */
using Tellevex.Ralrivik.Commons.Interactivity.ContextMenu;

namespace Tellevex.AdvancedChart.Common.Contracts
{
    public interface IAdvancedChartContextMenu : IContextMenu
    {
        ITabChartViewModel TabChartViewModel { get; set; }
    }
}
