namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The cost-basis recalculation status of a position (cbaIdStatusCode of the positions reply,
    /// RECALC_STAT_C of a CBUPD alert). The server sends 0 to 3 (the mock alerts offer those four:
    /// 2 and 3 are the pending recalculations); the values above 3 are the states the program
    /// sets itself.
    /// </summary>
    public enum CostBasisRecalcStatusCode
    {
        Undefined = -1,
        Matching = 0,
        Unmatching = 1,
        ImmPending = 2,
        ContPending = 3,
        NotPending = 4,
        NewPending = 5,
        Unavailable = 6,
        InProgress = 7,
        NotApplicable = 8
    }
}
