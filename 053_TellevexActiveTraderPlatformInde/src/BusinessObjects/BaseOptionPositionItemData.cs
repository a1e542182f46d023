using System.Collections.ObjectModel;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
  /// <summary>
  /// Base row for the position grid. Derived types override the virtual members, and the defaults
  /// here describe a row with no strategy, no legs and no gain or loss.
  /// </summary>
  public abstract class BaseOptionPositionItemData : ObservableObject
  {
    private OptionAnalytics _optionAnalyticsData;
    private bool _isSelected;
    private double? _displayTheoPrice; // theoPrice based on either evalPrice or midPrice

    /// <summary>
    /// Gets whether this is a data of this type - Indicates whether this business object is an individual strategy leg or not
    /// </summary>
    public abstract bool IsLegData { get; }

    /// <summary>
    /// Gets whether this business object has EvalPrice or not
    /// </summary>
    public abstract bool HasEvalPrice { get; }

    /// <summary>
    /// Description
    /// </summary>
    public virtual string Description
    {
      get { return string.Empty; }
    }

    /// <summary>
    /// Selected option analytics data
    /// </summary>
    public OptionAnalytics OptionAnalyticsData
    {
      get { return _optionAnalyticsData; }
      set
      {
        if ( _optionAnalyticsData != value )
        {
          _optionAnalyticsData = value;
          RaisePropertyChanged( "OptionAnalyticsData" );
        }
      }
    }

    /// <summary>
    /// Gets or sets the Selection state
    /// </summary>
    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        if ( _isSelected != value )
        {
          _isSelected = value;
        }
        // Raised even when the value is unchanged, so bindings are refreshed on every assignment.
        RaisePropertyChanged( "IsSelected" );
      }
    }

    /// <summary>
    /// unrealized gain/loss
    /// </summary>
    public virtual double UnrealizedGainLoss
    {
      // Always zero here, and the setter ignores assignments. Only derived types that override it
      // report a real value.
      get { return 0; }
      set { }
    }

    /// <summary>
    /// the effective theoPrice for Calc based on either evalPrice or midPrice
    /// </summary>
    public double? DisplayTheoPrice
    {
      get { return _displayTheoPrice; }
      set
      {
        // Nullable comparison: null to a number, or a number to null, counts as a change and
        // raises the notification.
        if ( _displayTheoPrice != value )
        {
          _displayTheoPrice = value;
          RaisePropertyChanged( "DisplayTheoPrice" );
        }
      }
    }

    /// <summary>
    /// When a position is simulated by this app will be true, else it is gotten from API
    /// </summary>
    public bool IsSimulatedPosition { get; set; }
    /// <summary>
    /// The null and false defaults mean the row is not a strategy and cannot be expanded.
    /// </summary>
    public virtual Strategy Strategy { get { return null; } }
    public virtual StrategyLeg UnpairedLeg { get { return null; } }
    public virtual bool IsStrategy { get { return false; } }
    public virtual bool IsExpanded { get; set; }
    public virtual bool IsExpandable { get { return false; } }
    public virtual bool IsOption { get { return false; } }

    // Either get the legs from Strategy or get just a single position leg but it will be converted to
    // a observable collection of one item
    public virtual ObservableCollection< StrategyLegPositionItemData > StrategyLegs { get { return null; } }
    public virtual bool IsSLO { get { return false; } }
    public virtual bool IsMLOTradable { get { return false; } } // do not set or default false
    public virtual bool IsSummaryData { get; set; }
  }
}
