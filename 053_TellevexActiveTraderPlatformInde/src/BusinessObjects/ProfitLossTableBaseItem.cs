using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
  /// <summary>
  /// Auto-properties raise no change notifications, so values must be set before the row is bound.
  /// Later edits will not refresh the display.
  /// </summary>
  public class ProfitLossTableBaseItem : ObservableObject
  {
    /// <summary>
    /// Gets or sets P/L for today date (maximum profit)
    /// </summary>
    public double TodayProfitLoss { get; set; }

    /// <summary>
    /// Gets or sets P/L for evaluation date
    /// </summary>
    public double EvalDateProfitLoss { get; set; }

    /// <summary>
    /// Gets or sets P/L for option expiration date
    /// </summary>
    public double ExpirationProfitLoss { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether P/L for option expiration date should be displayed
    /// </summary>
    public bool IsExpirationDateVisible { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether P/L for evaluation date should be displayed
    /// </summary>
    public bool IsEvalDateVisible { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether P/L for today (maximum profit) should be displayed
    /// </summary>
    public bool IsTodayDateVisible { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the table data are calculated from option or stock
    /// </summary>
    public bool IsOption { get; set; }

    /// <summary>
    /// Gets or sets the row number of the evaluation date
    /// </summary>
    public int EvalDateRowNumber { get; set; }

    /// <summary>
    /// Gets or sets the row number of the expiration date
    /// </summary>
    public int ExpDateRowNumber { get; set; }
  }
}
