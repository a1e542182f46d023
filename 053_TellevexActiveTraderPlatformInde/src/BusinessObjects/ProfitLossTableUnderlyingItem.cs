namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
  /// <summary>
  /// A class which holds data of underlying price P/L.
  /// </summary>
  public class ProfitLossTableUnderlyingItem : ProfitLossTableBaseItem
  {
    /// <summary>
    /// Gets or sets underlying price
    /// </summary>
    public double UnderlyingPrice { get; set; }
  }
}
