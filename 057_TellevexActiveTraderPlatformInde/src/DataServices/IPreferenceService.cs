using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The AT preference service: loads the given preference types from the server, tells whether
    /// one preference holds data, and saves every modified preference.
    /// </summary>
    public interface IPreferenceService :
        IService<PreferenceType[], ResponseWrapper<object>>,
        IService<PreferenceType, ResponseWrapper<bool>>,
        IService<object, ResponseWrapper<bool>>
    {
    }
}
