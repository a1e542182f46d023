/*
 * Presents one StrategyLeg as a position row and keeps its unrealized gain/loss in step with the
 * leg and its quote. Setting Leg or QuoteData recomputes UnrealizedGainLoss through
 * SetUnrealizedGainLoss. That method prices long quantities at the bid and short quantities at the
 * ask against the leg's DisplayEvalPrice. Description and IsOption are derived from the leg's own
 * fields each time they are read. The call/put and action lists are static, so every instance
 * exposes the same list objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
  public class StrategyLegPositionItemData : BaseOptionPositionItemData
  {
    #region Constants and Fields

    private const string StockDescription = "Unpaired Position";

    private StrategyLeg _leg;
    private QuoteItem _quoteData;
    private double _unrealizedGL;
    private ObservableCollection< DateTime > _expirationDates;

    /// <summary>
    /// This is shared by all instances; CallPutValues returns this same list rather than a copy.
    /// </summary>
    private static List< string > _callPutValues = new List< string > {
      "Call",
      "Put"
    };

    /// <summary>
    /// This is shared by all instances through AllActionList, while Actions holds a separate
    /// per-instance list.
    /// </summary>
    private static List< string > _allActionList = new List< string > {
      "Buy",
      "Sell",
      "Sell Short",
      "Buy to Open",
      "Sell to Open"
    };

    private List< string > _actions;
    /// <summary>
    /// These event-args objects are created once and reused on every raise of the matching
    /// property.
    /// </summary>
    private static readonly PropertyChangedEventArgs QuoteDataChangedEventArgs = new PropertyChangedEventArgs( "QuoteData" );

    private static readonly PropertyChangedEventArgs ExpirationDatesChangedEventArgs = new PropertyChangedEventArgs( "ExpirationDates" );

    private static readonly PropertyChangedEventArgs ActionsChangedEventArgs = new PropertyChangedEventArgs( "Actions" );
    private static readonly PropertyChangedEventArgs UnrealizedGainLossChangedEventArgs = new PropertyChangedEventArgs( "UnrealizedGainLoss" );
    private static readonly PropertyChangedEventArgs DescriptionChangedEventArgs = new PropertyChangedEventArgs( "Description" );
    private static readonly PropertyChangedEventArgs LegChangedEventArgs = new PropertyChangedEventArgs( "Leg" );

    #endregion

    #region Constructors

    public StrategyLegPositionItemData( StrategyLeg leg )
    {
      // Setting Leg through the property raises the Leg and Description notifications and computes
      // gain/loss, which is 0 here because QuoteData is still null.
      Leg = leg;
      BuyRatio = 1;
    }

    /// <summary>
    /// Copies the source leg's values into a fresh StrategyLeg, so the two items do not share a leg
    /// object. BuyRatio stays 0 and QuoteData stays null here.
    /// </summary>
    public StrategyLegPositionItemData( StrategyLegPositionItemData itemData )
    {
      Leg = new StrategyLeg();
      // Leg.CopyFrom fills the new leg after it is assigned, so the Description notification fires
      // before these values arrive.
      Leg.CopyFrom( itemData.Leg );

      IsSelected = itemData.IsSelected;
    }

    #endregion

    public double ContractMultiplier { get; set; }

    public ObservableCollection< DateTime > ExpirationDates
    {
      get { return _expirationDates; }
      set
      {
        if ( _expirationDates != value )
        {
          _expirationDates = value;
          RaisePropertyChanged( ExpirationDatesChangedEventArgs );
        }
      }
    }

    public List< string > CallPutValues
    {
        get { return _callPutValues; }
    }

    public List< string > Actions
    {
      get { return _actions; }
      set
      {
        if ( _actions != value )
        {
          _actions = value;
          RaisePropertyChanged( ActionsChangedEventArgs );
        }
      }
    }

    public List< string > AllActionList
    {
      get { return _allActionList; }
    }

    public override string Description
    {
      get
      {
        if ( Leg.ExpirationDate != null )
        {
          // For example, strike 50 with an indicator starting with "C" gives "<date> 50 Call". Any
          // other indicator gives "Put", and a leg with no expiration shows its symbol.
          return string.Format( "{0} {1} {2}", Leg.ExpirationDate.Value.ToString( "MMM dd yyyy" ), Leg.Strike.ToString(),
                                Leg.CallPutIndicator.StartsWith( "C" ) ? "Call" : "Put" );
        }
        return Leg.Symbol;
      }
    }

    public StrategyLeg Leg
    {
      get { return _leg; }
      set
      {
        if ( _leg != value )
        {
          _leg = value;
          RaisePropertyChanged( LegChangedEventArgs );

          // Description is derived from Leg, so it must be re-announced whenever Leg changes.
          RaisePropertyChanged( DescriptionChangedEventArgs );

          SetUnrealizedGainLoss();
        }
      }
    }

    public QuoteItem QuoteData
    {
      get { return _quoteData; }
      set
      {
        if ( _quoteData != value )
        {
          _quoteData = value;
          RaisePropertyChanged( QuoteDataChangedEventArgs );

          SetUnrealizedGainLoss();
        }
      }
    }

    /// <summary>
    /// unrealized gain/loss
    /// </summary>
    public override double UnrealizedGainLoss
    {
      get { return _unrealizedGL; }
      set
      {
        if ( _unrealizedGL != value )
        {
          _unrealizedGL = value;
          RaisePropertyChanged( UnrealizedGainLossChangedEventArgs );
        }
      }
    }

    /// <summary>
    /// Gets whether this is a data of this type - Indicates whether this business object is an individual strategy leg or not
    /// </summary>
    public override bool IsLegData
    {
        get { return true; }
    }

    public override bool IsOption
    {
      // A leg counts as an option only when its symbol starts with "-".
      get { return !string.IsNullOrEmpty( Leg.Symbol ) && Leg.Symbol.StartsWith( "-" ); }
    }

    public int BuyRatio { get; set; }

    /// <summary>
    /// Gets whether this business object has EvalPrice or not
    /// </summary>
    public override bool HasEvalPrice
    {
      get { return Leg != null && Leg.DisplayEvalPrice != 0; }
    }

    #region Public Methods

    /// <summary>
    /// Copies values into the existing Leg object without raising notifications. It does nothing if
    /// either leg is null.
    /// </summary>
    public void CopyFrom( StrategyLegPositionItemData legItem )
    {
      if ( Leg != null && legItem != null && legItem.Leg != null )
      {
        Leg.CopyFrom( legItem.Leg );
      }
    }

    public void SetUnrealizedGainLoss()
    {
      // The result stays 0 when quote data is missing or the evaluation price is 0.
      var unrealizedGL = 0.0d;

      if ( QuoteData != null && QuoteData.Quote != null && Leg.DisplayEvalPrice != 0.0d )
      {
        if ( IsOption )
        {
          // Example for an option: quantity 2, bid 1.50, eval 1.00 and contract size 100 give 0.50
          // × 2 × 100 = 100. For a short of -2 with ask 1.20, the result is 0.20 × -2 × 100 = -40.
          if ( Leg.Quantity > 0 )
          {
            unrealizedGL = ( ( QuoteData.Quote.BidPrice - Leg.DisplayEvalPrice ) * Leg.Quantity * QuoteData.Quote.ContractSize );
          }
          else
          {
            unrealizedGL = ( ( QuoteData.Quote.AskPrice - Leg.DisplayEvalPrice ) * Leg.Quantity * QuoteData.Quote.ContractSize );
          }
        }
        else
        {
          // Stock omits the contract size. For example, quantity 100, bid 10.25 and eval 10.00
          // give 25.
          if ( Leg.Quantity > 0 )
          {
            unrealizedGL = ( ( QuoteData.Quote.BidPrice - Leg.DisplayEvalPrice ) * Leg.Quantity );
          }
          else
          {
            unrealizedGL = ( ( QuoteData.Quote.AskPrice - Leg.DisplayEvalPrice ) * Leg.Quantity );
          }
        }
      }

      // Assigning through the property raises a change notification only when the value actually
      // differs.
      UnrealizedGainLoss = unrealizedGL;
    }

    #endregion
  }
}
