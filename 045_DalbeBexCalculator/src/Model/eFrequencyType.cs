namespace DalbeBex.Calculator.Model
{
    /// <summary>
    /// Period codes read by Converter.ToFrequencyType ("d", "w", "m", "q", "s", "a") and turned
    /// into years by Converter.ToTime. Unknown is first, so a default or unparsed value reads as
    /// Unknown.
    /// </summary>
    public enum eFrequencyType
    {
        Unknown,
        Daily,
        Weekly,
        Monthly,
        Quarterly,
        SemiAnnual,
        Annual
    }
}
