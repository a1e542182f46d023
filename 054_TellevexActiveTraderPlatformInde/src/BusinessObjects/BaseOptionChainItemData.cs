/*
 * Represents one row of an option chain grid as bindable string properties, formatted from the
 * quote of the row's first option leg and refreshed through property-change notifications. Legs
 * arrive through PopulateOptionLegs, which copies known quotes onto incoming legs and hands each
 * one to AddLeg. The first leg AddLeg accepts becomes the source of PrimaryQuote, and changes on
 * that quote are forwarded by OptionQuote_OnPropertyChanged as Primary* notifications. When that
 * leg later receives a new quote, OptionLeg_OnPropertyChanged moves the subscription to it, and
 * ClearQuoteEventHandlers undoes these subscriptions. Secondary* members, the second side and the
 * secondary hooks return fixed results or do nothing here, and are virtual for subclasses.
 * Filters, in-the-money state and histogram maximums are kept in fields and announced to bindings
 * when they change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// This class represents a row in the option chain data grid for single-leg option chains.
    /// </summary>
    public abstract class BaseOptionChainItemData : ObservableObject, IDisposable
    {
        /// <summary>
        /// Separator placed after every strike when StrikePrice joins the strikes of several legs.
        /// </summary>
        private const string _delimiter = " / ";

        /// <summary>
        /// Each argument object is built once for the class and reused for every notification, so
        /// raising a change allocates nothing; each string must match the property it announces or
        /// bound cells will not refresh.
        /// </summary>
        protected static PropertyChangedEventArgs PrimaryLastPricePropertyEventArgs = new PropertyChangedEventArgs("PrimaryLastPrice");
        protected static PropertyChangedEventArgs PrimaryPercentChangePropertyEventArgs = new PropertyChangedEventArgs("PrimaryPercentChange");
        protected static PropertyChangedEventArgs PrimaryBidPricePropertyEventArgs = new PropertyChangedEventArgs("PrimaryBidPrice");
        protected static PropertyChangedEventArgs PrimaryAskPricePropertyEventArgs = new PropertyChangedEventArgs("PrimaryAskPrice");
        protected static PropertyChangedEventArgs PrimaryVolumePropertyEventArgs = new PropertyChangedEventArgs("PrimaryVolume");
        protected static PropertyChangedEventArgs PrimaryOpenInterestPropertyEventArgs = new PropertyChangedEventArgs("PrimaryOpenInterest");
        protected static PropertyChangedEventArgs PrimaryQuotePropertyEventArgs = new PropertyChangedEventArgs("PrimaryQuote");
        protected static PropertyChangedEventArgs PrimaryChangePropertyEventArgs = new PropertyChangedEventArgs("PrimaryChange");
        protected static PropertyChangedEventArgs PrimaryBidSizePropertyEventArgs = new PropertyChangedEventArgs("PrimaryBidSize");
        protected static PropertyChangedEventArgs PrimaryAskSizePropertyEventArgs = new PropertyChangedEventArgs("PrimaryAskSize");
        protected static PropertyChangedEventArgs PrimaryOpenPricePropertyEventArgs = new PropertyChangedEventArgs("PrimaryOpenPrice");
        protected static PropertyChangedEventArgs PrimaryDayHighPricePropertyEventArgs = new PropertyChangedEventArgs("PrimaryDayHighPrice");
        protected static PropertyChangedEventArgs PrimaryDayLowPricePropertyEventArgs = new PropertyChangedEventArgs("PrimaryDayLowPrice");
        protected static PropertyChangedEventArgs PrimaryContractLowPricePropertyEventArgs = new PropertyChangedEventArgs("PrimaryContractLowPrice");
        protected static PropertyChangedEventArgs PrimaryContractHighPricePropertyEventArgs = new PropertyChangedEventArgs("PrimaryContractHighPrice");
        protected static PropertyChangedEventArgs PrimaryDeltaPropertyEventArgs = new PropertyChangedEventArgs("PrimaryDelta");
        protected static PropertyChangedEventArgs PrimaryGammaPropertyEventArgs = new PropertyChangedEventArgs("PrimaryGamma");
        protected static PropertyChangedEventArgs PrimaryVegaPropertyEventArgs = new PropertyChangedEventArgs("PrimaryVega");
        protected static PropertyChangedEventArgs PrimaryThetaPropertyEventArgs = new PropertyChangedEventArgs("PrimaryTheta");
        protected static PropertyChangedEventArgs PrimaryRhoPropertyEventArgs = new PropertyChangedEventArgs("PrimaryRho");
        protected static PropertyChangedEventArgs PrimaryIVBidPropertyEventArgs = new PropertyChangedEventArgs("PrimaryIVBid");
        protected static PropertyChangedEventArgs PrimaryIVAskPropertyEventArgs = new PropertyChangedEventArgs("PrimaryIVAsk");
        protected static PropertyChangedEventArgs PrimaryIVMidPropertyEventArgs = new PropertyChangedEventArgs("PrimaryIVMid");
        protected static PropertyChangedEventArgs PrimaryIntrinsicValuePropertyEventArgs = new PropertyChangedEventArgs("PrimaryIntrinsicValue");
        protected static PropertyChangedEventArgs PrimaryTimeValuePropertyEventArgs = new PropertyChangedEventArgs("PrimaryTimeValue");
        /// <summary>
        /// The Secondary* arguments name properties that the base class only stubs; they are raised
        /// together when SecondaryQuote is replaced.
        /// </summary>
        protected static PropertyChangedEventArgs SecondaryLastPricePropertyEventArgs = new PropertyChangedEventArgs("SecondaryLastPrice");
        protected static PropertyChangedEventArgs SecondaryPercentChangePropertyEventArgs = new PropertyChangedEventArgs("SecondaryPercentChange");
        protected static PropertyChangedEventArgs SecondaryBidPricePropertyEventArgs = new PropertyChangedEventArgs("SecondaryBidPrice");
        protected static PropertyChangedEventArgs SecondaryAskPricePropertyEventArgs = new PropertyChangedEventArgs("SecondaryAskPrice");
        protected static PropertyChangedEventArgs SecondaryVolumePropertyEventArgs = new PropertyChangedEventArgs("SecondaryVolume");
        protected static PropertyChangedEventArgs SecondaryOpenInterestPropertyEventArgs = new PropertyChangedEventArgs("SecondaryOpenInterest");
        protected static PropertyChangedEventArgs SecondaryQuotePropertyEventArgs = new PropertyChangedEventArgs("SecondaryQuote");
        protected static PropertyChangedEventArgs SecondaryChangePropertyEventArgs = new PropertyChangedEventArgs("SecondaryChange");
        protected static PropertyChangedEventArgs SecondaryBidSizePropertyEventArgs = new PropertyChangedEventArgs("SecondaryBidSize");
        protected static PropertyChangedEventArgs SecondaryAskSizePropertyEventArgs = new PropertyChangedEventArgs("SecondaryAskSize");
        protected static PropertyChangedEventArgs SecondaryOpenPricePropertyEventArgs = new PropertyChangedEventArgs("SecondaryOpenPrice");
        protected static PropertyChangedEventArgs SecondaryDayHighPricePropertyEventArgs = new PropertyChangedEventArgs("SecondaryDayHighPrice");
        protected static PropertyChangedEventArgs SecondaryDayLowPricePropertyEventArgs = new PropertyChangedEventArgs("SecondaryDayLowPrice");
        protected static PropertyChangedEventArgs SecondaryContractLowPricePropertyEventArgs = new PropertyChangedEventArgs("SecondaryContractLowPrice");
        protected static PropertyChangedEventArgs SecondaryContractHighPricePropertyEventArgs = new PropertyChangedEventArgs("SecondaryContractHighPrice");
        protected static PropertyChangedEventArgs SecondaryDeltaPropertyEventArgs = new PropertyChangedEventArgs("SecondaryDelta");
        protected static PropertyChangedEventArgs SecondaryGammaPropertyEventArgs = new PropertyChangedEventArgs("SecondaryGamma");
        protected static PropertyChangedEventArgs SecondaryVegaPropertyEventArgs = new PropertyChangedEventArgs("SecondaryVega");
        protected static PropertyChangedEventArgs SecondaryThetaPropertyEventArgs = new PropertyChangedEventArgs("SecondaryTheta");
        protected static PropertyChangedEventArgs SecondaryRhoPropertyEventArgs = new PropertyChangedEventArgs("SecondaryRho");
        protected static PropertyChangedEventArgs SecondaryIVBidPropertyEventArgs = new PropertyChangedEventArgs("SecondaryIVBid");
        protected static PropertyChangedEventArgs SecondaryIVAskPropertyEventArgs = new PropertyChangedEventArgs("SecondaryIVAsk");
        protected static PropertyChangedEventArgs SecondaryIVMidPropertyEventArgs = new PropertyChangedEventArgs("SecondaryIVMid");
        protected static PropertyChangedEventArgs SecondaryIntrinsicValuePropertyEventArgs = new PropertyChangedEventArgs("SecondaryIntrinsicValue");
        protected static PropertyChangedEventArgs SecondaryTimeValuePropertyEventArgs = new PropertyChangedEventArgs("SecondaryTimeValue");

        /// <summary>
        /// For example 1234.5 is shown as 1,234.50 under a culture that groups with commas and uses
        /// a period for decimals.
        /// </summary>
        protected const string NUMFORM_CS_2DP = "#,0.00";               // Commodity Style Formatting Two Decimal Points
        protected const string NUMFORM_CS_4DP = "#,0.0000";             // Commodity Style Formatting Four Decimal Points
        /// <summary>
        /// Keeps at least two and at most four decimals: 1.2 becomes 1.20 and 1.23456 becomes
        /// 1.2346.
        /// </summary>
        protected const string NUMFORM_CS_2_4DP = "#,0.00##";           // Commodity Style Formatting Between Two and Four Decimal Points
        /// <summary>
        /// The standard percent format multiplies by 100 and adds the culture's percent symbol, so
        /// an implied volatility of 0.25 shows as 25.00 with that symbol at the default two
        /// decimals.
        /// </summary>
        protected const string NUMFORM_PC = "p";                        // Percent Formatting

        /// <summary>
        /// Every property whose getter reads PrimaryQuote, raised together when PrimaryQuote is
        /// replaced; a new Primary* property must be added here or its cell keeps the old quote's
        /// value until its own field changes.
        /// </summary>
        private static PropertyChangedEventArgs[] _primaryQuoteDependentPropertyEventArgs = 
        { 
            PrimaryLastPricePropertyEventArgs,
            PrimaryPercentChangePropertyEventArgs,
            PrimaryBidPricePropertyEventArgs,
            PrimaryAskPricePropertyEventArgs,
            PrimaryVolumePropertyEventArgs,
            PrimaryOpenInterestPropertyEventArgs,
            PrimaryQuotePropertyEventArgs,
            PrimaryChangePropertyEventArgs,
            PrimaryBidSizePropertyEventArgs,
            PrimaryAskSizePropertyEventArgs,
            PrimaryOpenPricePropertyEventArgs,
            PrimaryDayHighPricePropertyEventArgs,
            PrimaryDayLowPricePropertyEventArgs,
            PrimaryContractLowPricePropertyEventArgs,
            PrimaryContractHighPricePropertyEventArgs,
            PrimaryDeltaPropertyEventArgs,
            PrimaryGammaPropertyEventArgs,
            PrimaryVegaPropertyEventArgs,
            PrimaryThetaPropertyEventArgs,
            PrimaryRhoPropertyEventArgs,
            PrimaryIVBidPropertyEventArgs,
            PrimaryIVAskPropertyEventArgs,
            PrimaryIVMidPropertyEventArgs,
            PrimaryIntrinsicValuePropertyEventArgs,
            PrimaryTimeValuePropertyEventArgs
        };

        /// <summary>
        /// Counterpart of the primary list, raised together when SecondaryQuote is replaced.
        /// </summary>
        private static PropertyChangedEventArgs[] _secondaryQuoteDependantPropertyEventArgs = 
        { 
            SecondaryLastPricePropertyEventArgs,
            SecondaryPercentChangePropertyEventArgs,
            SecondaryBidPricePropertyEventArgs,
            SecondaryAskPricePropertyEventArgs,
            SecondaryVolumePropertyEventArgs,
            SecondaryOpenInterestPropertyEventArgs,
            SecondaryQuotePropertyEventArgs,
            SecondaryChangePropertyEventArgs,
            SecondaryBidSizePropertyEventArgs,
            SecondaryAskSizePropertyEventArgs,
            SecondaryOpenPricePropertyEventArgs,
            SecondaryDayHighPricePropertyEventArgs,
            SecondaryDayLowPricePropertyEventArgs,
            SecondaryContractLowPricePropertyEventArgs,
            SecondaryContractHighPricePropertyEventArgs,
            SecondaryDeltaPropertyEventArgs,
            SecondaryGammaPropertyEventArgs,
            SecondaryVegaPropertyEventArgs,
            SecondaryThetaPropertyEventArgs,
            SecondaryRhoPropertyEventArgs,
            SecondaryIVBidPropertyEventArgs,
            SecondaryIVAskPropertyEventArgs,
            SecondaryIVMidPropertyEventArgs,
            SecondaryIntrinsicValuePropertyEventArgs,
            SecondaryTimeValuePropertyEventArgs
        };

        /// <summary>
        /// Set by Dispose(bool) after its check.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Rows start expanded; IsExpanded raises a change only when the value actually flips.
        /// </summary>
        private bool _isExpanded = true;
        /// <summary>
        /// Largest volume among the rows of the same expiration, supplied from outside through
        /// MaxVolWithinExp; it is the divisor of VolumePercentage and stays 0 until set, which
        /// makes the percentage 0.0.
        /// </summary>
        private long _maxVolWithinExp;
        /// <summary>
        /// Divisor for OpenIntPercentage, set through MaxOpenIntWithinExp; 0 until set, which makes
        /// the percentage 0.0.
        /// </summary>
        private int _maxOpenIntWithinExp;
        private bool _inTheMoney;
        /// <summary>
        /// Null means the filter is off; CalculateIsOptionFiltered applies only a filter that has a
        /// value.
        /// </summary>
        private int? _volumeFilter;
        private int? _openInterestFilter;

        /// <summary>
        /// Backing fields for the leg quotes. The setters only detach the old quote's handler, so
        /// whoever assigns a new quote must attach OptionQuote_OnPropertyChanged itself, as AddLeg
        /// and OptionLeg_OnPropertyChanged do.
        /// </summary>
        private Quote _primaryQuote;
        private Quote _secondaryQuote;

        /// <summary>
        /// CurrentStrategy is stored first. The side is a call side for every strategy except
        /// PutsOnly, so a CallsAndPuts row gets its call side here.
        /// </summary>
        public BaseOptionChainItemData(OptionStrategy currentStrategy, Quote underlyingQuote)
        {
            CurrentStrategy = currentStrategy;

            OptionSide = new OptionChainItemSideData(currentStrategy != OptionStrategy.PutsOnly, underlyingQuote);
        }

        #region Properties

        /// <summary>
        /// Filled by composition through the Import attribute, not by the constructor, so it is
        /// unset on an instance that was never composed.
        /// </summary>
        [Import]
        public ILog Logger { get; set; }

        /// <summary>
        /// Taken from the first leg; with no side or no legs it is default(DateTime), the minimum
        /// date value.
        /// </summary>
        public virtual DateTime ExpirationDate
        {
            get
            {
                DateTime expirationDate = default(DateTime);
                if ((OptionSide != null) && OptionSide.Legs.Count >= 1)
                {
                    expirationDate = OptionSide.Legs[0].ExpirationDate;
                }

                return expirationDate;
            }
        }

        public OptionChainItemSideData OptionSide { get; protected set; }

        /// <summary>
        /// Base rows have a single side, so this is always null and assignments are ignored;
        /// subclasses may override it.
        /// </summary>
        public virtual OptionChainItemSideData OptionSecondSide
        {
            get
            {
                return null;
            }
            protected set
            {
            }
        }

        /// <summary>
        /// Always null here, and the setter discards the value.
        /// </summary>
        public virtual OptionLeg FirstLegSecondSide
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
        
        /// <summary>
        /// Independent of the leg quotes; SecurityData reads its Security.
        /// </summary>
        public Quote QuoteData { get; set; }

        public virtual Security SecurityData
        {
            get
            {
                // A row with no QuoteData binds SecurityData to null.
                return QuoteData == null ? null : QuoteData.Security;
            }
        }

        /// <summary>
        /// Type of strategy (CallsOnly, PutsOnly, CallsAndPuts)
        /// </summary>
        public OptionStrategy CurrentStrategy { get; set; }

        /// <summary>
        /// First leg in the side of a single leg option chain 
        /// </summary>
        public OptionLeg FirstLeg
        {
            get
            {
                // Null when the side has no legs yet. OptionSide is created in the constructor, so
                // it is set here unless a subclass replaces it through the protected setter.
                return (OptionSide.Legs.Count > 0) ? OptionSide.Legs[0] : null;
            }
            set
            {
                // Replaces the whole leg list with a new one holding only this value. Unlike
                // AddLeg it neither checks the call or put side nor moves PrimaryQuote or attaches
                // any handler, so the Primary* cells keep reading the earlier quote until
                // PrimaryQuote is set.
                OptionSide.Legs = new List<OptionLeg>();
                OptionSide.Legs.Add(value);
                // Only FirstLeg is announced; StrikePrice, the Root-based texts and the
                // percentages that read the first leg raise no change from this setter.
                this.RaisePropertyChanged("FirstLeg");
            }
        }

        /// <summary>
        /// Gets strike prices for all options in legs
        /// Used for option chains that may support multiple (two + four-leg) legs/strike prices
        /// </summary>
        public virtual string StrikePrice
        {
            get
            {
                // Each strike is followed by the delimiter, so legs with strikes 45 and 50 build
                // "45 / 50 / " before the string is passed to RemoveTrailingDelimiter with that
                // same delimiter; a side with no legs builds an empty string.
                StringBuilder sb = new StringBuilder();
                foreach (var leg in OptionSide.Legs)
                {
                    sb.Append(leg.Strike);
                    sb.Append(_delimiter);
                }

                return sb.ToString().RemoveTrailingDelimiter(_delimiter);
            }
        }

        public double StrikePriceSortField
        {
            get
            {
                // Rows that are not chain data sort as -1, ahead of any strike above -1 in an
                // ascending sort; chain rows use the first leg's strike.
                if (!IsOptionChainData)
                {
                    return -1;
                }

                return FirstLeg.Strike;
            }
        }

        /// <summary>
        /// FirstLeg contract multiplier property.
        /// </summary>
        public string ContractMultiplier
        {
            get
            {
                // These Root-based properties return an empty string when there is no first leg or
                // it has no Root, so a row without legs binds to blanks.
                return this.FirstLeg != null && this.FirstLeg.Root != null ? this.FirstLeg.Root.ContractMultiplier.ToString() : String.Empty;
            }
        }

        /// <summary>
        /// FirstLeg deliverables text property.
        /// </summary>
        public string DeliverablesText
        {
            get
            {
                return this.FirstLeg != null && this.FirstLeg.Root != null ? this.FirstLeg.Root.DeliverablesText : String.Empty;
            }
        }

        /// <summary>
        /// FirstLeg cash per contract property.
        /// </summary>
        public string CashPerContract
        {
            get
            {
                return this.FirstLeg != null && this.FirstLeg.Root != null ? this.FirstLeg.Root.CashPerContract.ToString() : String.Empty;
            }
        }

        /// <summary>
        /// FirstLeg cash in lieu of property.
        /// </summary>
        public string CashInLieuOf
        {
            get
            {
                return this.FirstLeg != null && this.FirstLeg.Root != null ? this.FirstLeg.Root.CashInLieuOf : String.Empty;
            }
        }

        /// <summary>
        /// FirstLeg exercise style property.
        /// </summary>
        public string ExerciseStyle
        {
            get
            {
                return this.FirstLeg != null && this.FirstLeg.Root != null ? this.FirstLeg.Root.ExerciseStyle : String.Empty;
            }
        }

        /// <summary>
        /// Sets the max volume within this expiration's single-leg option chain. 
        /// </summary>
        public long MaxVolWithinExp
        {
            // Write-only. The VolumePercentage notification is raised on every assignment, even
            // when the value is unchanged, so setting the same maximum still refreshes the bound
            // percentage.
            set
            {
                if (_maxVolWithinExp != value)
                {
                    _maxVolWithinExp = value;
                }

                this.RaisePropertyChanged("VolumePercentage");  
            }
        }

        /// <summary>
        /// Calculated value of the option's volume percentage.
        /// </summary>
        public double VolumePercentage
        {
            get
            {
                // Volume of the first leg's quote divided by the maximum: a volume of 250 against
                // a maximum of 1000 gives 0.25. It is 0.0 when there is no first leg, no quote or
                // the maximum is 0.
                return CalculatePercentageVolume(FirstLeg, _maxVolWithinExp);
            }
        }

        /// <summary>
        /// Sets the max open interest within this expiration's single-leg option chain. 
        /// </summary>
        public int MaxOpenIntWithinExp
        {
            // Like MaxVolWithinExp, write-only and raises OpenIntPercentage on every assignment.
            set
            {
                if (_maxOpenIntWithinExp != value)
                {
                    _maxOpenIntWithinExp = value;
                }

                this.RaisePropertyChanged("OpenIntPercentage");
            }
        }

        /// <summary>
        /// Calculated value of the option's open interest percentage
        /// </summary>
        public double OpenIntPercentage
        {
            get
            {
                // Computed by CalculatePercentageOpenInt from the first leg's quote; 0.0 when
                // there is no leg, no quote or the maximum is 0.
                return CalculatePercentageOpenInt(FirstLeg, _maxOpenIntWithinExp);
            }
        }

        /// <summary>
        /// Determines if the current item is in-the-money.
        /// </summary>
        public bool InTheMoney
        {
            get
            {
                return _inTheMoney;
            }
            // Set by SetInTheMoney on each trade; it notifies only on an actual change, so
            // repeated trades that leave the row on the same side of the strike raise nothing.
            set
            {
                if (_inTheMoney != value)
                {
                    _inTheMoney = value;
                    RaisePropertyChanged("InTheMoney");
                }
            }
        }

        /// <summary>
        /// Sort order of the item 
        /// </summary>
        public virtual int DefaultSortOrder
        {
            get
            {
                // All base rows share sort order 0; subclasses may override it.
                return 0;
            }
        }

        /// <summary>
        /// Determines if the option series is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Determines if the item is from an option chain or contract request.
        /// </summary>
        public virtual bool IsOptionChainData
        {
            get
            {
                // Base rows always count as chain data, which makes StrikePriceSortField use the
                // real strike.
                return true;
            }
        }

        #region OptionLeg Quote Properties

        public Quote PrimaryQuote
        {
            get
            {
                return _primaryQuote;
            }
            set
            {
                // Assigning the same reference again is ignored and raises nothing.
                if (_primaryQuote != value)
                {
                    if (_primaryQuote != null)
                    {
                        // Detaching before replacing keeps the old quote from raising Primary*
                        // changes for a row that no longer shows it.
                        _primaryQuote.PropertyChanged -= OptionQuote_OnPropertyChanged;
                    }

                    _primaryQuote = value;

                    // Raise these events to notify the binding engine of the new data
                    this.RaisePropertyChanged(_primaryQuoteDependentPropertyEventArgs);
                }
            }
        }

        public Quote SecondaryQuote
        {
            get
            {
                return _secondaryQuote;
            }
            set
            {
                if (_secondaryQuote != value)
                {
                    if (_secondaryQuote != null)
                    {
                        // Same replace rule as PrimaryQuote; the handler detached here is the
                        // forwarder that reports every quote change under Primary* names.
                        _secondaryQuote.PropertyChanged -= OptionQuote_OnPropertyChanged;
                    }

                    _secondaryQuote = value;

                    // Raise these events to notify the binding engine of the new data
                    this.RaisePropertyChanged(_secondaryQuoteDependantPropertyEventArgs);
                }
            }
        }
        
        public string PrimaryLastPrice
        {
            get
            {
                // Each Primary* getter formats one field of PrimaryQuote through
                // ValidateQuoteField, so a missing or invalid quote shows "--" and the lambda
                // never sees null.
                return ValidateQuoteField(PrimaryQuote, q => q.LastPrice.ToString(NUMFORM_CS_2DP));
            }
        }

        public string PrimaryPercentChange
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.ChangePercent.ToString(NUMFORM_CS_2DP));
            }
        }

        public string PrimaryBidPrice
        {
            get
            {
                // Bid and ask come from the quote's DisplayBid and DisplayAsk strings as they are,
                // not from a number formatted here.
                return ValidateQuoteField(PrimaryQuote, q => q.DisplayBid);
            }
        }

        public string PrimaryAskPrice
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.DisplayAsk);
            }
        }

        public string PrimaryVolume
        {
            get
            {
                // Volume, open interest and the sizes use the default ToString with no format
                // string, unlike the price fields.
                return ValidateQuoteField(PrimaryQuote, q => q.Volume.ToString());
            }
        }

        public string PrimaryOpenInterest
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.OpenInterest.ToString());
            }
        }

        public string PrimaryChange
        {
            get
            {
                // Change and the price and Greek fields below use two to four decimals, while last
                // price and percent change use a fixed two.
                return ValidateQuoteField(PrimaryQuote, q => q.Change.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryBidSize
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.BidSize.ToString());
            }
        }

        public string PrimaryAskSize
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.AskSize.ToString());
            }
        }

        public string PrimaryOpenPrice
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.OpenPrice.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryDayHighPrice
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.DayHigh.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryDayLowPrice
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.DayLow.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryContractLowPrice
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.ContractLow.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryContractHighPrice
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.ContractHigh.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryDelta
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.Delta.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryGamma
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.Gamma.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryVega
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.Vega.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryTheta
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.Theta.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryRho
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.Rho.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryIntrinsicValue
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.IntrinsicValue.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryTimeValue
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.TimeValue.ToString(NUMFORM_CS_2_4DP));
            }
        }

        public string PrimaryIVBid
        {
            get
            {
                // The three implied-volatility fields use the percent format.
                return ValidateQuoteField(PrimaryQuote, q => q.IVBid.ToString(NUMFORM_PC));
            }
        }

        public string PrimaryIVAsk
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.IVAsk.ToString(NUMFORM_PC));
            }
        }

        public string PrimaryIVMid
        {
            get
            {
                return ValidateQuoteField(PrimaryQuote, q => q.IVMid.ToString(NUMFORM_PC));
            }
        }

        public virtual string SecondaryLastPrice
        {
            get
            {
                // Base rows have no second quote, so every Secondary* value is the same "--"
                // placeholder that ValidateQuoteField gives for a missing quote; subclasses may
                // override these.
                return "--";
            }
        }

        public virtual string SecondaryPercentChange
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryBidPrice
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryAskPrice
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryVolume
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryOpenInterest
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryChange
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryBidSize
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryAskSize
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryOpenPrice
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryDayHighPrice
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryDayLowPrice
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryContractLowPrice
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryContractHighPrice
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryDelta
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryGamma
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryVega
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryTheta
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryRho
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryIntrinsicValue
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryTimeValue
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryIVBid
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryIVAsk
        {
            get
            {
                return "--";
            }
        }

        public virtual string SecondaryIVMid
        {
            get
            {
                return "--";
            }
        }

        #endregion
        
        #endregion

        #region Methods

        /// <summary>
        /// Populates the data for the option legs by updating leg quotes and adding any missing legs.
        /// </summary>
        /// <param name="legs">A dictionary of exising legs with quotes</param>
        public void PopulateOptionLegs(Spread spread, string exchangeCode, IDictionary<string, OptionLeg> legs)
        {
            // add legs that don't exist already and compare existing legs to update the quote property of them
            foreach (OptionLeg leg in spread.Legs)
            {
                // Legs without a contract are skipped entirely: they are neither matched nor
                // added.
                if (!string.IsNullOrEmpty(leg.Contract))
                {
                    // true - matches an existing leg to update its quote
                    if (legs.ContainsKey(leg.Contract))
                    {
                        // The known quote is copied onto the incoming leg before AddLeg, so if
                        // this becomes the first leg, AddLeg already sees its quote and attaches
                        // the handler right away.
                        leg.OptionQuote = legs[leg.Contract].OptionQuote;
                    }

                    // Called for new and matched contracts alike; AddLeg itself decides whether
                    // the leg belongs on this side.
                    AddLeg(leg, spread.SubType);
                }
            }

            // update the leg quotes
            UpdateLegQuotes(legs.Values.Select(x => x.OptionQuote).ToList());
        }

        /// <summary>
        /// By operator precedence the test below is (call side and "Put") or (put side and not
        /// "Put"): a call side rejects only "Put", while a put side rejects every other value,
        /// including null.
        /// </summary>
        public virtual void AddLeg(OptionLeg leg, string subType)
        {
            // Do not add the leg if it is a call and the subType is put, or vice versa
            if (OptionSide.IsCallSide && subType == "Put" || !OptionSide.IsCallSide && subType != "Put")
            {
                return;
            }

            // Accepted legs are appended; only the first one becomes the quote source, later legs
            // just lengthen Legs and StrikePrice.
            OptionSide.Legs.Add(leg);

            if (OptionSide.Legs.Count == 1)
            {
                // A leg that already holds its quote gets the quote-field handler now; otherwise
                // it is attached when the leg raises OptionQuote.
                this.PrimaryQuote = leg.OptionQuote;
                if (this.PrimaryQuote != null)
                {
                    this.PrimaryQuote.PropertyChanged += OptionQuote_OnPropertyChanged;
                }
                // Only the first leg is listened to, so quote arrivals on later legs leave the
                // Primary* fields alone.
                leg.PropertyChanged += OptionLeg_OnPropertyChanged;
            }
        }

        /// <summary>
        /// Updates the PrimaryQuote field when the option leg changes
        /// </summary>
        protected void OptionLeg_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This handler is wired only to legs, by AddLeg; the cast relies on that.
            OptionLeg leg = sender as OptionLeg;

            switch (e.PropertyName)
            {
                case "OptionQuote":
                    // A null quote is ignored, so a leg losing its quote leaves the row on its
                    // previous quote rather than blanking it.
                    if (leg.OptionQuote != null)
                    {
                        if (this.PrimaryQuote != null)
                        {
                            // The old handler is removed first so the previous quote stops
                            // forwarding changes; the new quote is attached after assignment
                            // because the setter attaches nothing.
                            this.PrimaryQuote.PropertyChanged -= OptionQuote_OnPropertyChanged;
                        }
                        this.PrimaryQuote = leg.OptionQuote;
                        this.PrimaryQuote.PropertyChanged += OptionQuote_OnPropertyChanged;
                    }
                    break;
            }
        }

        /// <summary>
        /// Event handler for quote field changes that need to update on the UI
        /// </summary>
        protected void OptionQuote_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raise PropertyChanged events for the updated fields
            switch (e.PropertyName)
            {
                // Quote property names map one to one onto Primary* names; any name not listed
                // raises nothing, and every change this handler sees is announced as a primary
                // field.
                case "LastPrice":
                    this.RaisePropertyChanged(PrimaryLastPricePropertyEventArgs);
                    break;
                case "ChangePercent":
                    this.RaisePropertyChanged(PrimaryPercentChangePropertyEventArgs);
                    break;
                // BidPrice and AskPrice changes refresh PrimaryBidPrice and PrimaryAskPrice, whose
                // getters read DisplayBid and DisplayAsk.
                case "BidPrice":
                    this.RaisePropertyChanged(PrimaryBidPricePropertyEventArgs);
                    break;
                case "AskPrice":
                    this.RaisePropertyChanged(PrimaryAskPricePropertyEventArgs);
                    break;
                case "Volume":
                    this.RaisePropertyChanged(PrimaryVolumePropertyEventArgs);
                    break;
                case "OpenInterest":
                    this.RaisePropertyChanged(PrimaryOpenInterestPropertyEventArgs);
                    break;
                case "Change":
                    this.RaisePropertyChanged(PrimaryChangePropertyEventArgs);
                    break;
                case "BidSize":
                    this.RaisePropertyChanged(PrimaryBidSizePropertyEventArgs);
                    break;
                case "AskSize":
                    this.RaisePropertyChanged(PrimaryAskSizePropertyEventArgs);
                    break;
                case "OpenPrice":
                    this.RaisePropertyChanged(PrimaryOpenPricePropertyEventArgs);
                    break;
                case "DayHigh":
                    this.RaisePropertyChanged(PrimaryDayHighPricePropertyEventArgs);
                    break;
                case "DayLow":
                    this.RaisePropertyChanged(PrimaryDayLowPricePropertyEventArgs);
                    break;
                case "ContractLow":
                    this.RaisePropertyChanged(PrimaryContractLowPricePropertyEventArgs);
                    break;
                case "ContractHigh":
                    this.RaisePropertyChanged(PrimaryContractHighPricePropertyEventArgs);
                    break;
                case "Delta":
                    this.RaisePropertyChanged(PrimaryDeltaPropertyEventArgs);
                    break;
                case "Gamma":
                    this.RaisePropertyChanged(PrimaryGammaPropertyEventArgs);
                    break;
                case "Vega":
                    this.RaisePropertyChanged(PrimaryVegaPropertyEventArgs);
                    break;
                case "Theta":
                    this.RaisePropertyChanged(PrimaryThetaPropertyEventArgs);
                    break;
                case "Rho":
                    this.RaisePropertyChanged(PrimaryRhoPropertyEventArgs);
                    break;
                case "IVBid":
                    this.RaisePropertyChanged(PrimaryIVBidPropertyEventArgs);
                    break;
                case "IVAsk":
                    this.RaisePropertyChanged(PrimaryIVAskPropertyEventArgs);
                    break;
                case "IVMid":
                    this.RaisePropertyChanged(PrimaryIVMidPropertyEventArgs);
                    break;
                case "IntrinsicValue":
                    this.RaisePropertyChanged(PrimaryIntrinsicValuePropertyEventArgs);
                    break;
                case "TimeValue":
                    this.RaisePropertyChanged(PrimaryTimeValuePropertyEventArgs);
                    break;
            }
        }

        /// <summary>
        /// Abstracts the quote validation for a quote property
        /// </summary>
        /// <param name="quote">Quote to validate it isn't null</param>
        /// <param name="selector">Lambda function performing a validation and property retrieval</param>
        /// <returns>The validated quote property</returns>
        protected string ValidateQuoteField(Quote quote, Func<Quote, string> selector)
        {
            // Returns "--" for a null quote or one whose IsValidQuote is false, and only otherwise
            // runs the selector, so the lambdas can read the quote without their own null checks.
            if (quote == null || !quote.IsValidQuote)
            {
                return "--";
            }

            return selector(quote);
        }

        /// <summary>
        /// Updates the OptionQuote for each leg based on the corresponding quote provided.
        /// </summary>
        public virtual void UpdateLegQuotes(List<Quote> quotes)
        {
            // Passes the quotes and the current strategy to the side; how quotes are matched to
            // legs is decided by OptionSide.UpdateLegQuotes.
            OptionSide.UpdateLegQuotes(quotes, CurrentStrategy);
        }

        /// <summary>
        /// Sets the fields for the primary quote volume and open interest histogram.
        /// </summary>
        public void SetPrimaryHistogramFields(long maxVolume, int maxOpenInterest)
        {
            // Volume is set first, then open interest; each setter raises its own percentage
            // notification.
            MaxVolWithinExp = maxVolume;
            MaxOpenIntWithinExp = maxOpenInterest;
        }

        /// <summary>
        /// Sets the fields for the secondary quote volume and open interest histogram.
        /// Only used for CallsAndPuts subclass
        /// </summary>
        public virtual void SetSecondaryHistogramFields(long maxVolume, int maxOpenInterest)
        { 
            // Base class does nothing
        }

        /// <summary>
        /// Sets the InTheMoney property each time a trade is received.
        /// </summary>
        public void SetInTheMoney(double underlyingLastPrice)
        {
            // The primary side is evaluated here and the second side through the virtual hook,
            // which does nothing in the base class.
            InTheMoney = IsInTheMoney(OptionSide, underlyingLastPrice);
            SetSecondaryInTheMoney(underlyingLastPrice);
        }

        /// <summary>
        /// Unsubscribes leg quote changed handler for the legs/quotes on this item
        /// </summary>
        /// <param name="handler">Receiving handler for leg quote changes</param>
        public void ClearQuoteEventHandlers(PropertyChangedEventHandler handler)
        {
            // Removes the caller's handler from each leg's quote and this row's leg handler from
            // each leg; the row's own forwarder is removed separately below from PrimaryQuote.
            foreach (var leg in OptionSide.Legs)
            {
                // A leg that has not yet received a quote has no quote handler to remove.
                if (leg.OptionQuote != null)
                {
                    leg.OptionQuote.PropertyChanged -= handler;
                }
                leg.PropertyChanged -= OptionLeg_OnPropertyChanged;
            }

            // PrimaryQuote is still null if no quote ever arrived.
            if (this.PrimaryQuote != null)
            {
                this.PrimaryQuote.PropertyChanged -= OptionQuote_OnPropertyChanged;
            }

            // Clearing PrimaryQuote raises every Primary* notification, so bound cells fall back
            // to "--".
            this.PrimaryQuote = null;

            // Subclasses clear their second side with the same external handler.
            ClearSecondaryQuoteEventHandlers(handler);
        }

        /// <summary>
        /// Contracts making up this option chain item.
        /// </summary>
        /// <returns>List of contracts for this option chain item.</returns>
        public virtual List<string> GetContractList()
        {
            // One entry per leg in leg order, each leg's Contract value as it stands.
            return OptionSide.Legs.Select(leg => leg.Contract).ToList();
        }

        public void ClearOptionSideQuoteEventHandlers()
        {
            // Delegates to OptionSide.UnsubscribeFromLegQuoteUpdates; the row's own Primary*
            // forwarding is not touched here, that is left to ClearQuoteEventHandlers.
            OptionSide.UnsubscribeFromLegQuoteUpdates();
        }

        public virtual bool IsAdjusted
        {
            get
            {
                // Multi-leg strategies never report adjusted; single-leg rows follow the first
                // leg's flag and report false when there is no leg.
                if (CurrentStrategy.IsMultiLegOptionStrategy())
                {
                    return false;
                }
                else
                {
                    return FirstLeg != null && FirstLeg.IsAdjustedOption;
                }
            }
        }

        public int? VolumeFilter
        {
            get { return _volumeFilter; }
            set
            {
                // Notifies only on a change, then raises the filtered flags because
                // CalculateIsOptionFiltered reads this field.
                if (_volumeFilter != value)
                {
                    _volumeFilter = value;
                    this.RaisePropertyChanged("VolumeFilter");
                    RaiseOptionSideFilteredChangedEvents();
                }
            }
        }

        public int? OpenInterestFilter
        {
            get { return _openInterestFilter; }
            set
            {
                // Same pattern as VolumeFilter: a change raises its own name and then both
                // filtered flags.
                if (_openInterestFilter != value)
                {
                    _openInterestFilter = value;
                    this.RaisePropertyChanged("OpenInterestFilter");
                    RaiseOptionSideFilteredChangedEvents();
                }
            }
        }

        public bool IsPrimaryOptionFiltered
        {
            get
            {
                // True means the first leg falls at or below a set threshold, as computed by
                // CalculateIsOptionFiltered.
                return this.CalculateIsOptionFiltered(FirstLeg);
            }
        }

        public virtual bool IsStrikeFiltered
        {
            // In the base class the strike counts as filtered exactly when the primary option
            // does.
            get { return this.IsPrimaryOptionFiltered; }
        }

        public virtual OptionChainItemSideData GetCallSide()
        {
            // Exactly one of GetCallSide and GetPutSide returns the side, chosen by IsCallSide.
            return this.OptionSide.IsCallSide ? this.OptionSide : null;
        }

        public virtual OptionChainItemSideData GetPutSide()
        {
            return this.OptionSide.IsCallSide ? null : this.OptionSide;
        }

        /// <summary>
        /// Determines if the row matches the strike filter
        /// </summary>
        public bool MatchesCustomStrikeFilter(StrikeFilterMenuItem strikeFilter)
        {
            bool isValidSingleLegStrike = false;
            // Only single-leg strategies can match; any other strategy returns false.
            if (CurrentStrategy.IsSingleLegOptionStrategy())
            {
                // Both bounds must be set and are inclusive: with FromStrike 40 and ToStrike 50 a
                // strike of 50 matches and 50.5 does not, and a filter missing either bound
                // matches nothing.
                if (strikeFilter.FromStrike != null && strikeFilter.FromStrike <= FirstLeg.Strike && strikeFilter.ToStrike != null && strikeFilter.ToStrike >= FirstLeg.Strike)
                {
                    isValidSingleLegStrike = true;
                }
            }

            return isValidSingleLegStrike;
        }

        #region Helper Functions

        protected double CalculatePercentageVolume(OptionLeg leg, long maxVolume)
        {
            double result = 0.0;
            // The guard returns 0.0 instead of dividing by a zero maximum.
            if (leg != null && maxVolume != 0 && leg.OptionQuote != null)
            {
                // Volume is multiplied by 1.0 so the division is done in floating point.
                result = ((leg.OptionQuote.Volume * 1.0) / maxVolume);
            }

            return result;
        }

        protected double CalculatePercentageOpenInt(OptionLeg leg, int maxOpenInt)
        {
            double result = 0.0;
            // Same guards as the volume version: no leg, no quote or a zero maximum gives 0.0.
            if (leg != null && maxOpenInt != 0 && leg.OptionQuote != null)
            {
                result = ((leg.OptionQuote.OpenInterest / maxOpenInt));
            }

            return result;
        }

        /// <summary>
        /// Hook with an empty body here; SetInTheMoney calls it after the primary side.
        /// </summary>
        protected virtual void SetSecondaryInTheMoney(double underlyingLastPrice) 
        {
        }

        protected bool IsInTheMoney(OptionChainItemSideData side, double underlyingLastPrice) 
        {
            bool isInTheMoney;
            if (side.IsCallSide)
            {
                // A call side is in the money only when every leg's strike is strictly below the
                // underlying price: at 50, a strike of 45 qualifies but 50 does not. A side with
                // no legs counts as in the money because the count of failing legs is 0.
                isInTheMoney = side.Legs.Count(leg => underlyingLastPrice <= leg.Strike) == 0;
            }
            else
            {
                // Mirror rule for puts: every strike strictly above the underlying, so at 50 a
                // strike of 55 is in the money and 50 is not.
                isInTheMoney = side.Legs.Count(leg => underlyingLastPrice >= leg.Strike) == 0;
            }

            return isInTheMoney;
        }
        #endregion

        /// <summary>
        /// Called last by ClearQuoteEventHandlers with the caller's handler.
        /// </summary>
        protected virtual void ClearSecondaryQuoteEventHandlers(PropertyChangedEventHandler handler)
        {
            // Base does nothing
        }

        protected virtual void ClearOptionSecondSideQuoteEventHandlers()
        {
            // Base does nothing since we only track changes in call or put sides
        }

        protected bool CalculateIsOptionFiltered(OptionLeg leg)
        {
            bool result = false;

            // Multi-leg strategies and rows without a leg are never filtered.
            if (leg == null || CurrentStrategy.IsMultiLegOptionStrategy())
            {
                return false;
            }

            if (_volumeFilter.HasValue)
            {
                // The volume filter marks options whose volume is at or below it: a filter of 100
                // marks volumes of 80 or 100, but not 101.
                result = _volumeFilter >= leg.OptionQuote.Volume;
            }

            // The open-interest filter is checked only when volume did not already mark the
            // option, so either threshold alone is enough.
            if (!result && _openInterestFilter.HasValue)
            {
                result = _openInterestFilter >= leg.OptionQuote.OpenInterest;
            }

            return result;
        }

        /// <summary>
        /// Raises the filtered changed events for the option side
        /// </summary>
        protected virtual void RaiseOptionSideFilteredChangedEvents()
        {
            // Base class raises events for the option side 
            this.RaisePropertyChanged("IsPrimaryOptionFiltered");
            // Both names are raised because IsStrikeFiltered derives from IsPrimaryOptionFiltered
            // in the base class.
            this.RaisePropertyChanged("IsStrikeFiltered");
        }
        #endregion

        #region IDisposable members

        public void Dispose()
        {
            // Calls the private overload with true and then suppresses finalization.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
            }

            // The flag is set on every call, so later calls find it already set.
            this._disposed = true;
        }

        #endregion
    }
}
