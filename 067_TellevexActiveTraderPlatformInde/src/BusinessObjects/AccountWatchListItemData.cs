/*
 * Presents one account position as a watch-list row, taking quantities, cost basis, gain/loss,
 * market and close values from the wrapped Position. Where the position is quotable, or a live
 * quote has arrived, it defers to the base class's quote-driven results. Most display strings pass
 * through a shared gate: currencies show InvalidText; accounts with AccountTASConverted set show
 * either the value or a recalc status from ShowCostBasisValue and GetPendingText; other accounts
 * show PendingText during intraday activity. The constructor subscribes OnPositionPropertyChanged
 * to the position, and that handler raises a fixed set of dependent property notifications for
 * each changed field. Cleanup detaches the handler, and quote price changes are forwarded to any
 * loaded tax lots.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
  /// <summary>
  /// Class to represent a WatchList item with only account related
  /// </summary>
  public class AccountWatchListItemData : BaseWatchListItemData
  {
    #region Private Data Members

    /// <summary>
    /// Returned by the gain/loss, cost basis and purchase price strings when intraday activity
    /// holds them back. GetPendingText also returns it for the ImmPending and ContPending recalc
    /// states.
    /// </summary>
    private const string PendingText = "Pending";
    /// <summary>
    /// GetPendingText returns this only for the NewPending recalc state, the same state in which
    /// IsCostBasisUpdating is true.
    /// </summary>
    private const string UpdatingText = "Updating...";

    private const string FromUSDRegex = "^USD/\\w+$";
    /// <summary>
    /// Used by DisplayQuantity and DisplayCloseQuantity. It gives grouped thousands, at least one
    /// integer digit and up to three optional decimals: 1234.5 formats as "1,234.5" and 100 as
    /// "100" under a culture that uses comma grouping.
    /// </summary>
    private const string QuantityFormatString = "#,0.###";

    /// <summary>
    /// RowHeight returns this fixed height when USD values are shown, so each row has room for both
    /// the local and the USD figures.
    /// </summary>
    private const double TwoLineHeight = 34d;

    // Tax Lot Helper Members
    private System.Collections.ObjectModel.ReadOnlyObservableCollection<TaxLot> _taxLots;
    /// <summary>
    /// Set through TaxLotsInProgress while tax lot data is being gathered. The TaxLots setter
    /// resets it to false directly whenever a new collection arrives.
    /// </summary>
    private bool _taxLotsInProgress;
    /// <summary>
    /// Backing field for AreTaxLotsVisible. CanRequestTaxLots returns false while it is true, so
    /// the request option is withdrawn once the lots are shown.
    /// </summary>
    private bool _areTaxLotsVisible;
    /// <summary>
    /// Recomputed by the TaxLots setter as true when the assigned collection is null or empty. It
    /// can also be set through AreTaxLotsMissing.
    /// </summary>
    private bool _areTaxLotsMissing;

    /// <summary>
    /// The account linking number
    /// </summary>
    private string _accountName;

    /// <summary>
    /// Reference to the account object
    /// </summary>
    private Account _account;

    #endregion

    /// <summary>
    /// This property is used for UCH to determine if CostBasis/GainLoss fields should be editable or not.
    /// </summary>
    public bool IsCostBasisEligible
    {
      // Basis, UnadjustedBasis and USDUnadjustedBasis return null unless this is true, and
      // USDBasis repeats the same three checks inline. The display strings then fall back to
      // InvalidText or empty text.
      get { return (AccountPosition != null && !AccountPosition.PositionNIGO && !AccountPosition.IsCorePosition); }
    }

    /// <summary>
    /// The checks run in priority order: visible tax lots win over USD values, and the base height
    /// applies only when neither is shown. The AreTaxLotsVisible setter also raises "RowHeight", so
    /// a bound grid re-reads this value when the lots are toggled.
    /// </summary>
    public override double RowHeight
    {
      get
      {
        // Default to Auto
        if (AreTaxLotsVisible)
        {
          // NaN is the WPF value for automatic sizing, so the row can grow to hold the expanded
          // tax lot rows beneath it.
          return double.NaN;
        }

        // AreUSDValuesVisible is true for currency or international items, which show a second
        // line of USD figures.
        if (AreUSDValuesVisible)
        {
          return TwoLineHeight;
        }

        return base.RowHeight;
      }
    }

    #region Constructors

    /// <summary>
    /// initializes a new instance of the <see cref="AccountWatchListItemData"/> class.
    /// </summary>
    public AccountWatchListItemData(Position position, Account account)
      : base()
    {
      // Keep a reference to the Account object itself in case we need to do additional lookups
      _account = account;

      // Cache relevant account properties that would not change during the lifetime of a watchlist
      _accountName = account.Name;
      // The account's name and number are read directly, so a null account throws here. The
      // position may be null, in which case the getters below return empty, zero or null results.
      this.AccountNumber = account.Number;

      // Almost every getter in this class reads through this property, so replacing it changes
      // every computed value. Only the position passed to the constructor is subscribed below.
      this.AccountPosition = position;

      // Initialize our Extended Properties
      this.CloseTaxLotsCommand = new WatchListCloseTaxLotsCommand(this);

        // The subscription lets position changes reach bound columns through
        // OnPositionPropertyChanged. It also keeps this item reachable from the position until
        // Cleanup removes it.
        if (position != null)
        {
          position.PropertyChanged += OnPositionPropertyChanged;
        }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// The account name to use from the customer object
    /// </summary>
    public override string AccountName
    {
      // This is the name cached in the constructor, so it does not follow later changes to the
      // account object.
      get { return _accountName; }
    }

    public override string AccountType
    {
      // Returns empty text rather than null when there is no position, so bound text never
      // receives null from this property.
      get { return AccountPosition != null ? AccountPosition.AccountType : string.Empty; }
    }

    public override HardToBorrow HardToBorrow
    {
      get{ return AccountPosition != null ? AccountPosition.HardToBorrow : null; }
    }

    public override bool IsHTBIconVisible
    {
      get { return AccountPosition != null && AccountPosition.IsHTBPosition; }
    }

    /// <summary>
    /// Actual Position Object 
    /// </summary>
    public Position AccountPosition { get; set; }

    /// <summary>
    /// Assigning a different collection instance updates the tax lot state in one step. In-progress
    /// is cleared, missing is recomputed, and a single notification array is raised. Assigning the
    /// same instance again does nothing, and assigning null marks the lots as missing.
    /// </summary>
    public ReadOnlyObservableCollection<TaxLot> TaxLots
    {
      get { return _taxLots; }
      set
      {
        // This is a reference comparison, so a collection whose contents changed in place does not
        // pass through here.
        if (_taxLots != value)
        {
          _taxLots = value;
          _taxLotsInProgress = false;
          _areTaxLotsMissing = (_taxLots == null || _taxLots.Count == 0);

          // The array covers "TaxLots", "TaxLotsInProgress" and "AreTaxLotsMissing". Both flags
          // were written to their backing fields above, which bypassed the notifications their own
          // setters would raise.
          RaisePropertyChanged(_taxLotsPropertyEventArgs);
        }
      }
    }

    /// <summary>
    /// The 9 digit number used to identify an account
    /// </summary>
    public string AccountNumber { get; set; }

    /// <summary>
    /// Gets or sets the symbol name .
    /// </summary>
    public override string Symbol
    {
      // Prefers the position's symbol and falls back to its Cusip when the symbol is null or
      // empty. A position with symbol "" and Cusip "123" reports "123", and a missing position
      // reports null.
      get
      {
        if (AccountPosition == null)
        {
          return null;
        }

        if (!String.IsNullOrEmpty(this.AccountPosition.Symbol))
        {
          return AccountPosition.Symbol;
        }
        return AccountPosition.Cusip;
      }

      set
      {

      }
    }

    /// <summary>
    /// Once a quote has loaded, the base class decides. Before that, the position's asset category
    /// decides, so the value can change when the first quote arrives.
    /// </summary>
    public override bool IsCurrency
    {
      get
      {
        if (QuoteItem != null && QuoteItem.Quote != null)
        {
          return base.IsCurrency;
        }

        if (AccountPosition != null)
        {
          if (AccountPosition.PositionAssetCategory == AssetCategory.Currency)
          {
            return true;
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Gets the Basis value.
    /// </summary>
    /// <value>The Basis value.</value>
    public override Nullable<double> Basis
    {
      // Returns null when there is no position or when IsCostBasisEligible fails. Otherwise it
      // returns the position's cost basis carrying the sign of the quantity.
      get
      {
        if (AccountPosition != null)
        {
        
          if (!IsCostBasisEligible)
          {
            return null;
          }

          // Quantity / |Quantity| supplies the sign. A cost basis of 1500 with quantity -100 gives
          // -1500, and with quantity 100 it gives 1500.
          return (double)AccountPosition.PositionCostBasis * (Quantity / Math.Abs(Quantity));
        }

        return null;
      }
    }

    /// <summary>
    /// Gets the Unadjusted Basis value.
    /// </summary>
    public override Nullable<double> UnadjustedBasis
    {
      // IsCostBasisEligible already requires a position, so the dereference below cannot meet a
      // null position.
      get
      {
        if (IsCostBasisEligible)
        {
          // Math.Sign gives -1, 0 or 1. An unadjusted basis of 2000 with quantity -50 gives -2000,
          // and with quantity 0 it gives 0, which the display strings then show as InvalidText.
          return (double)AccountPosition.PositionUnadjustedCostBasis * Math.Sign(Quantity);
        }

        return null;
      }
    }

    /// <summary>
    /// Gets the USD cost basis.
    /// </summary>
    /// <value>The USD cost basis.</value>
    public override Nullable<double> USDBasis
    {
      get
      {
        Nullable<double> result;
 
        result = null;

        if (AccountPosition != null)
        {
          // These are the same exclusions IsCostBasisEligible applies, written out inline, so core
          // and NIGO positions have no USD basis.
          if (AccountPosition.PositionNIGO || AccountPosition.IsCorePosition)
          {
            return null;
          }
       
          // The sign is applied as in Basis: a USD cost basis of 800 with quantity -10 gives -800.
          result = (double)AccountPosition.USDCostBasis * (Quantity / Math.Abs(Quantity));
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the USD cost basis.
    /// </summary>
    /// <value>The USD cost basis.</value>
    public override Nullable<double> USDUnadjustedBasis
    {
      get
      {
        Nullable<double> result;

        result = null;

        if (IsCostBasisEligible)
        {
          result = (double)AccountPosition.USDUnadjustedCostBasis * Math.Sign(Quantity);
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the USD cost basis.
    /// </summary>
    /// <value>The USD cost basis.</value>
    public override string DisplayUSDBasis
    {
      get
      {
        string result;

        result = String.Empty;

        // The result stays empty unless the USD basis exists and is non-zero and the shared
        // display gate passes. The value is formatted without a currency symbol.
        Nullable<double> usdBasis = this.USDBasis;
        if (usdBasis.HasValue && this.USDBasis != null && this.USDBasis.Value != 0)
        {
          // Because && binds tighter than ||, this reads as (AccountTASConverted and
          // ShowCostBasisValue) or (not converted and no intraday activity). The same gate appears
          // in every USD display string and change status below.
          if (AccountPosition.AccountTASConverted && ShowCostBasisValue(AccountPosition) || !AccountPosition.AccountTASConverted && !AccountPosition.HasIntradayActivity)
          {
              result = this.USDBasis.Value.ToString(_numberFormatTwoDecimals);
          }
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the USD cost basis.
    /// </summary>
    /// <value>The USD cost basis.</value>
    public override string DisplayUSDUnadjustedBasis
    {
      get
      {
        string result;

        result = String.Empty;

        Nullable<double> usdUnadjustedBasis = this.USDUnadjustedBasis;
        // USDUnadjustedBasis is re-read for each check. Each read recomputes the value from the
        // position.
        if (usdUnadjustedBasis.HasValue && this.USDUnadjustedBasis.Value != 0)
        {
          if (AccountPosition.AccountTASConverted && ShowCostBasisValue(AccountPosition) || !AccountPosition.AccountTASConverted && !AccountPosition.HasIntradayActivity)
          {
            // The invariant culture is used here, so the separators do not follow the user's
            // regional settings.
            result = this.USDUnadjustedBasis.Value.ToString(_numberFormatTwoDecimals, System.Globalization.CultureInfo.InvariantCulture);
          }
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the cost basis expressed in a string.
    /// </summary>
    public override string DisplayCostBasis
    {
      get
      {
        // The branches are taken in order: currency gives InvalidText; a converted account gives
        // the value or a recalc status; intraday activity gives PendingText; otherwise the value
        // is shown. Without a position the result stays empty.
        var value = String.Empty;

        if (AccountPosition != null)
        {

          // Currency positions are tested first, so no basis value is ever shown for them,
          // whatever their account or recalc state.
          if (IsCurrency)
          {
            value = InvalidText;
          }

          else if (AccountPosition.AccountTASConverted)
          {
            // When ShowCostBasisValue is false, GetPendingText turns the recalc status into
            // "Updating...", PendingText or InvalidText.
            if (ShowCostBasisValue(AccountPosition))
            {
              var basis = this.Basis;
              // A zero or missing basis shows InvalidText. A basis of 1234.5 with symbol "$" shows
              // "$" followed by the two-decimal value. CurrencySymbol is empty for domestic items,
              // so they get no prefix.
              value = (basis.HasValue && basis != null && basis.Value != 0) ? CurrencySymbol + basis.Value.ToString(_numberFormatTwoDecimals) : InvalidText;
            }
            else
            {
              //If on exchange recalcing 
              value = GetPendingText(AccountPosition.CBAIdStatusCode);
            }
          }
          else if (AccountPosition.HasIntradayActivity)
          {
            // For accounts without AccountTASConverted, any intraday activity hides the basis
            // entirely, regardless of the recalc status.
            value = PendingText;
          }
          else
          {
            var basis = this.Basis;
            value = (basis.HasValue && basis != null && basis.Value != 0) ? CurrencySymbol + basis.Value.ToString(_numberFormatTwoDecimals) : InvalidText;
          }
        }

        return value;
      }
    }

    /// <summary>
    /// Gets the unadjusted cost basis expressed in a string.
    /// </summary>
    public override string DisplayUnadjustedCostBasis
    {
      get
      {
        var value = String.Empty;

        // This follows the same decision order as DisplayCostBasis, but uses UnadjustedBasis and
        // the invariant culture.
        if (AccountPosition != null)
        {

          if (IsCurrency)
          {
            value = InvalidText;
          }
          else if (AccountPosition.AccountTASConverted)
          {
            if (ShowCostBasisValue(AccountPosition))
            {
              // UnadjustedBasis is a computed getter, so this expression recomputes it on each
              // reference.
              value = (UnadjustedBasis.HasValue && UnadjustedBasis != null && UnadjustedBasis.Value != 0) ? CurrencySymbol + UnadjustedBasis.Value.ToString(_numberFormatTwoDecimals, System.Globalization.CultureInfo.InvariantCulture) : InvalidText;
            }
            else
            {
              //If on exchange recalcing 
              value = GetPendingText(AccountPosition.CBAIdStatusCode);
            }
          }
          else if (AccountPosition.HasIntradayActivity)
          {
            value = PendingText;
          }
          else
          {
            value = (UnadjustedBasis.HasValue && UnadjustedBasis != null && UnadjustedBasis.Value != 0) ? CurrencySymbol + UnadjustedBasis.Value.ToString(_numberFormatTwoDecimals, System.Globalization.CultureInfo.InvariantCulture) : InvalidText;
          }
        }

        return value;
      }
    }

    /// <summary>
    /// Gets or sets the Quantity.
    /// </summary>
    /// <value>The Quantity value.</value>
    public override double Quantity
    {
      get
      {
        if (AccountPosition == null)
        {
          return 0;
        }

        // The position's quantity is converted to double. Basis, UnadjustedBasis and USDBasis take
        // their sign from this value.
        return (double)AccountPosition.Quantity;
      }
      set
      {

      }
    }

    public override double AdjustedQuantity
    {
      get
      {
        // Options with a valid quote are scaled by the position's conversion ratio, and a ratio of
        // 0 is treated as 1. Three contracts with ratio 100 give 300, while three with ratio 0
        // stay 3.
        if (HasValidQuote && IsOption && AccountPosition != null)
        {
          return Quantity * (AccountPosition.ConversionRatio != 0 ? AccountPosition.ConversionRatio : 1);
        }

        return Quantity;
      }
    }

    public override double MarketValue
    {
      get
      {
        // Fixed income positions always use the position's market value. IsFixedIncome on the
        // position is nullable, and null counts as false. International positions use it only
        // without intraday activity; everything else takes the base class's quote-based value.
        if (AccountPosition != null && ((AccountPosition.IsFixedIncome != null && (bool)AccountPosition.IsFixedIncome) ||
            (IsInternational && !AccountPosition.HasIntradayActivity)))
        {
          return (double)AccountPosition.MarketValue;
        }

        return base.MarketValue;
      }
    }

    /// <summary>
    /// Intraday activity uses the position's most recent value. Otherwise a quote is needed, and
    /// currencies and international items are priced in USD. Every other case, including domestic
    /// securities, stays 0.
    /// </summary>
    public override double USDMarketValue
    {
      get
      {
        double marketValue = 0;
        if (AccountPosition != null)
        {
          if (AccountPosition.HasIntradayActivity)
          {
            marketValue = (double)AccountPosition.MostRecentValue;
          }
          else
          {
            if (QuoteItem != null && QuoteItem.Quote != null)
            {
              if (IsCurrency)
              {
                // Currency holdings are valued at the USD bid: 1000 units at a bid of 1.25 give
                // 1250.
                marketValue = (double)AccountPosition.Quantity * QuoteItem.Quote.USDQuote.BidPrice;
              }
              else if (IsInternational)
              {
                // International holdings are valued at the USD last price: 200 shares at 15.5 give
                // 3100.
                marketValue = (double)AccountPosition.Quantity * QuoteItem.Quote.USDQuote.LastPrice;
              }
            }
          }
        }

        return marketValue;
      }
    }

    /// <summary>
    /// The checks run in order: currency or international, then fixed income, then quoted
    /// securities multiplied by AdjustedCloseQuantity, and finally the base class.
    /// </summary>
    public override double CloseValue
    {
      get
      {
        if (AccountPosition != null)
        {
          // If international security or currency then pull the close value directly from the Position BO
          if (IsCurrencyOrInternational)
          {
            // Currency and international positions take the close value straight from the
            // position, with no quote needed.
            return (double)AccountPosition.CloseValue;
          }

          if (AccountPosition.IsFixedIncome != null && (bool)AccountPosition.IsFixedIncome)
          {
            // Fixed income has no separate close figure here, so its current market value serves
            // as the close value.
            return (double)AccountPosition.MarketValue;
          }

          if (QuoteItem != null && QuoteItem.Quote != null)
          {
            // AdjustedCloseQuantity includes the option conversion ratio: 2 contracts with ratio
            // 100 at a close price of 3.5 give 700.
            return QuoteItem.Quote.ClosePrice * AdjustedCloseQuantity;
          }
        }

        return base.CloseValue;
      }
    }

    public override double USDCloseValue
    {
      get
      {
        double closeValue = 0;
        if (AccountPosition != null)
        {
          // A currency with no intraday activity uses the position's market value. Otherwise a USD
          // quote is required, and all remaining cases stay 0.
          if (IsCurrency && !AccountPosition.HasIntradayActivity)
          {
            closeValue = (double)AccountPosition.MarketValue;
          }
          else if (QuoteItem != null && QuoteItem.Quote != null && QuoteItem.Quote.USDQuote != null)
          {
            if(IsCurrency)
            {
              // The close quantity is priced at the USD bid for currencies: 500 units at 1.1 give
              // 550.
              closeValue = (double)AccountPosition.CloseQuantity * QuoteItem.Quote.USDQuote.BidPrice;
            }
            else if(IsInternational)
            {
              // Close value = close qty * Close price
              closeValue = (double)AccountPosition.CloseQuantity * QuoteItem.Quote.USDQuote.ClosePrice;
            }
          }
        }

        return closeValue;
      }
    }

    public override string DisplayUSDGainLossPercentage
    {
      get
      {
        string result;

        result = String.Empty;

        // The percentage itself comes from the base class. This getter only decides whether to
        // show it: the USD basis must be non-zero and the shared gate must pass.
        Nullable<double> usdGainLossPercentage = this.USDGainLossPercentage;
        if (usdGainLossPercentage != null && this.USDGainLossPercentage != null)
        {
          if (this.USDBasis.Value != 0)
          {
            if (AccountPosition.AccountTASConverted && ShowCostBasisValue(AccountPosition) || !AccountPosition.AccountTASConverted && !AccountPosition.HasIntradayActivity)
            {
              // No invariant culture is passed, so this uses the current culture. The unadjusted
              // variant below uses the invariant culture.
              result = this.USDGainLossPercentage.Value.ToString(_numberFormatTwoDecimals);
            }
          }
        }

        return result;
      }
    }

    public override string DisplayUSDUnadjustedGainLossPercentage
    {
      get
      {
        string result;

        result = String.Empty;

        Nullable<double> usdUnadjustedGainLossPercentage = this.USDUnadjustedGainLossPercentage;
        if (usdUnadjustedGainLossPercentage != null && this.USDUnadjustedGainLossPercentage != null)
        {
          if (this.USDUnadjustedBasis.Value != 0)
          {
            if (AccountPosition.AccountTASConverted && ShowCostBasisValue(AccountPosition) || !AccountPosition.AccountTASConverted && !AccountPosition.HasIntradayActivity)
            {
              result = this.USDUnadjustedGainLossPercentage.Value.ToString(_numberFormatTwoDecimals, System.Globalization.CultureInfo.InvariantCulture);
            }
          }
        }
        return result;
      }
    }

    public override double TodaysGainLossValue
    {
      get
      {
        // Intraday activity reports zero rather than a partial figure, matching the PendingText
        // shown by TodaysGainLoss.
        if (AccountPosition == null || AccountPosition.HasIntradayActivity)
        {
          return 0;
        }

        return base.TodaysGainLossValue;
      }
    }

    /// <summary>
    /// Gets today's Gain Loss for the native currency
    /// </summary>
    public override string TodaysGainLoss
    {
      get
      {
        // The order is: no position gives empty, a currency gives InvalidText, intraday activity
        // gives PendingText, and otherwise the base text is used.
        if (AccountPosition == null)
        {
          return string.Empty;
        }

        if (IsCurrency)
        {
          return InvalidText;
        }

        return AccountPosition.HasIntradayActivity ? PendingText : base.TodaysGainLoss;
      }
    }

    public override double TodaysGainLossPercentageValue
    {
      get
      {
        // This is the same intraday rule as TodaysGainLossValue, applied to the percentage.
        if (AccountPosition == null || AccountPosition.HasIntradayActivity)
        {
          return 0;
        }

        return base.TodaysGainLossPercentageValue;
      }
    }

    /// <summary>
    /// Gets today's Gain Loss Percentage for the native currency
    /// </summary>
    public override string TodaysGainLossPercentage
    {
      get
      {
        if (AccountPosition == null)
        {
          return string.Empty;
        }

        if (IsCurrency)
        {
          return InvalidText;
        }

        return AccountPosition.HasIntradayActivity ? PendingText : base.TodaysGainLossPercentage;
      }
    }

    /// <summary>
    /// Gets today's Gain Loss in USD
    /// </summary>
    public override string DisplayUSDTodaysGainLoss
    {
      get
      {
        // The USD variant shows empty text during intraday activity rather than PendingText, and
        // it does not exclude currencies.
        if (AccountPosition == null || AccountPosition.HasIntradayActivity)
        {
          return string.Empty;
        }
        return base.DisplayUSDTodaysGainLoss;
      }
    }

    /// <summary>
    /// Gets today's Gain Loss Percentage in USD
    /// </summary>
    public override string DisplayUSDTodaysGainLossPercentage
    {
      get
      {
        if (AccountPosition == null || AccountPosition.HasIntradayActivity)
        {
          return string.Empty;
        }

        return base.DisplayUSDTodaysGainLossPercentage;
      }
    }

    public override string TodaysGainLossChangeStatus
    {
      get
      {
        // Unlike the USD status below, currencies are excluded here too, matching the InvalidText
        // that TodaysGainLoss shows for them.
        if (AccountPosition == null || AccountPosition.HasIntradayActivity || IsCurrency)
        {
          return string.Empty;
        }

        return base.TodaysGainLossChangeStatus;
      }
    }

    public override string USDTodaysGainLossChangeStatus
    {
      get
      {
        if (AccountPosition == null || AccountPosition.HasIntradayActivity)
        {
          return string.Empty;
        }

        return base.USDTodaysGainLossChangeStatus;
      }
    }

    public override Nullable<double> GainLoss
    {
      get
      {
        // Positions that are not quotable carry their own gain/loss figure. Quotable positions
        // take the base class's quote-driven figure.
        if (AccountPosition != null)
        {
          if (!AccountPosition.IsQuotable)
          {
            return AccountPosition.GainLoss;
          }
          else
          {
            return base.GainLoss;
          }
        }
        return null;
      }
    }

    public override Nullable<double> UnadjustedGainLoss
    {
      get
      {
        Nullable<double> result;

        result = null;

        if (AccountPosition != null)
        {
          if (!AccountPosition.IsQuotable)
          {
            result = AccountPosition.UnadjustedGainLoss;
          }
          else
          {
            result = base.UnadjustedGainLoss;
          }
        }
        return result;
      }
    }

    public override Nullable<double> USDGainLoss
    {
      get
      {
        Nullable<double> result;

        result = null;

        // The result is non-null only when the USD basis exists and is non-zero. The gain is USD
        // market value minus USD basis: 1250 less 1000 gives 250. A zero basis yields null, not
        // the full market value.
        if (USDBasis != null)
        {
          if (USDBasis.Value != 0)
          {
            result = USDMarketValue - USDBasis.Value;
          }
        }

        return result;
      }
    }

    public override Nullable<double> USDUnadjustedGainLoss
    {
      get
      {
        Nullable<double> result;

        result = null;

        // This matches USDGainLoss but measures against the unadjusted USD basis: a market value
        // of 1250 and an unadjusted basis of 1100 give 150.
        if (USDUnadjustedBasis != null)
        {
          if (USDUnadjustedBasis.Value != 0)
          {
            result = USDMarketValue - USDUnadjustedBasis.Value;
          }
        }

        return result;
      }
    }

    public override string DisplayUSDGainLoss
    {
      get
      {
        string result;

        result = String.Empty;

        Nullable<double> usdGainLoss = this.USDGainLoss;
        // Null gain/loss, which also covers a zero or missing USD basis, leaves the text empty.
        // The shared gate then decides whether the value is shown.
        if (usdGainLoss != null && this.USDGainLoss != null)
        {
          if (AccountPosition.AccountTASConverted && ShowCostBasisValue(AccountPosition) || !AccountPosition.AccountTASConverted && !AccountPosition.HasIntradayActivity)
          {
              result = this.USDGainLoss.Value.ToString(_numberFormatTwoDecimals);
          }
        }

        return result;
      }
    }

    public override string DisplayUSDUnadjustedGainLoss
    {
      get
      {
        string result;

        result = String.Empty;

        Nullable<double> usdUnadjustedGainLoss = this.USDUnadjustedGainLoss;
        if (usdUnadjustedGainLoss != null && this.USDUnadjustedGainLoss != null)
        {
          if (AccountPosition.AccountTASConverted && ShowCostBasisValue(AccountPosition) || !AccountPosition.AccountTASConverted && !AccountPosition.HasIntradayActivity)
          {
            result = this.USDUnadjustedGainLoss.Value.ToString(_numberFormatTwoDecimals, System.Globalization.CultureInfo.InvariantCulture);
          }
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the Gain Loss Percentage for the native currency.
    /// </summary>
    public override Nullable<double> GainLossPercentage
    {
      get
      {
        // This chooses between the position's figure and the base calculation in the same way as
        // GainLoss.
        if (AccountPosition != null)
        {
          if (!AccountPosition.IsQuotable)
          {
            return AccountPosition.GainLossPercentage;
          }
          else
          {
            return base.GainLossPercentage;
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the Gain Loss Percentage for the native currency.
    /// </summary>
    public override Nullable<double> UnadjustedGainLossPercentage
    {
      get
      {
        Nullable<double> result;

        result = null;

        if (AccountPosition != null)
        {
          if (!AccountPosition.IsQuotable)
          {
            result = AccountPosition.UnadjustedGainLossPercentage;
          }
          else
          {
            result =  base.UnadjustedGainLossPercentage;
          }
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the Gain Loss for the native currency.
    /// </summary>
    public override string DisplayGainLoss
    {
      get
      {
        string result = string.Empty;
        // The decision order is the same as DisplayCostBasis. Showing the base text additionally
        // requires both a gain/loss and a non-zero Basis; otherwise InvalidText is shown.
        if (AccountPosition != null)
        {
          if (IsCurrency)
          {
            result = InvalidText;
          }
              //If using edit amounts
          else if (AccountPosition.AccountTASConverted) 
          {
            if (ShowCostBasisValue(AccountPosition))
            {
              result = (GainLoss.HasValue && GainLoss != null && Basis.HasValue && Basis != null && Basis.Value != 0) ? base.DisplayGainLoss : InvalidText;
            }
            else
            {
              //If on exchange recalcing 
              result = GetPendingText(AccountPosition.CBAIdStatusCode);
            }
          }
          else
          {

            if (AccountPosition.HasIntradayActivity)
            {
              result = PendingText;
            }
            else
            {
              result = (GainLoss.HasValue && GainLoss != null && Basis.HasValue && Basis != null && Basis.Value != 0) ? base.DisplayGainLoss : InvalidText;
            }
          }
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the Gain Loss for the native currency.
    /// </summary>
    public override string DisplayUnadjustedGainLoss
    {
      get
      {
        // Arguments (false, true) select the unadjusted gain/loss amount, checked against
        // UnadjustedBasis.
        return DisplayGainLossHelper(false, true);
      }
    }

    /// <summary>
    /// Gets the Gain Loss Percentage.
    /// </summary>
    public override string DisplayGainLossPercentage
    {
      get
      {
        string result = string.Empty;
        if (AccountPosition != null)
        {
          if (IsCurrency)
          {
            result = InvalidText;
          }
          //If using edit amounts
          else if (AccountPosition.AccountTASConverted)
          {
            if (ShowCostBasisValue(AccountPosition))
            {
              result = (GainLossPercentage.HasValue && GainLossPercentage != null && Basis.HasValue && Basis != null && Basis.Value != 0) ? base.DisplayGainLossPercentage : InvalidText;
            }
            else
            {
              //If on exchange recalcing 
              result = GetPendingText(AccountPosition.CBAIdStatusCode);
            }
          }
          else
          {            
            if (AccountPosition.HasIntradayActivity)
            {
              result = PendingText;
            }
            else
            {
              result = (GainLossPercentage.HasValue && GainLossPercentage != null && Basis.HasValue && Basis != null && Basis.Value != 0) ? base.DisplayGainLossPercentage : InvalidText;
            }
          }
        }
        return result;
      }
    }

    /// <summary>
    /// Gets the Gain Loss Percentage.
    /// </summary>
    public override string DisplayUnadjustedGainLossPercentage
    {
      get
      {
        // Arguments (true, true) select the unadjusted gain/loss percentage, checked against
        // UnadjustedBasis.
        return DisplayGainLossHelper(true, true);
      }
    }

    public override string GainLossChangeStatus
    {
      get
      {
        // A status is returned only when there is a non-zero basis and the shared display gate
        // passes. Otherwise empty text suppresses it, so the status never appears next to an
        // InvalidText or pending value.
        if (AccountPosition != null && Basis.HasValue && Basis != null && Basis.Value != 0 &&
            ((AccountPosition.AccountTASConverted && ShowCostBasisValue(AccountPosition)) ||
            (!AccountPosition.AccountTASConverted &&
              !AccountPosition.HasIntradayActivity)))
        {
          return base.GainLossChangeStatus;
        }
        return string.Empty;
      }
    }

    public override string UnadjustedGainLossChangeStatus
    {
      get
      {
        // This has the same rule as GainLossChangeStatus but tests UnadjustedBasis.
        if (AccountPosition != null && UnadjustedBasis.HasValue && UnadjustedBasis != null && UnadjustedBasis.Value != 0 &&
            ((AccountPosition.AccountTASConverted && ShowCostBasisValue(AccountPosition)) ||
            (!AccountPosition.AccountTASConverted &&
              !AccountPosition.HasIntradayActivity)))
        {
          return base.UnadjustedGainLossChangeStatus;
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the gain/loss status.
    /// </summary>
    public override string USDGainLossChangeStatus
    {
      get
      {
        // This has the same rule but tests USDBasis.
        if (AccountPosition != null && USDBasis.HasValue && USDBasis != null && USDBasis.Value != 0 && 
            ((AccountPosition.AccountTASConverted && ShowCostBasisValue(AccountPosition)) ||
            (!AccountPosition.AccountTASConverted &&
              !AccountPosition.HasIntradayActivity)))
        {
          return base.USDGainLossChangeStatus;
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the gain/loss status.
    /// </summary>
    public override string USDUnadjustedGainLossChangeStatus
    {
      get
      {
        // This has the same rule but tests USDUnadjustedBasis.
        if (AccountPosition != null && USDUnadjustedBasis.HasValue && USDUnadjustedBasis != null && USDUnadjustedBasis.Value != 0 &&
            ((AccountPosition.AccountTASConverted && ShowCostBasisValue(AccountPosition)) ||
            (!AccountPosition.AccountTASConverted &&
              !AccountPosition.HasIntradayActivity)))
        {
          return base.USDUnadjustedGainLossChangeStatus;
        }
        return string.Empty;
      }
    }

    public override bool IsGainLossValid
    {
      get
      {
        // The position must exist, not be core and not be NIGO, and the base class's own condition
        // must also hold.
        return (AccountPosition != null && !AccountPosition.IsCore && !AccountPosition.PositionNIGO && base.IsGainLossValid);
      }
    }

    public override bool IsUnadjustedGainLossValid
    {
      get
      {
        return (AccountPosition != null && !AccountPosition.IsCore && !AccountPosition.PositionNIGO && base.IsUnadjustedGainLossValid);
      }
    }

    public override bool IsTodaysGainLossPending
    {
      // Only intraday activity on the position makes today's gain/loss pending; recalc status
      // plays no part.
      get { return (AccountPosition != null && AccountPosition.HasIntradayActivity); }
    }

    public override string DisplayPurchasePrice
    {
      get
      {      
        string result = string.Empty;        
        // The decision tree is the same as DisplayCostBasis, applied to AverageCostPerShare with
        // two to four decimals. A zero cost per share shows InvalidText.
        if (AccountPosition != null)
        {
          if (IsCurrency)
          {
            result = InvalidText;
          }
              //If using edit amounts
          else if (AccountPosition.AccountTASConverted)
          {
            if (ShowCostBasisValue(AccountPosition))
            {
              result = (AccountPosition.AverageCostPerShare != 0) ? CurrencySymbol + AccountPosition.AverageCostPerShare.ToString(_numberFormatTwoToFourDecimals) : InvalidText;
            }
            else
            {
              //If on exchange recalcing 
              result = GetPendingText(AccountPosition.CBAIdStatusCode);
            }
          }
          else
          {
            // Without AccountTASConverted, intraday activity gives PendingText, a zero cost gives
            // InvalidText, and otherwise the symbol is followed by the formatted cost.
            result = (AccountPosition.HasIntradayActivity) ? PendingText : ((AccountPosition.AverageCostPerShare != 0) ? CurrencySymbol + AccountPosition.AverageCostPerShare.ToString(_numberFormatTwoToFourDecimals) : InvalidText);
          }
        }
        return result;
        
      }
    }

    public override double PurchasePrice
    {
      get
      {
        if (AccountPosition == null)
        {
          return 0;
        }

        // This is the raw average cost per share, with none of the pending or eligibility gating
        // applied by DisplayPurchasePrice.
        return (double)AccountPosition.AverageCostPerShare;
      }
    }

    public override Nullable<double> USDPurchasePrice
    {
      get
      {
        Nullable<double> result;

        result = null;

        if (AccountPosition != null)
        {
          // This is non-null whenever a position exists. DisplayUSDPurchasePrice then treats a
          // zero value as nothing to show.
          result = (double)AccountPosition.USDCostPerShare;
        }

        return result;
      }
    }

    public override string DisplayUSDPurchasePrice
    {
      get
      {
        string result;

        result = String.Empty;

        Nullable<double> usdPurchasePrice = this.USDPurchasePrice;
        // The text is empty unless the price is non-zero and the shared display gate passes. It
        // uses two to four decimals and no currency symbol.
        if (usdPurchasePrice != null && this.USDPurchasePrice != null)
        {
          if (this.USDPurchasePrice.Value != 0)
          {
            if (AccountPosition.AccountTASConverted && ShowCostBasisValue(AccountPosition) || !AccountPosition.AccountTASConverted && !AccountPosition.HasIntradayActivity)
            {
              result = this.USDPurchasePrice.Value.ToString(_numberFormatTwoToFourDecimals);
            }
          }
        }

        return result;
      }
    }

    #endregion

    #region Overridable Public Properties

    /// <summary>
    /// Is security of type Fixed Income
    /// </summary>
    public override bool IsFixedIncome
    {
      get
      {
        // Core positions count as fixed income even when the position's own flag is false or null.
        if (IsCore)
        {
          return true;
        }

        // The position's flag is nullable, and null is treated as false.
        return (AccountPosition != null && AccountPosition.IsFixedIncome != null && (bool)AccountPosition.IsFixedIncome);
      }
    }

    /// <summary>
    /// Is security of type Custom
    /// </summary>
    public override bool IsCustom
    {
      // Account positions are never custom items.
      get { return false; }
    }

    /// <summary>
    /// Is the position a securty handled by Services (not exchange quotable)
    /// </summary>
    public override bool IsQuotable
    {
      get
      {
        // Without a position the item is not quotable, so the gain/loss getters that check
        // quotability never read a position.
        return (AccountPosition != null && AccountPosition.IsQuotable);
      }
    }

    /// <summary>
    /// Is the item a Core Position
    /// </summary>
    public override bool IsCore
    {
      get
      {
        return (null != AccountPosition && AccountPosition.IsCorePosition);
      }
    }

    /// <summary>
    /// Determines if UI Tax Lot Data is currently being gathered
    /// </summary>
    public bool TaxLotsInProgress
    {
      get { return _taxLotsInProgress; }
      set
      {
        if (_taxLotsInProgress != value)
        {
          _taxLotsInProgress = value;
          RaisePropertyChanged("TaxLotsInProgress");
        }
      }
    }

    /// <summary>
    /// Per rules, equities, options or international securities can display Tax Lot Information
    /// </summary>
    public override bool CanRequestTaxLots
    {
      get
      {
        // Only equity, option or international items with a position qualify.
        if (IsEquityOrOptionOrInternational && AccountPosition != null)
        {
          // The position must not be NIGO, must use the "Lot" basis method, and must either have
          // AccountTASConverted with match code "0" or be unconverted with no intraday activity.
          // Returning !_areTaxLotsVisible hides the request while the lots are open; the
          // visibility setter raises "CanRequestTaxLots" so the binding updates.
          if (((AccountPosition.AccountTASConverted &&
            AccountPosition.QuantityMatchCode == "0") ||
          (!AccountPosition.AccountTASConverted &&
            !AccountPosition.HasIntradayActivity))
          &&
          AccountPosition.BasisMethod == "Lot" &&
          !AccountPosition.PositionNIGO)
          {
            return !_areTaxLotsVisible;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Determines if the UI TaxLot data has changed since last requested data
    /// </summary>
    public bool TaxLotsDirty
    {
      get;
      set;
    }

    /// <summary>
    /// Determines if this is an international watchlist item
    /// </summary>
    public override bool IsInternational
    {
      get
      {
        // A loaded quote with security details lets the base class decide. Before that, the
        // position's asset category decides, as in IsCurrency.
        if (QuoteItem != null &&
            QuoteItem.Quote != null &&
            QuoteItem.Quote.Security != null)
        {
          return base.IsInternational;
        }

        if (AccountPosition != null)
        {
          return AccountPosition.PositionAssetCategory == AssetCategory.International;
        }

        return false;
      }
    }

    /// <summary>
    /// Determines if the details shoudl be visible
    /// </summary>
    public override bool AreTaxLotsVisible
    {
      get { return _areTaxLotsVisible; }
      set
      {
        if (_areTaxLotsVisible != value)
        {
          _areTaxLotsVisible = value;
          // The array raises "AreTaxLotsVisible", "CanRequestTaxLots" and "RowHeight", since both
          // of the latter read this flag.
          RaisePropertyChanged(_taxLotsVisibilityPropertyEventArgs);
        }
      }
    }

    /// <summary>
    /// Gets whether the cost basis is valid or invalid.
    /// </summary>
    public override bool IsCostBasisValid
    {
      get
      {
        // Accounts without AccountTASConverted get the simple check below. Converted accounts go
        // through the recalc status and quantity match code first.
        if (AccountPosition == null)
        {
          return false;
        }
        if (!AccountPosition.AccountTASConverted)
        {
          // This is only for CMS positions because they comes from a batch process 
          // a the end of the day, we dont need to check for CBAIdStatusCode values.
          if (HasValidQuote && !AccountPosition.IsCorePosition && !AccountPosition.PositionNIGO)
          {
            // A null and a zero basis both count as invalid. The checks also need a valid quote
            // and a position that is neither core nor NIGO.
            return Basis == 0 || Basis == null ? false : true;
          }

          return false;
        }
        //Pending, Invalid or Updating
        if (this.IsCostBasisPending || this.IsCostBasisUpdating)
        {
          // A recalculation that is pending or updating counts as valid, so the cell shows the
          // pending or updating text instead of being flagged invalid.
          return true;
        }
        //If not having quantity to refresh
        if (AccountPosition.QuantityMatchCode == "2" || (AccountPosition.QuantityMatchCode == "1" && AccountPosition.CBAIdStatusCode == CostBasisRecalcStatusCode.NotPending))
        {
          // Match code "2", or "1" with no recalc pending, means there is no basis to show, so the
          // value is invalid before the basis itself is examined.
          return false;
        }
        // The final check needs a non-zero basis, a valid quote, and a position that is neither
        // core nor NIGO.
        if (Basis != null && Basis != 0 && HasValidQuote && !AccountPosition.IsCorePosition && !AccountPosition.PositionNIGO)
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Gets whether the unadjusted cost basis is valid or invalid.
    /// </summary>
    public override bool IsUnadjustedCostBasisValid
    {
      get
      {
        bool result = false;

        // The branches run in the same order as IsCostBasisValid but use UnadjustedBasis. Cases
        // that reach no branch keep the initial false.
        if (AccountPosition != null)
        {
          if (!AccountPosition.AccountTASConverted)
          {
            // This is only for CMS positions because they comes from a batch process 
            // a the end of the day, we dont need to check for CBAIdStatusCode values.
            if (HasValidQuote && !AccountPosition.IsCorePosition && !AccountPosition.PositionNIGO)
            {
              result = UnadjustedBasis == 0 || UnadjustedBasis == null ? false : true;
            }
          }
          //Pending, Invalid or Updating
          else if (this.IsCostBasisPending || this.IsCostBasisUpdating)
          {
            result = true;
          }
              //If not having quantity to refresh
          else if (AccountPosition.QuantityMatchCode == "2" || (AccountPosition.QuantityMatchCode == "1" && AccountPosition.CBAIdStatusCode == CostBasisRecalcStatusCode.NotPending))
          {
            result = false;
          }
          else if (UnadjustedBasis != null && UnadjustedBasis != 0 && HasValidQuote && !AccountPosition.IsCorePosition && !AccountPosition.PositionNIGO)
          {
            result = true;
          }
        }

        return result;
      }
    }

    /// <summary>
    /// Get the notes if they exist
    /// </summary>
    public override string Notes { get; set; }

    /// <summary>
    /// Used to retieve the quantity amount as a formated string
    /// </summary>
    public override string DisplayQuantity
    {
      get
      {
        // No culture is passed, so the grouping and decimal separators follow the current culture.
        return this.Quantity.ToString(QuantityFormatString);
      }
      set
      {

      }
    }

    /// <summary>
    /// Gets or sets the close quantity as a formatted string
    /// </summary>
    public override string DisplayCloseQuantity
    {
      get
      {        
        // Without a position this returns empty text, not "0" as DisplayQuantity would.
        if (AccountPosition != null)
        {
          return CloseQuantity.ToString(QuantityFormatString);
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets the close quantity of an AccountWatchListItemData object
    /// </summary>
    public override double CloseQuantity
    {
      get
      {
        if (AccountPosition == null)
        {
          return 0;
        }

        return ((double)AccountPosition.CloseQuantity);
      }
    }

    public override double AdjustedCloseQuantity
    {
      get
      {
        // This applies the same option scaling as AdjustedQuantity to the close quantity, with a
        // ratio of 0 treated as 1.
        if (HasValidQuote && IsOption && AccountPosition != null)
        {
          return CloseQuantity * (AccountPosition.ConversionRatio != 0 ? AccountPosition.ConversionRatio : 1);
        }

        return CloseQuantity;
      }
    }

    /// <summary>
    /// Gets the boolean value used for basket indicators
    /// </summary>
    public override string BasketIndicator
    {
      get
      {
        if (AccountPosition != null)
        {
          // This is the boolean's default string form, unlike DisplayBasketIndicator, which shows
          // "Yes" or "No".
          return AccountPosition.BasketIndicator.ToString();
        }
        return string.Empty;
      }
    }

    public override decimal HouseRequirementPercentage
    {
      get
      {
        if (AccountPosition != null)
        {
          return AccountPosition.HouseRequirementPercentage;
        }
        return 0;
      }
    }

    /// <summary>
    /// Gets the display house requirement percentage.
    /// </summary>
    public override string DisplayHouseRequirementPercentage
    {
      get
      {
        // No culture is passed, so the current culture applies.
        return this.HouseRequirementPercentage.ToString(_numberFormatTwoDecimals);
      }
    }

    /// <summary>
    /// Gets the factor amount.
    /// </summary>
    public override decimal FactorAmount
    {
      get
      {
        if (AccountPosition != null)
        {
          return AccountPosition.FactorAmount;
        }
        return 0;
      }
    }

    /// <summary>
    /// Gets the display factor amount.
    /// </summary>
    public override string DisplayFactorAmount
    {
      get
      {
        // No format is passed, so the decimal keeps its stored scale and the current culture's
        // decimal separator.
        return this.FactorAmount.ToString();
      }
    }

    /// <summary>
    /// Gets the face amount.
    /// </summary>
    public override decimal FaceAmount
    {
      get
      {
        if (AccountPosition != null)
        {
          return AccountPosition.FaceAmount;
        }
        return 0;
      }
    }

    /// <summary>
    /// Gets the display face amount.
    /// </summary>
    public override string DisplayFaceAmount
    {
      get
      {
        // This formats the face amount the same way as DisplayFactorAmount.
        return this.FaceAmount.ToString();
      }
    }

    /// <summary>
    /// Gets the account currency code.
    /// </summary>
    public override string CurrencySymbol
    {
      get
      {
        // Only currency and international items get a symbol. Domestic items return empty text, so
        // their display strings have no prefix.
        if (AccountPosition != null && IsCurrencyOrInternational)
        {
          if (!string.IsNullOrWhiteSpace(AccountPosition.CurrencySymbol))
          {
            // A null, empty or whitespace-only symbol gives empty text before any splitting.
            // Entries are decoded in order and concatenated.
            string[] currencySymbols = AccountPosition.CurrencySymbol.Split(',');

            System.Text.StringBuilder currentCurrencySymbol = new System.Text.StringBuilder();
            foreach (string charSymbol in currencySymbols)
            {
              // Each comma-separated entry is treated as a decimal character code and decoded as
              // an HTML numeric entity. For example, "36" becomes "&#36;" and decodes to "$".
              // Several entries are joined into one symbol.
              currentCurrencySymbol.Append(System.Net.WebUtility.HtmlDecode("&#" + charSymbol + ";"));
            }

            return currentCurrencySymbol.ToString();
          }
          else
          {
            return string.Empty;
          }
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets a value indicating if the USD columns are visible or not
    /// </summary>
    public override bool AreUSDValuesVisible
    {
      get
      {
        // Currency and international items show USD columns, and RowHeight switches to the
        // two-line height for them.
        return IsCurrencyOrInternational;
      }
    }

    /// <summary>
    /// Gets a value indicating if the local columns are visible or not
    /// </summary>
    public override bool AreLocalValuesVisible
    {
      get
      {
        // Local values are shown for every account item.
        return true;
      }
    }

    /// <summary>
    /// Gets a value indicating if the local columns are visible or not when there is a domestic currency column
    /// </summary>
    public override bool AreLocalAndDomesticValuesVisible
    {
      get
      {
        return IsCurrencyOrInternational;
      }
    }

    public ICommand CloseTaxLotsCommand
    {
      // Created in the constructor with this item as its target, and set to null by Cleanup.
      get;
      private set;
    }

    /// <summary>
    /// Gets a value indicating whether the cost basis is is in a pending state.
    /// </summary>
    /// <value>A value indicating whether the cost basis is is in a pending state.</value>
    public override bool IsCostBasisPending
    {
      get
      {
        if (AccountPosition == null)
        {
          return false;
        }
        // The three position fields are read once so the expression below sees one consistent
        // snapshot.
        bool hasIntradayActivity = AccountPosition.HasIntradayActivity;
        string quantityMatchCode = AccountPosition.QuantityMatchCode;
        CostBasisRecalcStatusCode cbaIdStatusCode = AccountPosition.CBAIdStatusCode;

        if (!AccountPosition.AccountTASConverted)
        {
          // Without AccountTASConverted, any intraday activity means pending, regardless of the
          // match code or recalc status.
          return hasIntradayActivity;
        }

        // For converted accounts, pending requires match code "0" with intraday activity, or match
        // code "1", together with a valid quote and an ImmPending or ContPending status. Code "1"
        // with ContPending and a quote is pending; code "0" without intraday activity is not.
        return ((("0".Equals(quantityMatchCode) && hasIntradayActivity != false) || ("1".Equals(quantityMatchCode))) && (this.HasValidQuote && (cbaIdStatusCode == CostBasisRecalcStatusCode.ImmPending || cbaIdStatusCode == CostBasisRecalcStatusCode.ContPending)));
      }
    }

    // True if customer does not have enough Tax Lot allocated shares with cost basis, i.e., quantity mismatch but all tax lots doesn't have cost basis and customer does have position without mennual open tax lots
    public bool AreTaxLotsMissing
    {
      // The TaxLots setter writes the backing field directly. Setting it through this property
      // raises its own notification.
      get { return _areTaxLotsMissing; }
      set
      {
        if (_areTaxLotsMissing != value)
        {
          _areTaxLotsMissing = value;
          RaisePropertyChanged("AreTaxLotsMissing");
        }
      }
    }

    public override string DisplayBasketIndicator
    {
      get
      {
        if (AccountPosition == null)
        {
          return base.DisplayBasketIndicator;
        }

        // Basket positions show "Yes" and others "No". Without a position the base text is used.
        if (AccountPosition.BasketIndicator == false)
        {
          return "No";
        }
        else
        {
          return "Yes";
        }
      }
    }

    public Account Account
    {
      get
      {
        return _account;
      }
    }

    #endregion

    #region Private Implementation

    /// <summary>
    /// These shared instances are reused by several of the notification arrays below, so each
    /// unadjusted property name is declared once.
    /// </summary>
    private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUnadjustedCostBasisPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUnadjustedCostBasis");
    private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUSDUnadjustedBasisPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDUnadjustedBasis");
    private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUnadjustedGainLossPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUnadjustedGainLoss");
    private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUnadjustedGainLossPercentagePropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUnadjustedGainLossPercentage");
    private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUSDUnadjustedGainLossPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDUnadjustedGainLoss");
    private static readonly System.ComponentModel.PropertyChangedEventArgs DisplayUSDUnadjustedGainLossPercentagePropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("DisplayUSDUnadjustedGainLossPercentage");
    private static readonly System.ComponentModel.PropertyChangedEventArgs UnadjustedBasisPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("UnadjustedBasis");
    private static readonly System.ComponentModel.PropertyChangedEventArgs UnadjustedGainLossChangeStatusPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("UnadjustedGainLossChangeStatus");
    private static readonly System.ComponentModel.PropertyChangedEventArgs USDUnadjustedGainLossChangeStatusPropertyChangedEventArg = new System.ComponentModel.PropertyChangedEventArgs("USDUnadjustedGainLossChangeStatus");

    // Tax Lot Helper Properties
    private static PropertyChangedEventArgs[] _taxLotsPropertyEventArgs
        = new PropertyChangedEventArgs[]
              {
                new PropertyChangedEventArgs("TaxLots"),
                new PropertyChangedEventArgs("TaxLotsInProgress"),
                new PropertyChangedEventArgs("AreTaxLotsMissing")
              };

    /// <summary>
    /// The three names listed all depend on _areTaxLotsVisible.
    /// </summary>
    private static PropertyChangedEventArgs[] _taxLotsVisibilityPropertyEventArgs
      = new PropertyChangedEventArgs[]
          {
            new PropertyChangedEventArgs("AreTaxLotsVisible"),
            new PropertyChangedEventArgs("CanRequestTaxLots"),
            new PropertyChangedEventArgs("RowHeight")
          };

    /// <summary>
    /// Raised when the position's quantity changes. It lists every value that depends on Quantity,
    /// including basis sign, market and close values, gain/loss and change statuses. A new
    /// quantity-dependent property has to be added here, or its binding will not refresh.
    /// </summary>
    private static PropertyChangedEventArgs[] _quantityPropertyEventArgs
      = new PropertyChangedEventArgs[]
          {
            new PropertyChangedEventArgs("Quantity"),
            new PropertyChangedEventArgs("DisplayQuantity"),
            new PropertyChangedEventArgs("DisplayCostBasis"),
            DisplayUnadjustedCostBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDBasis"),
            DisplayUSDUnadjustedBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("MarketValue"),
            new PropertyChangedEventArgs("DisplayUSDMarketValue"),
            new PropertyChangedEventArgs("CloseValue"),
            new PropertyChangedEventArgs("DisplayUSDCloseValue"),            
            new PropertyChangedEventArgs("TodaysGainLoss"),
            new PropertyChangedEventArgs("TodaysGainLossPercentage"),
            new PropertyChangedEventArgs("DisplayUSDTodaysGainLoss"),
            new PropertyChangedEventArgs("DisplayUSDTodaysGainLossPercentage"),
            new PropertyChangedEventArgs("DisplayGainLoss"),
            DisplayUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayGainLossPercentage"),
            DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLoss"),
            DisplayUSDUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLossPercentage"),
            DisplayUSDUnadjustedGainLossPercentagePropertyChangedEventArg,
            new PropertyChangedEventArgs("GainLossChangeStatus"),
            UnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new PropertyChangedEventArgs("USDGainLossChangeStatus"),
            USDUnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new PropertyChangedEventArgs("TodaysGainLossChangeStatus"),
            new PropertyChangedEventArgs("USDTodaysGainLossChangeStatus")
          };

    /// <summary>
    /// Raised when the position's cost basis changes. It covers every basis, gain/loss and status
    /// value derived from it, but not the today's figures, which the base class computes
    /// independently.
    /// </summary>
    private static PropertyChangedEventArgs[] _costBasisPropertyEventArgs
      = new PropertyChangedEventArgs[]
          {
            new PropertyChangedEventArgs("Basis"),
            UnadjustedBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayCostBasis"),
            DisplayUnadjustedCostBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDBasis"),
            DisplayUSDUnadjustedBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("IsCostBasisValid"),
            new PropertyChangedEventArgs("DisplayGainLoss"),
            DisplayUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayGainLossPercentage"),
            DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLoss"),
            DisplayUSDUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLossPercentage"),
            DisplayUSDUnadjustedGainLossPercentagePropertyChangedEventArg,
            new PropertyChangedEventArgs("GainLossChangeStatus"),
            UnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new PropertyChangedEventArgs("USDGainLossChangeStatus"),
            USDUnadjustedGainLossChangeStatusPropertyChangedEventArg
          };

    /// <summary>
    /// Raised when intraday activity changes. This flag feeds the display gate, the pending states
    /// and today's figures, so this is the widest list and includes IsCostBasisPending and
    /// IsTodaysGainLossPending.
    /// </summary>
    private static PropertyChangedEventArgs[] _hasIntradayActivityPropertyEventArgs
      = new PropertyChangedEventArgs[]
          {
            new PropertyChangedEventArgs("Basis"),
            UnadjustedBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayCostBasis"),
            DisplayUnadjustedCostBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDBasis"),
            DisplayUSDUnadjustedBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("IsCostBasisValid"),                      
            new PropertyChangedEventArgs("TodaysGainLoss"),            
            new PropertyChangedEventArgs("TodaysGainLossPercentage"),
            new PropertyChangedEventArgs("DisplayUSDTodaysGainLoss"),
            new PropertyChangedEventArgs("DisplayUSDTodaysGainLossPercentage"),
            new PropertyChangedEventArgs("DisplayGainLoss"),
            DisplayUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayGainLossPercentage"),
            DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLoss"),
            DisplayUSDUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLossPercentage"),
            DisplayUSDUnadjustedGainLossPercentagePropertyChangedEventArg,            
            new PropertyChangedEventArgs("DisplayPurchasePrice"),
            new PropertyChangedEventArgs("IsCostBasisPending"),
            new PropertyChangedEventArgs("IsTodaysGainLossPending"),
            new PropertyChangedEventArgs("GainLossChangeStatus"),
            UnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new PropertyChangedEventArgs("USDGainLossChangeStatus"),
            USDUnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new PropertyChangedEventArgs("TodaysGainLossChangeStatus"),
            new PropertyChangedEventArgs("USDTodaysGainLossChangeStatus")
          };

    /// <summary>
    /// Raised when the average cost per share changes. Only the display price reads it with gating,
    /// so that is the one name raised.
    /// </summary>
    private static PropertyChangedEventArgs[] _avgCostPerSharePropertyEventArgs
      = new PropertyChangedEventArgs[]
          {
            new PropertyChangedEventArgs("DisplayPurchasePrice")
          };

    /// <summary>
    /// Raised when the quantity match code changes. It feeds ShowCostBasisValue, IsCostBasisPending
    /// and the validity checks, so every gated basis and gain/loss value is refreshed.
    /// </summary>
    private static PropertyChangedEventArgs[] _quantityMatchCodePropertyEventArgs
      = new PropertyChangedEventArgs[]
          {
            new PropertyChangedEventArgs("Basis"),                      
            UnadjustedBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayCostBasis"),
            DisplayUnadjustedCostBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDBasis"),
            DisplayUSDUnadjustedBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("IsCostBasisValid"),
            new PropertyChangedEventArgs("TodaysGainLoss"),
            new PropertyChangedEventArgs("TodaysGainLossPercentage"),
            new PropertyChangedEventArgs("DisplayUSDTodaysGainLoss"),
            new PropertyChangedEventArgs("DisplayUSDTodaysGainLossPercentage"),
            new PropertyChangedEventArgs("DisplayGainLoss"),
            DisplayUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayGainLossPercentage"),
            DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLoss"),
            DisplayUSDUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLossPercentage"),
            DisplayUSDUnadjustedGainLossPercentagePropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayPurchasePrice"),
            new PropertyChangedEventArgs("IsCostBasisPending"),
            new PropertyChangedEventArgs("GainLossChangeStatus"),
            UnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new PropertyChangedEventArgs("USDGainLossChangeStatus"),
            USDUnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new PropertyChangedEventArgs("TodaysGainLossChangeStatus"),
            new PropertyChangedEventArgs("USDTodaysGainLossChangeStatus")
          };

    /// <summary>
    /// Raised when the recalc status code changes. It drives GetPendingText and the pending and
    /// updating checks, so the same gated values as for the match code are refreshed.
    /// </summary>
    private static PropertyChangedEventArgs[] _cbaIdStatusCodePropertyEventArgs
      = new PropertyChangedEventArgs[]
          {
            new PropertyChangedEventArgs("Basis"),
            UnadjustedBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayCostBasis"),
            DisplayUnadjustedCostBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDBasis"),
            DisplayUSDUnadjustedBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("IsCostBasisValid"),
            new PropertyChangedEventArgs("TodaysGainLoss"),
            new PropertyChangedEventArgs("TodaysGainLossPercentage"),
            new PropertyChangedEventArgs("DisplayUSDTodaysGainLoss"),
            new PropertyChangedEventArgs("DisplayUSDTodaysGainLossPercentage"),
            new PropertyChangedEventArgs("DisplayGainLoss"),
            DisplayUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayGainLossPercentage"),
            DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLoss"),
            DisplayUSDUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLossPercentage"),
            DisplayUSDUnadjustedGainLossPercentagePropertyChangedEventArg,            
            new PropertyChangedEventArgs("DisplayPurchasePrice"),
            new PropertyChangedEventArgs("IsCostBasisPending"),
            new PropertyChangedEventArgs("GainLossChangeStatus"),
            UnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new PropertyChangedEventArgs("USDGainLossChangeStatus"),
            USDUnadjustedGainLossChangeStatusPropertyChangedEventArg,
            new PropertyChangedEventArgs("TodaysGainLossChangeStatus"),
            new PropertyChangedEventArgs("USDTodaysGainLossChangeStatus")
          };

    /// <summary>
    /// Raised when the NIGO flag changes. NIGO removes cost basis eligibility, so the basis,
    /// gain/loss and purchase price values are refreshed.
    /// </summary>
    private static PropertyChangedEventArgs[] _positionNIGOPropertyEventArgs
      = new PropertyChangedEventArgs[]
          {
            new PropertyChangedEventArgs("Basis"),                      
            UnadjustedBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayCostBasis"),
            DisplayUnadjustedCostBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDBasis"),
            DisplayUSDUnadjustedBasisPropertyChangedEventArg,
            new PropertyChangedEventArgs("IsCostBasisValid"),
            new PropertyChangedEventArgs("TodaysGainLoss"),
            new PropertyChangedEventArgs("TodaysGainLossPercentage"),
            new PropertyChangedEventArgs("DisplayUSDTodaysGainLoss"),
            new PropertyChangedEventArgs("DisplayUSDTodaysGainLossPercentage"),
            new PropertyChangedEventArgs("DisplayGainLoss"),
            DisplayUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayGainLossPercentage"),
            DisplayUnadjustedGainLossPercentagePropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLoss"),
            DisplayUSDUnadjustedGainLossPropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayUSDGainLossPercentage"),
            DisplayUSDUnadjustedGainLossPercentagePropertyChangedEventArg,
            new PropertyChangedEventArgs("DisplayPurchasePrice")
          };

    /// <summary>
    /// Each of these single names mirrors one position field of the same meaning.
    /// </summary>
    private static PropertyChangedEventArgs _hardToBorrowPropertyEventArgs = new PropertyChangedEventArgs("HardToBorrow");
    private static PropertyChangedEventArgs _isHTBPositionPropertyEventArgs = new PropertyChangedEventArgs("IsHTBIconVisible");

    /// <summary>
    /// Checks if the cost basis is being updated.
    /// </summary>
    private bool IsCostBasisUpdating
    {
      get
      {
        if (AccountPosition == null)
        {
          return false;
        }
        // This uses the same snapshot and match-code rule as IsCostBasisPending, but only the
        // NewPending status counts as updating.
        bool hasIntradayActivity = AccountPosition.HasIntradayActivity;
        string quantityMatchCode = AccountPosition.QuantityMatchCode;
        CostBasisRecalcStatusCode cbaIdStatusCode = AccountPosition.CBAIdStatusCode;

        return ((("0".Equals(quantityMatchCode) && hasIntradayActivity != false) || ("1".Equals(quantityMatchCode))) && (this.HasValidQuote && cbaIdStatusCode == CostBasisRecalcStatusCode.NewPending));
      }
    }

    private static bool ShowCostBasisValue(Position pos)
    {
      // The match code must be "0", and then the value shows when there is no intraday activity or
      // the recalc status is NotPending. Code "0" with intraday activity and ContPending returns
      // false, so callers show PendingText instead.
      return "0".Equals(pos.QuantityMatchCode) && (!pos.HasIntradayActivity || (pos.HasIntradayActivity && pos.CBAIdStatusCode == CostBasisRecalcStatusCode.NotPending));
    }

    /// <summary>
    /// Return the correct value based on what the account's cost basis is recalcing.
    /// </summary>
    /// <returns></returns>
    private static string GetPendingText(CostBasisRecalcStatusCode cbaIdStatusCode)
    {
      // Statuses outside the three pending states fall to InvalidText. This includes NotPending,
      // which reaches here when the match code is not "0".
      string result = string.Empty;
      //If on exchange recalcing 
      if (cbaIdStatusCode == CostBasisRecalcStatusCode.NewPending)
      {
        result = UpdatingText;
      }
      else if (cbaIdStatusCode == CostBasisRecalcStatusCode.ImmPending || cbaIdStatusCode == CostBasisRecalcStatusCode.ContPending)
      {
        result = PendingText;
      }
      else
      {
        result = InvalidText;
      }
      return result;
    }

    /// <summary>
    /// The display text and gain/loss always come from the unadjusted members. IsPercentage chooses
    /// amount or percentage, and IsUnadjusted only chooses which basis must be non-zero.
    /// </summary>
    private string DisplayGainLossHelper(bool IsPercentage, bool IsUnadjusted)
    {
      string result = string.Empty;

      // All three values are computed before the branches, so the base strings are built even when
      // a branch then shows InvalidText or pending text.
      string displayGainLoss = IsPercentage ? base.DisplayUnadjustedGainLossPercentage : base.DisplayUnadjustedGainLoss;
      Nullable<double> gainLoss = IsPercentage ? this.UnadjustedGainLossPercentage : this.UnadjustedGainLoss;
      Nullable<double> basis = IsUnadjusted ? this.UnadjustedBasis : this.Basis;

      if (AccountPosition != null)
      {
        if (IsCurrency)
        {
          result = InvalidText;
        }
        //If using edit amounts
        else if (AccountPosition.AccountTASConverted)
        {
          if (ShowCostBasisValue(AccountPosition))
          {
            // Both the gain/loss and a non-zero basis are needed before the base class's text is
            // shown; otherwise InvalidText is shown.
            result = (gainLoss.HasValue && gainLoss != null && basis.HasValue && basis != null && basis.Value != 0) ? displayGainLoss : InvalidText;
          }
          else
          {
            //If on exchange recalcing 
            result = GetPendingText(AccountPosition.CBAIdStatusCode);
          }
        }
        else
        {

          if (AccountPosition.HasIntradayActivity)
          {
            result = PendingText;
          }
          else
          {
            result = (gainLoss.HasValue && gainLoss != null && basis.HasValue && basis != null && basis.Value != 0) ? displayGainLoss : InvalidText;
          }
        }
      }

      return result;
    }

    #region Quote Handler

    /// <summary>
    /// Handles the PropertyChanged event of the Quote object
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void Quote_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Base Call
      base.Quote_PropertyChanged(sender, e);

      // Only the three price changes reach the tax lots. Any other quote property is handled by
      // the base call alone.
      switch (e.PropertyName)
      {
        case "LastPrice":
        case "AskPrice":
        case "BidPrice":
          // Lots are updated only after a collection has been loaded. They receive the quote's
          // security code, its last, ask and bid prices, and the position's conversion ratio.
          if (_taxLots != null)
          {
            _taxLots.UpdateUnrealizedGainLoss(QuoteItem.Quote.Security.SCCode,
                                              QuoteItem.Quote.LastPrice,
                                              QuoteItem.Quote.AskPrice,
                                              QuoteItem.Quote.BidPrice,
                                              AccountPosition.ConversionRatio);
          }
          break;
      }
    }

    #endregion

    #region Account Data Property Changed Event Handler
    /// <summary>
    /// Account Data Property Change event handler.
    /// </summary>
    /// <param name="sender">The object raising the event.</param>
    /// <param name="e">The event's data.</param>
    protected void OnPositionPropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
      // Each listed position field raises its prepared set of dependent names. Any other property
      // name is ignored.
      switch (e.PropertyName)
      {
        case "Quantity":        //REFRESH ALL QUANTITY BASED PROPERTIES.
          RaisePropertyChanged(_quantityPropertyEventArgs);
          break;
        case "PositionCostBasis":
          RaisePropertyChanged(_costBasisPropertyEventArgs);
          break;
        case "HasIntradayActivity":
          RaisePropertyChanged(_hasIntradayActivityPropertyEventArgs);
          break;
        // A change to the average cost affects only DisplayPurchasePrice, so only that name is
        // raised.
        case "AverageCostPerShare":         //Fixed Income Bonds show delayed AvgCostPerShare
          RaisePropertyChanged(_avgCostPerSharePropertyEventArgs);
          break;
        case "QuantityMatchCode":
          RaisePropertyChanged(_quantityMatchCodePropertyEventArgs);
          break;
        case "CBAIdStatusCode":
          RaisePropertyChanged(_cbaIdStatusCodePropertyEventArgs);
          break;
        case "PositionNIGO":
          RaisePropertyChanged(_positionNIGOPropertyEventArgs);
          break;
        case "IsHTBPosition":
          RaisePropertyChanged(_isHTBPositionPropertyEventArgs);
          break;
        case "HardToBorrow":
          RaisePropertyChanged(_hardToBorrowPropertyEventArgs);
          break;
      }
    }

    /// <summary>
    /// Cleans up any unneeded properties
    /// </summary>
    internal override void Cleanup()
    {
      // The base cleanup runs first. The position handler is then removed so the position no
      // longer holds this item, and the command is dropped.
      base.Cleanup();

      if (AccountPosition != null)
      {
        // This removes the handler from the position currently assigned, which is the one
        // subscribed in the constructor only if AccountPosition has not been replaced since.
        AccountPosition.PropertyChanged -= OnPositionPropertyChanged;
      }
      this.CloseTaxLotsCommand = null;
    }

    #endregion

    #endregion
  }
}
