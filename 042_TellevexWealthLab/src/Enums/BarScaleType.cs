namespace Tellevex.WealthLab.Enums
{
    /// <summary>
    /// Scale of one bar. The values are ordered from the finest to the coarsest, so comparisons
    /// such as "Scale &lt;= BiWeekly" pick every scale up to two weeks. Minute, Intraday and
    /// Minutely are one scale under three names, as are Yearly and Annual: bars built under one
    /// name are read under the other (the request uses Intraday, the synthetic bar dates Minute).
    /// </summary>
    public enum BarScaleType
    {
        Minute = 0,
        Intraday = Minute,
        Minutely = Minute,
        Hourly = 1,
        DailyAtIntraday = 2,
        Daily = 3,
        Weekly = 4,
        BiWeekly = 5,
        Monthly = 6,
        Quarterly = 7,
        Yearly = 8,
        Annual = Yearly
    }
}
