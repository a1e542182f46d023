/*
 * Holds one account position as a bindable object: quantities, market values, cost basis,
 * gain/loss figures, instrument identity and status flags, each raising property-change
 * notifications through the ObservableObject base when set. Some values are computed rather than
 * stored. Quantity picks the intraday or closing quantity, MarketValue picks the most recent or
 * raw value depending on instrument type, AccountTypeCode converts the account type text, and
 * PositionTypeCode falls back to long or short by the sign of Quantity. Setters that feed a
 * computed property also raise that property's name, so bindings re-read it. Identity for Equals
 * and GetHashCode is the AccountType text joined to the Cusip. CopyTo pushes a fixed subset of
 * quantity and cost-basis state onto another instance through its setters.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using Tellevex.Kali.Common.PAL;
    using System;
    using System.ComponentModel;
    using Converters;

    /// <summary>
    /// Position.cs
    /// </summary>
    public class Position : ObservableObject
    {
        /// <summary>
        /// Shared by every instance and passed in one call from the AccountType setter, so that
        /// both AccountType and the derived AccountTypeCode are announced together whenever the
        /// text changes.
        /// </summary>
        private static PropertyChangedEventArgs[] _accountTypePropertyEventArgs = new PropertyChangedEventArgs[] { new PropertyChangedEventArgs("AccountType"), new PropertyChangedEventArgs("AccountTypeCode")};

        private decimal _closeQuantity;
        private decimal _intradayQuantity;
        private string _symbol;
        private string _cusip;
        private bool _isCore;
        private bool _hasIntradayActivity;
        private string _accountType;
        private string _currencyCode;
        private string _currencyName;
        private string _currencySymbol;
        private bool _basketIndicator;
        private decimal _positionCostBasis;
        private decimal _positionUnadjustedCostBasis;
        
        private decimal _usdCostBasis;
        private decimal _usdUnadjustedCostBasis;
        
        private decimal _averageCostPerShare;
        private decimal _usdCostPerShare;
        private decimal _houseRequirementPercentage;
        private bool _unpricedPositionIndicator;
        private bool _isFDICCorePosition;
        private double _conversionRatio;
        private AssetCategory _positionAssetCategory;
        private string _sedol;
        /// <summary>
        /// new bool() is false, the same as the field's default value.
        /// </summary>
        private bool _positionNIGO = new bool();
        private string _basisMethod = null;
        private string _quantityMatchCode = null;
        private CostBasisRecalcStatusCode _cbaIdStatusCode;
        /// <summary>
        /// Starts as NotApplicable from the constructor, while _cbaIdStatusCode keeps the enum's
        /// default value.
        /// </summary>
        private CostBasisRecalcStatusCode _tempCbaIdStatusCode;
        
        private decimal _rawMarketValue;
        private string _instrumentType;
        private decimal _mostRecentValue;
        private decimal _closeValue;
        private decimal _factorAmount;
        private decimal _faceAmount;
        private double _mostRecentPrice;
        private string _instrumentName;
        private bool _isQuotable;
        /// <summary>
        /// The gain/loss fields are nullable so that "no figure" stays distinct from zero; the
        /// lifted != in their setters treats null to 0 as a change and raises the event.
        /// </summary>
        private double? _gainLoss;
        private double? _unadjustedGainLoss;
        private double? _gainLossPercentage;
        private double? _unadjustedGainLossPercentage;
        private string _assetId;
        private string _positionTypeCode;
        private bool _isHTBPosition;
        private HardToBorrow _hardToBorrow;
        
        /// <summary>
        /// AccountType and Cusip start as empty strings rather than null, so Equals joins two real
        /// strings and GetHashCode takes the string-hash branch from construction on.
        /// </summary>
        public Position()
        {
            PositionAssetCategory = AssetCategory.AssetCategoryUnKnown;
            this.Cusip = string.Empty;
            this.AccountType = string.Empty;
            this.TempCBAIdStatusCode = CostBasisRecalcStatusCode.NotApplicable;
        }

        /// <summary>
        /// Not stored; read live on every get. For example, HasIntradayActivity true with
        /// IntradayQuantity 150 and CloseQuantity 100 gives 150, and with the flag false gives 100.
        /// The setters of CloseQuantity, IntradayQuantity and ConversionRatio raise "Quantity" so
        /// bound views refresh.
        /// </summary>
        public decimal Quantity
        {
            get { return HasIntradayActivity ? IntradayQuantity : CloseQuantity; }
        }

        public decimal CloseQuantity
        {
            get
            {
                return _closeQuantity;
            }
            set
            {
                // No equality check here, so every assignment raises both events even when the
                // value is unchanged.
                _closeQuantity = value;
                RaisePropertyChanged("CloseQuantity");
                RaisePropertyChanged("Quantity");
            }
        }

        public decimal IntradayQuantity
        {
            get
            {
                return _intradayQuantity;
            }
            set
            {
                _intradayQuantity = value;
                RaisePropertyChanged("IntradayQuantity");
                RaisePropertyChanged("Quantity");
            }
        }

        /// <summary>
        /// Chooses MostRecentValue only when IsFixedIncome is true; a null result (blank
        /// InstrumentType) or false falls through to RawMarketValue. For example, InstrumentType
        /// "5" returns MostRecentValue, "A" or "" returns RawMarketValue.
        /// </summary>
        public decimal MarketValue
        {
            get { return IsFixedIncome.HasValue && IsFixedIncome.Value ? MostRecentValue : RawMarketValue; }
            
        }

        public decimal RawMarketValue
        {
            get
            {
                return _rawMarketValue;
            }
            set
            {
                // Decimal comparison is by numeric value, so assigning 1.00m over 1.0m is treated
                // as no change and raises nothing; otherwise both RawMarketValue and the dependent
                // MarketValue are raised.
                if (_rawMarketValue != value)
                {
                    _rawMarketValue = value;
                    RaisePropertyChanged("RawMarketValue");
                    RaisePropertyChanged("MarketValue");
                }
            }
        }

        public decimal MostRecentValue
        {
            get
            {
                return _mostRecentValue;
            }
            set
            {
                // Same change guard as RawMarketValue; MarketValue is raised too because it
                // returns this value for fixed-income instruments.
                if (_mostRecentValue != value)
                {
                    _mostRecentValue = value;
                    RaisePropertyChanged("MostRecentValue");
                    RaisePropertyChanged("MarketValue");
                }
            }
        }

        public decimal CloseValue
        {
            get
            {
                return _closeValue;
            }
            set
            {
                if (_closeValue != value)
                {
                    _closeValue = value;
                    RaisePropertyChanged("CloseValue");
                }
            }
        }

        public string Symbol
        {
            get { return _symbol; }
            set
            {
                if (_symbol != value)
                {
                    _symbol = value;
                    RaisePropertyChanged("Symbol");
                }
            }
        }

        public string Cusip
        {
            get { return _cusip; }
            set
            {
                if (_cusip != value)
                {
                    _cusip = value;
                    RaisePropertyChanged("Cusip");
                }
            }
        }

        public string InstrumentType
        {
            get
            {
                return _instrumentType;
            }
            set
            {
                if (_instrumentType != value)
                {
                    _instrumentType = value;
                    RaisePropertyChanged("InstrumentType");
                }
            }
        }

        public string InstrumentName
        {
            get
            {
                return _instrumentName;
            }
            set
            {
                if (_instrumentName != value)
                {
                    _instrumentName = value;
                    RaisePropertyChanged("InstrumentName");
                }
            }
        }

        /// <summary>
        /// Three-way result: null when InstrumentType is null, empty or whitespace, true for the
        /// exact codes "5", "6", "7" or "C", false for anything else. The comparison is exact and
        /// case-sensitive, so "c" or " 5" yields false.
        /// </summary>
        public bool? IsFixedIncome
        {
            get
            {
                return String.IsNullOrWhiteSpace(InstrumentType)
                    ? (bool?)null
                    : "5" == InstrumentType ||
                    "6" == InstrumentType ||
                    "7" == InstrumentType ||
                    "C" == InstrumentType;
            }
        }

        public bool IsCore
        {
            get { return _isCore; }
            set
            {
                _isCore = value;
                RaisePropertyChanged("IsCore");
            }
        }

        public bool HasIntradayActivity
        {
            get { return _hasIntradayActivity; }
            set
            {
                _hasIntradayActivity = value;
                RaisePropertyChanged("HasIntradayActivity");
            }
        }

        /// <summary>Gets or sets account type</summary>
        /// <remarks>This is account type text value</remarks>
        public string AccountType
        {
            get { return _accountType; }
            
            // No change check; every assignment raises both AccountType and AccountTypeCode via
            // the shared array.
            set 
            {
                _accountType = value;
                RaisePropertyChanged(_accountTypePropertyEventArgs);
            }
        }

        /// <summary>Gets account type code</summary>
        /// <remarks>This is converted from account type text value to code</remarks>
        public int AccountTypeCode
        {
            // Converted from the current text on each read rather than cached, so it always
            // matches AccountType.
            get { return AccountTypeConverter.FromText(_accountType); }
        }

        public string CurrencyCode
        {
            get { return _currencyCode; }
            set
            {
                _currencyCode = value;
                RaisePropertyChanged("CurrencyCode");
            }
        }

        public string CurrencyName
        {
            get { return _currencyName; }
            set
            {
                _currencyName = value;
                RaisePropertyChanged("CurrencyName");
            }
        }

        public string CurrencySymbol
        {
            get
            {
                return _currencySymbol;
            }
            set
            {
                _currencySymbol = value;
                RaisePropertyChanged("CurrencySymbol");
            }
        }

        public bool BasketIndicator
        {
            get { return _basketIndicator; }
            set
            {
                _basketIndicator = value;
                RaisePropertyChanged("BasketIndicator");
            }
        }

        public decimal PositionCostBasis
        {
            get { return _positionCostBasis; }
            set
            {
                _positionCostBasis = value;
                RaisePropertyChanged("PositionCostBasis");
            }
        }

        /// <summary>
        /// PositionCostBasis as Adjusted Cost Basis
        /// </summary>
        public decimal PositionUnadjustedCostBasis
        {
            get { return _positionUnadjustedCostBasis; }
            set
            {
                _positionUnadjustedCostBasis = value;
                // Uses a cached static event-args instance instead of building one from a string
                // on each set.
                RaisePropertyChanged(PositionUnadjustedCostBasisPropertyChangedEventArg);
            }
        }
        
        public decimal USDCostBasis
        {
            get { return _usdCostBasis; }
            set
            {
                _usdCostBasis = value;
                RaisePropertyChanged("USDCostBasis");
            }
        }

        /// <summary>
        /// USDCostBasis as Adjusted Cost Basis
        /// </summary>
        public decimal USDUnadjustedCostBasis
        {
            get { return _usdUnadjustedCostBasis; }
            set
            {
                _usdUnadjustedCostBasis = value;
                RaisePropertyChanged(USDUnadjustedCostBasisPropertyChangedEventArg);
            }
        }

        public decimal AverageCostPerShare
        {
            get { return _averageCostPerShare; }
            set
            {
                _averageCostPerShare = value;
                RaisePropertyChanged("AverageCostPerShare");
            }
        }

        public decimal USDCostPerShare
        {
            get { return _usdCostPerShare; }
            set
            {
                _usdCostPerShare = value;
                RaisePropertyChanged("USDCostPerShare");
            }
        }

        public decimal HouseRequirementPercentage
        {
            get { return _houseRequirementPercentage; }
            set
            {
                _houseRequirementPercentage = value;
                RaisePropertyChanged("HouseRequirementPercentage");
            }
        }

        public bool UnpricedPositionIndicator
        {
            get
            {
                return _unpricedPositionIndicator;
            }
            set
            {
                _unpricedPositionIndicator = value;
                RaisePropertyChanged("UnpricedPositionIndicator");
            }
        }

        /// <summary>
        /// True when either IsCore or IsFDICCorePosition is true.
        /// </summary>
        public bool IsCorePosition
        {
            get { return this.IsCore || this.IsFDICCorePosition; }
       
            // The setter writes only IsCore, so setting false while IsFDICCorePosition is true
            // still leaves this getter returning true.
            set 
            { 
                IsCore = value;
                RaisePropertyChanged("IsCorePosition"); 
            }
        }

        public bool IsFDICCorePosition
        {
            get
            {
                return _isFDICCorePosition;
            }

            set
            {
                _isFDICCorePosition = value;
                RaisePropertyChanged("IsFDICCorePosition");
            }
        }

        public double ConversionRatio
        {
            get
            {
                return _conversionRatio;
            }

            set
            {
                _conversionRatio = value;
                RaisePropertyChanged("ConversionRatio");
                RaisePropertyChanged("Quantity");
            }
        }

        public AssetCategory PositionAssetCategory
        {
            get { return _positionAssetCategory; }
            set 
            { 
                _positionAssetCategory = value;
                RaisePropertyChanged("PositionAssetCategory"); 
            }
        }

        public string SEDOL
        {
            get
            {
                return _sedol;
            }

            set
            {
                _sedol = value;
                RaisePropertyChanged("SEDOL");
            }
        }

        public bool PositionNIGO
        {
            get { return _positionNIGO; }
            set
            {
                // Guarded like most later setters: assigning the current value raises no event.
                if (_positionNIGO != value)
                {  
                    _positionNIGO = value;
                    RaisePropertyChanged("PositionNIGO");
                }
            }
        }

        public string BasisMethod
        {
            get { return _basisMethod; }
            set
            {
                if (_basisMethod != value)
                {
                    _basisMethod = value;
                    RaisePropertyChanged("BasisMethod");

                }
            }
        }

        public string QuantityMatchCode
        {
            get { return _quantityMatchCode; }
            set
            {
                if (_quantityMatchCode != value)
                {
                    _quantityMatchCode = value;
                    RaisePropertyChanged("QuantityMatchCode");
                }
            }
        }

        public CostBasisRecalcStatusCode CBAIdStatusCode
        {
            get { return _cbaIdStatusCode; }
            set
            {
                if (_cbaIdStatusCode != value)
                {
                    _cbaIdStatusCode = value;
                    RaisePropertyChanged("CBAIdStatusCode");
                }
            }
        }

        public CostBasisRecalcStatusCode TempCBAIdStatusCode
        {
            get { return _tempCbaIdStatusCode; }
            set
            {
                if (_tempCbaIdStatusCode != value)
                {
                    _tempCbaIdStatusCode = value;
                    RaisePropertyChanged("TempCBAIdStatusCode");
                }
            }
        }

        public decimal FactorAmount
        {
            get { return _factorAmount; }
            set
            {
                if (_factorAmount != value)
                {
                    _factorAmount = value;
                    RaisePropertyChanged("FactorAmount");
                }
            }
        }

        public decimal FaceAmount
        {
            get { return _faceAmount; }
            set
            {
                if (_faceAmount != value)
                {
                    _faceAmount = value;
                    RaisePropertyChanged("FaceAmount");
                }
            }
        }

        public double MostRecentPrice
        {
            get { return _mostRecentPrice; }
            set
            {
                // Exact double comparison; because NaN never equals itself, assigning NaN over NaN
                // still counts as a change and raises the event.
                if (_mostRecentPrice != value)
                {
                    _mostRecentPrice = value;
                    RaisePropertyChanged("MostRecentPrice");
                }
            }
        }

        public bool IsQuotable
        {
            get { return _isQuotable; }
            set
            {
                if (_isQuotable != value)
                {
                    _isQuotable = value;
                    RaisePropertyChanged("IsQuotable");
                }
            }
        }

        /// <summary>
        /// Adjusted gain lost
        /// </summary>
        public double? GainLoss
        {
            get
            {
                return _gainLoss;
            }
            set
            {
                // Lifted comparison on double?: null to null counts as no change, and null to a
                // number or the reverse counts as a change.
                if (_gainLoss != value)
                {
                    _gainLoss = value;
                    RaisePropertyChanged("GainLoss");
                }
            }
        }

        /// <summary>
        /// Adjusted gain lost percentage
        /// </summary>
        public double? GainLossPercentage
        {
            get
            {
                return _gainLossPercentage;
            }
            set
            {
                if (_gainLossPercentage != value)
                {
                    _gainLossPercentage = value;
                    RaisePropertyChanged("GainLossPercentage");
                }
            }
        }
       
        /// <summary>
        /// Unadjusted gain lost
        /// </summary>
        public double? UnadjustedGainLoss
        {
            get
            {
                return _unadjustedGainLoss;
            }
            set
            {
                if (_unadjustedGainLoss != value)
                {
                    _unadjustedGainLoss = value;
                    RaisePropertyChanged(UnadjustedGainLossPropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Unadjusted gain lost percentage
        /// </summary>
        public double? UnadjustedGainLossPercentage
        {
            get
            {
                return _unadjustedGainLossPercentage;
            }
            set
            {
                if (_unadjustedGainLossPercentage != value)
                {
                    _unadjustedGainLossPercentage = value;
                    RaisePropertyChanged(UnadjustedGainLossPercentagePropertyChangedEventArg);
                }
            }
        }

        public string AssetId 
        { 
            get 
            { 
                return _assetId; 
            }
            set 
            {
                if (_assetId != value)
                {
                    _assetId = value;
                    RaisePropertyChanged("AssetId");
                }
            }
        }

        public string PositionTypeCode
        {
            get
            {
                // A stored non-empty code always wins; assigning null or "" brings back the
                // derived value.
                if (!String.IsNullOrEmpty(_positionTypeCode))
                    return _positionTypeCode;

                // Derived from the sign of Quantity: 0 or 250 gives "L", -50 gives "S".
                return Quantity >= 0 ? "L" : "S";
            }
            set
            {
                if (_positionTypeCode != value)
                {
                    _positionTypeCode = value;
                    RaisePropertyChanged("PositionTypeCode");
                }
            }
        }

        /// <summary>
        /// These auto-properties raise no change notifications, unlike the properties above.
        /// </summary>
        public bool AccountTASConverted { get; set; }

        public DateTime? LatestQuantityUpdateTimestamp { get; set; }

        public DateTime? LatestCostBasisUpdateTimestamp { get; set; }

        public DateTime? LatestInpiTimestamp { get; set; }

        public bool IsHTBPosition
        {
            get
            {
                return _isHTBPosition;
            }
            set
            {
                if (_isHTBPosition != value)
                {
                    _isHTBPosition = value;
                    // Raised with a cached static event-args instance declared at the end of the
                    // class.
                    RaisePropertyChanged(IsHTBPositionChangedEventArgs);
                }
            }
        }

        public HardToBorrow HardToBorrow
        {
            get
            {
                return _hardToBorrow;
            }
            set
            {
                if (_hardToBorrow != value)
                {
                    _hardToBorrow = value;
                    RaisePropertyChanged(HardToBorrowChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Cached event-args instances shared by all Position objects; the last four are readonly.
        /// </summary>
        private static PropertyChangedEventArgs IsHTBPositionChangedEventArgs = new PropertyChangedEventArgs("IsHTBPosition");

        private static PropertyChangedEventArgs HardToBorrowChangedEventArgs = new PropertyChangedEventArgs("HardToBorrow");

        private static readonly PropertyChangedEventArgs UnadjustedGainLossPropertyChangedEventArg = new PropertyChangedEventArgs("UnadjustedGainLoss");
        private static readonly PropertyChangedEventArgs UnadjustedGainLossPercentagePropertyChangedEventArg = new PropertyChangedEventArgs("UnadjustedGainLossPercentage");
        private static readonly PropertyChangedEventArgs USDUnadjustedCostBasisPropertyChangedEventArg = new PropertyChangedEventArgs("USDUnadjustedCostBasis");
        private static readonly PropertyChangedEventArgs PositionUnadjustedCostBasisPropertyChangedEventArg = new PropertyChangedEventArgs("PositionUnadjustedCostBasis");
        
        /// <summary>
        /// Two positions are equal when the joined AccountType + Cusip strings match; string
        /// concatenation treats a null part as empty. Null or any non-Position argument is handed
        /// to base.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Position)
            {
                Position otherPosition = obj as Position;
                // Keep this key in step with GetHashCode: both depend on the same joined string.
                return String.Equals(this.AccountType + this.Cusip, otherPosition.AccountType + otherPosition.Cusip);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        /// <summary>
        /// Uses the hash of the same joined string as Equals when both parts are non-null, and
        /// base.GetHashCode otherwise. The key depends on mutable properties, so changing
        /// AccountType or Cusip while the object sits in a hash-based collection leaves it filed
        /// under its old hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.AccountType == null || this.Cusip == null)
            {
                return base.GetHashCode();
            }
            else
            {
                //http://stackoverflow.com/questions/263400/c-what-is-the-best-algorithm-for-an-overridden-system-object-gethashcode
                return (this.AccountType + this.Cusip).GetHashCode();
            }
        }

        /// <summary>
        /// Copies timestamps, average cost, cost-basis status, intraday flag and quantities, cost
        /// basis, NIGO flag and match code onto the target. Identity, prices, values and gain/loss
        /// on the target are left untouched. Each assignment goes through the target's setters, so
        /// the target raises its own change events (the unguarded ones even when equal). A null
        /// target throws NullReferenceException on the first line.
        /// </summary>
        public void CopyTo(Position positionToCopyTo)
        {
            positionToCopyTo.LatestCostBasisUpdateTimestamp = LatestCostBasisUpdateTimestamp;
            positionToCopyTo.LatestQuantityUpdateTimestamp = LatestQuantityUpdateTimestamp;
            positionToCopyTo.AverageCostPerShare = AverageCostPerShare;
            positionToCopyTo.CBAIdStatusCode = CBAIdStatusCode;
            // The flag is copied before the two quantities; the target's Quantity reads from these
            // fields, so its final value is correct once CloseQuantity is set last.
            positionToCopyTo.HasIntradayActivity = HasIntradayActivity;
            positionToCopyTo.IntradayQuantity = IntradayQuantity;
            positionToCopyTo.PositionCostBasis = PositionCostBasis;
            positionToCopyTo.PositionNIGO = PositionNIGO;
            positionToCopyTo.QuantityMatchCode = QuantityMatchCode;
            positionToCopyTo.CloseQuantity = CloseQuantity;
        }
    }
}
