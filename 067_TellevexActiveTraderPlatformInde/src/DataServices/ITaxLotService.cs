using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The tax-lot call TaxLotService answers: the open lots of a position (watch and position
    /// lists) or the tradable lots of a sale (trade tickets), chosen by TaxLotRequest.RequestType.
    /// </summary>
    public interface ITaxLotService : IService<TaxLotRequest, ResponseWrapper<ReadOnlyObservableCollection<TaxLot>>>
    {
    }
}
