using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices.Serializer;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Sends the log files named in the request to support; the answer is true when every file
    /// arrived.
    /// </summary>
    public interface ISendLogFileService : IService<SendFilesRequest, ResponseWrapper<bool>>
    {
    }
}
