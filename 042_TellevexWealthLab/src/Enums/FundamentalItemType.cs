namespace Tellevex.WealthLab.Enums
{
    /// <summary>
    /// Kind of a corporate action attached to Bars. Earnings are created as Earnings, filtered
    /// by the chart as EarningRelease and drawn as Earning; the three names are one value, as are
    /// Dividend and Dividends, and Split and Splits.
    /// </summary>
    public enum FundamentalItemType
    {
        Unknown = 0,
        Dividend = 1,
        Dividends = Dividend,
        Split = 2,
        Splits = Split,
        Earnings = 3,
        EarningRelease = Earnings,
        Earning = Earnings,
        Event = 4
    }
}
