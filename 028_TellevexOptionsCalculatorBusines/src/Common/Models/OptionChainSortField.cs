namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// The column the option chain window is sorted by; the calculator only keeps the value.
    /// </summary>
    public enum OptionChainSortField
    {
    }
}
