namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Neither is zero, so a default value places a column on no side.
    /// </summary>
    public enum OptionSide
    {
        Neither = 0,
        Primary = 1,
        Secondary = 2,
        // The name callers use for the member above.
        None = Neither
    }

    /// <summary>
    /// Implemented by chain columns so style selectors can tell which side a column is on.
    /// </summary>
    public interface IOptionChainGridViewColumn
    {
        string OppositeSideColumnName { get; set; }
        string BaseColumnName { get; set; }
        OptionSide Side { get; set; }
        double ActualWidth { get; }
    }
} // END NAMESPACE Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
