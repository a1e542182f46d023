namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
  using System.ComponentModel;
  using System.Windows;

  /// <summary>
  /// A class which holds data of strike price P/L.
  /// </summary>
  public class ProfitLossTableStrikeItem : ProfitLossTableBaseItem
  {
    #region Private fields

    // PropertyChangedEventArgs is shareable, creating once and reuse it repeatedly is more performant
    private static readonly PropertyChangedEventArgs IsVisiblePropertyChangedEventArgs = new PropertyChangedEventArgs( "IsVisible" );
    /// <summary>
    /// Only IsVisible notifies here, and it holds a Visibility rather than a bool, so it binds
    /// straight to a row's Visibility.
    /// </summary>
    private Visibility _isVisible;

    #endregion

    #region Public properties

    /// <summary>
    /// Gets or sets strike price
    /// </summary>
    public double StrikePrice { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to display the row
    /// </summary>
    public Visibility IsVisible
    {
      get { return _isVisible; }
      set
      {
        // Assigning the current value again raises no event.
        if ( _isVisible != value )
        {
          _isVisible = value;
          RaisePropertyChanged( IsVisiblePropertyChangedEventArgs );
        }
      }
    }

    #endregion
  }
}
