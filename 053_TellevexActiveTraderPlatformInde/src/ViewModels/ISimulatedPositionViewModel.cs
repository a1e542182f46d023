/*
 * Defines the contract for a view model that builds or edits a simulated option position. It holds
 * the underlying quote, the simulated contract legs, the selected strategy, the option chain and
 * flags for edit or seeded positions, and returns a bool from ValidatePLSimulatedContracts.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Because the interface extends INotifyPropertyChanged and every property below is settable,
    /// bindings can follow changes in both directions.
    /// </summary>
    public interface ISimulatedPositionViewModel : IViewModel, IActivate, INotifyPropertyChanged
    {
        bool ValidatePLSimulatedContracts();

        #region Properties

        QuoteItem UnderlyingQuoteItem { get; set; }
        ObservableCollection<StrategyLegPositionItemData> SimulatedContracts { get; set; }
        ProfitLossHelper.StrategyItem SelectedStrategy { get; set; }
        List<OptionLeg> OptionChain { get; set; }
        int ExistingSimulatedPositionsCount { get; set; }
        StrategyPositionItemData StrategyPosition { get; set; }
        bool IsEditPosition { get; set; }
        bool IsSeededPosition { get; set; }
        
        #endregion
    }
}
