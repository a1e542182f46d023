using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.Silverlight.ATP.Shell.Services
{
    /// <summary>
    /// Returns the text of the user agreement.
    /// </summary>
    public interface IUserAgreementService : IService<object, ResponseWrapper<string>>
    {
    }
}
