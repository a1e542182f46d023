using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The alert calls AlertService answers: set an alert, the alert destinations, a page of
    /// historical alerts, the alert collection, read marks, the price triggers and their deletion,
    /// and the upgrade information.
    /// </summary>
    public interface IAlertService :
        IService<SetAlertRequest, ResponseWrapper<AlertSubscriptionConfirmation>>,
        IService<object, ResponseWrapper<List<AlertDestination>>>,
        IService<HistoricalAlertRequest, ResponseWrapper<bool>>,
        IService<object, ResponseWrapper<ReadOnlyObservableCollection<Alert>>>,
        IService<string, ResponseWrapper<bool>>,
        IService<object, ResponseWrapper<ReadOnlyObservableCollection<PriceTrigger>>>,
        IService<List<string>, ResponseWrapper<bool>>,
        IService<object, ResponseWrapper<string>>
    {
    }
}
