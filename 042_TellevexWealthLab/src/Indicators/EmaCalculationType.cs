namespace Tellevex.WealthLab.Indicators
{
    /// <summary>
    /// How an EMA starts. Modern seeds it with the simple average of the first period values;
    /// Legacy starts from the first value itself. Below marks the EMA drawn as a signal line below
    /// a MACD and is calculated like Modern.
    /// </summary>
    public enum EmaCalculationType
    {
        Modern = 0,
        Legacy = 1,
        Below = 2
    }
}
