namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;

    /// <summary>
    /// The trading session the market is in at a given time of day (MarketTimeHelper.CurrentMarketTime).
    /// </summary>
    public enum MarketTimes
    {
        PreMarket,
        Market,
        AfterMarket,
        Closed,
        // The names callers use for the members above.
        PRE_MARKET = PreMarket,
        INTRA_DAY = Market,
        POST_MARKET = AfterMarket,
        MarketClosed = Closed
    }

    /// <summary>
    /// What a MarketTimeHelper timer fires for: the open of a session, the end of the session day
    /// or the change of the calendar day.
    /// </summary>
    public enum MarketTimerStates
    {
        PreMarket,
        Market,
        AfterMarket,
        EODClosed,
        Closed,
        DayChange
    }

    /// <summary>
    /// One entry of the market holiday calendar (CalendarService). HolidayType "F" is a full
    /// holiday, "E" an early close.
    /// </summary>
    public class MarketHolidayInfo
    {
        public string CountryCode { get; set; }

        public DateTime Date { get; set; }

        public string Description { get; set; }

        public string HolidayType { get; set; }
    }
}
