using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The position calls PositionsService answers: one account's positions, the whole portfolio,
    /// one position, the cost-basis poll tracking call, the option strategies of an underlying and
    /// the hard-to-borrow positions of an account.
    /// </summary>
    public interface IPositionsService :
        IService<string, ResponseWrapper<ReadOnlyObservableCollection<Position>>>,
        IService<object, ResponseWrapper<IDictionary<string, ReadOnlyObservableCollection<Position>>>>,
        IService<PositionRequest, ResponseWrapper<Position>>,
        IService<CostBasisPolledRequest, object>,
        IService<OptionSummaryRequest, ResponseWrapper<List<Strategy>>>,
        IService<HardToBorrowPositionRequest, ResponseWrapper<ReadOnlyObservableCollection<HardToBorrowPositionResponse>>>
    {
    }
}
