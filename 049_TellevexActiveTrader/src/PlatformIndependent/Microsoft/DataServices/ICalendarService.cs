using System;
using System.Collections.Generic;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The market holidays between two dates, as CalendarService answers them.
    /// </summary>
    public interface ICalendarService : IService<HolidayCalendarRequest, ResponseWrapper<List<MarketHolidayInfo>>>
    {
    }

    /// <summary>
    /// The range of dates whose holidays are asked for.
    /// </summary>
    public class HolidayCalendarRequest
    {
        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }
    }
}
