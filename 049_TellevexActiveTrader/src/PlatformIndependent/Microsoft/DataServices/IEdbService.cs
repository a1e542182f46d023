using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The user's saved EDB preferences of one kind (the custom scans), as EdbService answers them.
    /// </summary>
    public interface IEdbService : IService<EdbPreferenceType, ResponseWrapper<List<CustomScan>>>
    {
    }
}
