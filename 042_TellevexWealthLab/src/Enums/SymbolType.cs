namespace Tellevex.WealthLab.Enums
{
    /// <summary>
    /// Role of a symbol on the chart: the main symbol or one added for comparison.
    /// </summary>
    public enum SymbolType
    {
        Primary = 0,
        Comparison
    }
}
