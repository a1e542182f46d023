namespace Tellevex.WealthLab
{
    /// <summary>
    /// Price series of a bar that a calculation reads.
    /// </summary>
    public enum PriceField
    {
        Open,
        High,
        Low,
        Close
    }
}
