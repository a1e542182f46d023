using System;
using Tellevex.WealthLab.Events;
using Tellevex.WealthLab.Exceptions;
using Tellevex.WealthLab.Models;

namespace Tellevex.WealthLab.Contracts
{
    /// <summary>
    /// Loads the bars of one symbol and reports them, or the failure, through the callbacks.
    /// </summary>
    public interface IHistoricalDataService
    {
        void GetHistoricalData(HistoricalDataRequest data, Action<HistoricalDataResponse> onCompleted, Action<HistoricalDataException> onError);
    }
}
