/*
 * Holds one tax lot of a position as an observable, validating object: cost basis and gain figures
 * in the main and foreign currency, plus lot identifiers and flags. Each setter stores a changed
 * value and raises a change notice. The gain setters also announce the matching Display string,
 * which is rebuilt from two fields on every read. QuantitySpecified is the only setter that
 * validates: it checks the entered amount against QuantityAvailable and sets IsValid.
 * CalculateGainLoss reads QuantityAvailable and CostBasis and writes UnrealizedGainLoss and
 * PercentUnrealizedGainLoss, so those two inputs must be set before it is called.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class TaxLot : ValidatingObservableObject
    {
        #region Public Members

        /// <summary>
        /// Error text that the QuantitySpecified setter stores under its own property name when the
        /// entered amount exceeds QuantityAvailable.
        /// </summary>
        public const string QuantitySpecifiedMessage = "Quantity Entered Exceeds Quantity Available";
        /// <summary>
        /// Thousands separator and exactly two decimals; with the invariant culture, 1234.5 formats
        /// as "1,234.50" and 12.3 as "12.30".
        /// </summary>
        protected const string _numberFormatTwoDecimals = "#,0.00";

        /// <summary>
        /// Per-share and total figures are kept in separate fields and nothing in this class
        /// derives one from the other, so callers must set them consistently.
        /// </summary>
        private double _costBasisPerShare;
        private double _unadjustedCostBasisPerShare;
        private double _unrealizedGainLoss;
        private double _unadjustedGainLoss;
        private DateTime _dateAcquired;
        private double _priceAcquired;
        private string _holdingPeriod;
        private string _foreignCurrency;
        /// <summary>
        /// A new lot reports USD until Currency is set; the foreign figures live in the separate
        /// Foreign* fields alongside ForeignCurrency.
        /// </summary>
        private string _currency = "USD";
        private double _costBasis;
        private double _unadjustedCostBasis;
        private double _percentUnrealizedGainLoss;
        private double _percentUnadjustedGainLoss;
        private double _foreignCostBasis;
        private double _foreignUnadjustedCostBasis;
        private double _foreignCostBasisPerShare;
        private double _foreignUnadjustedCostBasisPerShare;
        private double _foreignUnrealizedGainLoss;
        private double _foreignUnadjustedGainLoss;
        private double _foreignPercentUnrealizedGainLoss;
        private double _foreignPercentUnadjustedGainLoss;
        /// <summary>
        /// Nullable: null means no quantity has been entered, and the setter turns 0 into null, so
        /// the field never holds 0.
        /// </summary>
        private long? _quantitySpecified;
        private bool _isInternationalPosition;
        private DateTime _eventDate;
        private double _quantityAvailable;
        private string _eventID;
        private string _originatingEventID;
        private bool _isWashSale;
        private bool _isMarkToMarket;

        /// <summary>
        /// IsValid starts true, so a lot with no quantity entered counts as valid until the
        /// QuantitySpecified setter decides otherwise.
        /// </summary>
        public TaxLot()
        {
            UseExplicitValidation = true;
            IsValid = true;
        }

        public double CostBasisPerShare
        {
            get { return _costBasisPerShare; }
            set
            {
                // Exact double comparison: assigning the stored value raises nothing, but NaN
                // never equals itself, so assigning NaN raises a notice on every set; the other
                // setters follow the same pattern.
                if (_costBasisPerShare != value)
                {
                    _costBasisPerShare = value;
                    RaisePropertyChanged("CostBasisPerShare");
                }
            }
        }

        public double UnadjustedCostBasisPerShare
        {
            get { return _unadjustedCostBasisPerShare; }
            set
            {
                if (_unadjustedCostBasisPerShare != value)
                {
                    _unadjustedCostBasisPerShare = value;
                    RaisePropertyChanged(UnadjustedCostBasisPerSharePropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Static, so this single args object is built once and shared by the setter of every lot.
        /// </summary>
        private static readonly PropertyChangedEventArgs UnadjustedCostBasisPerSharePropertyChangedEventArg = new PropertyChangedEventArgs("UnadjustedCostBasisPerShare");

        public double UnrealizedGainLoss
        {
            get { return _unrealizedGainLoss; }
            set
            {
                if (_unrealizedGainLoss != value)
                {
                    _unrealizedGainLoss = value;
                    RaisePropertyChanged("UnrealizedGainLoss");
                    // DisplayPercentUnrealizedGainLoss is formatted from this value, so bindings
                    // on the display string must be told of the change too.
                    RaisePropertyChanged(DisplayPercentUnrealizedGainLossPropertyChangedEventArg);
                }
            }
        }

        public DateTime DateAcquired
        {
            get { return _dateAcquired; }
            set
            {
                if (_dateAcquired != value)
                {
                    _dateAcquired = value;
                    RaisePropertyChanged("DateAcquired");
                }
            }
        }

        public double PriceAcquired
        {
            get { return _priceAcquired; }
            set
            {
                if (_priceAcquired != value)
                {
                    _priceAcquired = value;
                    RaisePropertyChanged("PriceAcquired");
                }
            }
        }

        public string HoldingPeriod
        {
            get { return _holdingPeriod; }
            set
            {
                // String != compares content in C#, so assigning an equal string from another
                // source raises no notice.
                if (_holdingPeriod != value)
                {
                    _holdingPeriod = value;
                    RaisePropertyChanged("HoldingPeriod");
                }
            }
        }

        public string ForeignCurrency
        {
            get { return _foreignCurrency; }
            set
            {
                if (_foreignCurrency != value)
                {
                    _foreignCurrency = value;
                    RaisePropertyChanged("ForeignCurrency");
                }
            }
        }

        public string Currency
        {
            get { return _currency; }
            set
            {
                if (_currency != value)
                {
                    _currency = value;
                    RaisePropertyChanged("Currency");
                }
            }
        }

        public double CostBasis
        {
            get { return _costBasis; }
            set
            {
                if (_costBasis != value)
                {
                    _costBasis = value;
                    RaisePropertyChanged("CostBasis");
                }
            }
        }

        /// <summary>
        /// Stored as a percent, where 20 means 20%, not as a fraction; CalculateGainLoss writes it
        /// as the gain divided by CostBasis, times 100.
        /// </summary>
        public double PercentUnrealizedGainLoss
        {
            get { return _percentUnrealizedGainLoss; }
            set
            {
                if (_percentUnrealizedGainLoss != value)
                {
                    _percentUnrealizedGainLoss = value;
                    RaisePropertyChanged("PercentUnrealizedGainLoss");
                    RaisePropertyChanged(DisplayPercentUnrealizedGainLossPropertyChangedEventArg);
                }
            }
        }

        public string DisplayPercentUnrealizedGainLoss
        {
            get
            {
                // Combines amount and percent: a gain of 1234.5 and a percent of 12.3 give
                // "1,234.50 (12.30%)". The invariant culture keeps comma and point fixed whatever
                // the user's locale.
                return string.Format("{0} ({1}%)", UnrealizedGainLoss.ToString(_numberFormatTwoDecimals, CultureInfo.InvariantCulture),
                    PercentUnrealizedGainLoss.ToString(_numberFormatTwoDecimals, CultureInfo.InvariantCulture));
            }
        }

        public string DisplayForeignPercentUnrealizedGainLoss
        {
            get
            {
                // Same layout as DisplayPercentUnrealizedGainLoss, built from the foreign-currency
                // gain and its percent.
                return string.Format("{0} ({1}%)", ForeignUnrealizedGainLoss.ToString(_numberFormatTwoDecimals, CultureInfo.InvariantCulture),
                    ForeignPercentUnrealizedGainLoss.ToString(_numberFormatTwoDecimals, CultureInfo.InvariantCulture));
            }
        }

        public string DisplayPercentUnadjustedGainLoss
        {
            get
            {
                // Same layout, built from the unadjusted gain and its percent; both of their
                // setters announce this string.
                return string.Format("{0} ({1}%)", UnadjustedGainLoss.ToString(_numberFormatTwoDecimals, CultureInfo.InvariantCulture),
                    PercentUnadjustedGainLoss.ToString(_numberFormatTwoDecimals, CultureInfo.InvariantCulture));
            }
        }

        public string DisplayForeignPercentUnadjustedGainLoss
        {
            get
            {
                // Same layout, built from the foreign unadjusted gain and its percent.
                return string.Format("{0} ({1}%)", ForeignUnadjustedGainLoss.ToString(_numberFormatTwoDecimals, CultureInfo.InvariantCulture),
                    ForeignPercentUnadjustedGainLoss.ToString(_numberFormatTwoDecimals, CultureInfo.InvariantCulture));
            }
        }

        public double UnadjustedCostBasis
        {
            get { return _unadjustedCostBasis; }
            set
            {
                if (_unadjustedCostBasis != value)
                {
                    _unadjustedCostBasis = value;
                    RaisePropertyChanged(UnadjustedCostBasisPropertyChangedEventArg);
                }
            }
        }

        public double UnadjustedGainLoss
        {
            get { return _unadjustedGainLoss; }
            set
            {
                if (_unadjustedGainLoss != value)
                {
                    _unadjustedGainLoss = value;
                    RaisePropertyChanged(UnadjustedGainLossPropertyChangedEventArg);
                    RaisePropertyChanged(DisplayPercentUnadjustedGainLossPropertyChangedEventArg);
                }
            }
        }

        public double PercentUnadjustedGainLoss
        {
            get { return _percentUnadjustedGainLoss; }
            set
            {
                if (_percentUnadjustedGainLoss != value)
                {
                    _percentUnadjustedGainLoss = value;
                    RaisePropertyChanged(PercentUnadjustedGainLossPropertyChangedEventArg);
                    RaisePropertyChanged(DisplayPercentUnadjustedGainLossPropertyChangedEventArg);
                }
            }
        }

        public double ForeignCostBasis
        {
            get { return _foreignCostBasis; }
            set
            {
                if (_foreignCostBasis != value)
                {
                    _foreignCostBasis = value;
                    RaisePropertyChanged("ForeignCostBasis");
                }
            }
        }

        public double ForeignUnadjustedCostBasis
        {
            get { return _foreignUnadjustedCostBasis; }
            set
            {
                if (_foreignUnadjustedCostBasis != value)
                {
                    _foreignUnadjustedCostBasis = value;
                    RaisePropertyChanged(ForeignUnadjustedCostBasisPropertyChangedEventArg);
                }
            }
        }

        public double ForeignCostBasisPerShare
        {
            get { return _foreignCostBasisPerShare; }
            set
            {
                if (_foreignCostBasisPerShare != value)
                {
                    _foreignCostBasisPerShare = value;
                    RaisePropertyChanged("ForeignCostBasisPerShare");
                }
            }
        }

        public double ForeignUnadjustedCostBasisPerShare
        {
            get { return _foreignUnadjustedCostBasisPerShare; }
            set
            {
                if (_foreignUnadjustedCostBasisPerShare != value)
                {
                    _foreignUnadjustedCostBasisPerShare = value;
                    RaisePropertyChanged(ForeignUnadjustedCostBasisPerSharePropertyChangedEventArg);
                }
            }
        }

        public double ForeignUnrealizedGainLoss
        {
            get { return _foreignUnrealizedGainLoss; }
            set
            {
                if (_foreignUnrealizedGainLoss != value)
                {
                    _foreignUnrealizedGainLoss = value;
                    RaisePropertyChanged("ForeignUnrealizedGainLoss");
                    RaisePropertyChanged(DisplayForeignPercentUnrealizedGainLossPropertyChangedEventArg);
                }
            }
        }

        public double ForeignUnadjustedGainLoss
        {
            get { return _foreignUnadjustedGainLoss; }
            set
            {
                if (_foreignUnadjustedGainLoss != value)
                {
                    _foreignUnadjustedGainLoss = value;
                    RaisePropertyChanged(ForeignUnadjustedGainLossPropertyChangedEventArg);
                    RaisePropertyChanged(DisplayForeignPercentUnadjustedGainLossPropertyChangedEventArg);
                }
            }
        }

        public double ForeignPercentUnrealizedGainLoss
        {
            get { return _foreignPercentUnrealizedGainLoss; }
            set
            {
                if (_foreignPercentUnrealizedGainLoss != value)
                {
                    _foreignPercentUnrealizedGainLoss = value;
                    RaisePropertyChanged("ForeignPercentUnrealizedGainLoss");
                    RaisePropertyChanged(DisplayForeignPercentUnrealizedGainLossPropertyChangedEventArg);
                }
            }
        }

        public double ForeignPercentUnadjustedGainLoss
        {
            get { return _foreignPercentUnadjustedGainLoss; }
            set
            {
                if (_foreignPercentUnadjustedGainLoss != value)
                {
                    _foreignPercentUnadjustedGainLoss = value;
                    RaisePropertyChanged(ForeignPercentUnadjustedGainLossPropertyChangedEventArg);
                    RaisePropertyChanged(DisplayForeignPercentUnadjustedGainLossPropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Quantity the user enters for this lot, as a whole number, checked against
        /// QuantityAvailable each time it changes.
        /// </summary>
        public long? QuantitySpecified
        {
            get { return _quantitySpecified; }
            set
            {
                // Nullable comparison: null against 0 counts as a change, so setting 0 on an empty
                // entry still runs this block, stores null again and raises a notice.
                if (_quantitySpecified != value)
                {
                    _quantitySpecified = value;

                    // Zero is treated as no quantity entered, which keeps the field either null or
                    // non-zero.
                    if (_quantitySpecified == 0)
                    {
                        _quantitySpecified = null;
                    }

                    // Clears any earlier error first, so a corrected value does not leave the old
                    // message in place.
                    ClearError("QuantitySpecified");

                    // Null counts as 0 here, so an empty entry passes whenever QuantityAvailable
                    // is zero or more. With 100 available, an entry of 150 sets the error and
                    // IsValid false, while 80 passes. The check uses QuantityAvailable as it
                    // stands when this setter runs.
                    if (_quantitySpecified.GetValueOrDefault() > QuantityAvailable)
                    {
                        SetError("QuantitySpecified", QuantitySpecifiedMessage);
                        IsValid = false;
                    }
                    else
                    {
                        IsValid = true;
                    }

                    // The notice is raised after the error and IsValid are updated, so listeners
                    // that read them on this event see the new state.
                    RaisePropertyChanged("QuantitySpecified");
                }
            }
        }

        public bool IsInternationalPosition
        {
            get { return _isInternationalPosition; }
            set
            {
                if (_isInternationalPosition != value)
                {
                    _isInternationalPosition = value;
                    RaisePropertyChanged("IsInternationalPosition");
                }
            }
        }

        public DateTime EventDate
        {
            get { return _eventDate; }
            set
            {
                if (_eventDate != value)
                {
                    _eventDate = value;
                    RaisePropertyChanged("EventDate");
                }
            }
        }

        /// <summary>
        /// Signed value: CalculateGainLoss treats a negative quantity as a short position.
        /// </summary>
        public double QuantityAvailable
        {
            get { return _quantityAvailable; }
            set
            {
                if (_quantityAvailable != value)
                {
                    _quantityAvailable = value;
                    RaisePropertyChanged("QuantityAvailable");
                }
            }
        }

        public string EventID
        {
            get { return _eventID; }
            set
            {
                if (_eventID != value)
                {
                    _eventID = value;
                    RaisePropertyChanged("EventID");
                }
            }
        }

        public string OriginatingEventID
        {
            get { return _originatingEventID; }
            set
            {
                if (_originatingEventID != value)
                {
                    _originatingEventID = value;
                    RaisePropertyChanged("OriginatingEventID");
                }
            }
        }

        public bool IsWashSale
        {
            get { return _isWashSale; }
            set
            {
                if (_isWashSale != value)
                {
                    _isWashSale = value;
                    RaisePropertyChanged("IsWashSale");
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no change notice; within this class only the constructor and
        /// the QuantitySpecified setter write it.
        /// </summary>
        public bool IsValid { get; set; }

        public bool IsMarkToMarket
        {
            get { return _isMarkToMarket; }
            set
            {
                if (_isMarkToMarket != value)
                {
                    _isMarkToMarket = value;
                    RaisePropertyChanged("IsMarkToMarket");
                }
            }
        }

        /// <summary>
        /// Cached args for the derived Display strings and the unadjusted and foreign figures,
        /// built once and shared by all instances.
        /// </summary>
        private static readonly PropertyChangedEventArgs DisplayPercentUnrealizedGainLossPropertyChangedEventArg = new PropertyChangedEventArgs("DisplayPercentUnrealizedGainLoss");
        private static readonly PropertyChangedEventArgs DisplayPercentUnadjustedGainLossPropertyChangedEventArg = new PropertyChangedEventArgs("DisplayPercentUnadjustedGainLoss");
        private static readonly PropertyChangedEventArgs UnadjustedCostBasisPropertyChangedEventArg = new PropertyChangedEventArgs("UnadjustedCostBasis");
        private static readonly PropertyChangedEventArgs UnadjustedGainLossPropertyChangedEventArg = new PropertyChangedEventArgs("UnadjustedGainLoss");
        private static readonly PropertyChangedEventArgs PercentUnadjustedGainLossPropertyChangedEventArg = new PropertyChangedEventArgs("PercentUnadjustedGainLoss");
        private static readonly PropertyChangedEventArgs ForeignUnadjustedCostBasisPerSharePropertyChangedEventArg = new PropertyChangedEventArgs("ForeignUnadjustedCostBasisPerShare");
        private static readonly PropertyChangedEventArgs DisplayForeignPercentUnrealizedGainLossPropertyChangedEventArg = new PropertyChangedEventArgs("DisplayForeignPercentUnrealizedGainLoss");
        private static readonly PropertyChangedEventArgs DisplayForeignPercentUnadjustedGainLossPropertyChangedEventArg = new PropertyChangedEventArgs("DisplayForeignPercentUnadjustedGainLoss");
        private static readonly PropertyChangedEventArgs ForeignUnadjustedCostBasisPropertyChangedEventArg = new PropertyChangedEventArgs("ForeignUnadjustedCostBasis");
        private static readonly PropertyChangedEventArgs ForeignUnadjustedGainLossPropertyChangedEventArg = new PropertyChangedEventArgs("ForeignUnadjustedGainLoss");
        private static readonly PropertyChangedEventArgs ForeignPercentUnadjustedGainLossPropertyChangedEventArg = new PropertyChangedEventArgs("ForeignPercentUnadjustedGainLoss");
        #endregion

        /// <summary>
        /// Values the lot at market, then writes UnrealizedGainLoss (which announces its Display
        /// string) and PercentUnrealizedGainLoss. Codes E and M use the last price; O uses the bid
        /// or ask scaled by conversionRatio. Any other code leaves UnrealizedGainLoss as it was but
        /// still recomputes the percent from it.
        /// </summary>
        public void CalculateGainLoss(string securityCode, double lastPrice, double askPrice, double bidPrice, double conversionRatio, string positionTypeCode = "L")
        {
            var posValue = default(double?);
            // Calls Equals on the literal, so a null securityCode simply fails the comparison and
            // falls through without throwing.
            if ("E".Equals(securityCode) || "M".Equals(securityCode))
            {
                // For example, a last price of 12 with 100 available gives a position value of
                // 1200.
                posValue = lastPrice * QuantityAvailable;
            }
            else if ("O".Equals(securityCode))
            {
                // A negative quantity takes the ask price, otherwise the bid; a zero or negative
                // quote falls back to the last price.
                var bidAskPrice = QuantityAvailable < 0 ? askPrice : bidPrice;
                if (bidAskPrice <= 0)
                {
                    bidAskPrice = lastPrice;
                }
                // For example, a bid of 2.5 with 10 available and a ratio of 100 gives 2500.
                posValue = bidAskPrice * QuantityAvailable * conversionRatio;
            }
            if (posValue.HasValue)
            {
                // A short position (negative quantity) has a negative value, so the cost basis is
                // added: -1000 + 1200 = 200. A long position subtracts it: 1200 - 1000 = 200.
                UnrealizedGainLoss = QuantityAvailable < 0 ? posValue.Value + CostBasis : posValue.Value - CostBasis;
            }
            // With position type S and a positive quantity the sign is flipped, so a gain of 200
            // becomes -200.
            if (posValue.HasValue && "S".Equals(positionTypeCode) && QuantityAvailable > 0)
            {
                UnrealizedGainLoss = -UnrealizedGainLoss;
            }
            // Runs even when no position value was computed. The result is a percent of CostBasis:
            // 200 on 1000 gives 20. A CostBasis of 0 makes the double division give infinity, or
            // NaN when the gain is also 0, and that result is stored.
            PercentUnrealizedGainLoss = (UnrealizedGainLoss / CostBasis) * 100;
        }
    }
}
