using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The account history (transactions) call HistoryService answers.
    /// </summary>
    public interface IHistoryService : IService<HistoryRequest, ResponseWrapper<HistoryResponse>>
    {
    }
}
