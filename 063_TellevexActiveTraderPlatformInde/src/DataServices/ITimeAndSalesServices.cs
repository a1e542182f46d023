using System;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Time and sales for the Time and Sales tool: a subscription per TimeAndSalesRequest answers
    /// with a TimeAndSalesResponse whose Items receive the prints that pass the request's filters;
    /// a Guid request (the tool's ViewId) asks for the next page of that view's prints.
    /// </summary>
    public interface ITimeAndSalesServices : IStreamingService<TimeAndSalesRequest, ResponseWrapper<TimeAndSalesResponse>>,
                                             IService<Guid, ResponseWrapper<bool>>
    {
    }
}
