namespace Tellevex.WealthLab.Enums
{
    /// <summary>
    /// Security type of the charted symbol, set from the SC_CODE of the chart server response.
    /// </summary>
    public enum SecurityType
    {
        Undefined = 0,
        Equity,
        Index,
        MutualFund,
        OptionContract,
        FuturesContract
    }
}
