/*
 * Holds one account's balance figures as a bindable object. Six Balances snapshots and the
 * margin-call data are created once in the constructor and exposed read-only. Dozens of flat
 * decimal, flag and text values are assigned from outside, and their setters raise change
 * notifications through the inherited RaisePropertyChanged. Many current figures have a Change
 * companion that subtracts the matching figure in the prior-close snapshot. The cached
 * event-argument arrays at the bottom let one setter announce the figure, its Change companion
 * and, where relevant, the PendingActivityBalance total. Change values read whatever the prior
 * snapshot holds when they are read, and this class raises nothing when only that snapshot's
 * contents change.
 */
using System;
using Tellevex.Kali.Common.PAL;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Only the setters raise notifications. Derived getters (the Change values,
    /// PendingActivityBalance, AvailableBalanceDisplayIndicator) refresh in bound views only when
    /// some setter lists their name in its event arguments.
    /// </summary>
    public class AccountBalances : ObservableObject
    {
        // local private variables
        private string _accountNumber;
        // the prior close balance
        private Balances _priorBalances;
        // This is the Intra time balance
        private Balances _intraTimeBalances;
        // this is the real time balance
        private Balances _realTimeBalances;
        // Multi Margin balance
        private Balances _multiMarginPrior;
        // Multi Margin balance
        private Balances _multiMarginCurrent;
        // Multi Margin balance
        private Balances _multiMarginChange;
        /// <summary>
        /// Created in the constructor and never reassigned, so a binding to any of its members
        /// keeps pointing at the same object for the whole life of this instance.
        /// </summary>
        private MarginCallSummary _marginCallSummary;
        /// <summary>
        /// Exposed without a setter, so callers add or remove details on this same collection, and
        /// views observe the collection's own change events rather than a property change here.
        /// </summary>
        private ObservableCollection<MarginCallDetail> _marginCallDetails;
        
        /// <summary>
        /// Default DateTime values until the AsOfDate and TimeStamp setters are called.
        /// </summary>
        private DateTime _asOfDate;
        private DateTime _timeStamp;
        private bool _intradayAccountIndicator;
        private bool _isUnpricedOrderExists;
        private bool _isUnpricedPositionExists;
        private bool _isMarginCallIndicator;
        private bool _isDiscretionaryMarginIndicator;
        private bool _isMultipleMarginIndicator;
        private bool _isDisplayRealTimeBalances;
        private bool _isMarginAgreement;
        private bool _isOptionAgreement;
        // the balances that are not in the balance object
        private decimal _forCashTrades;
        private decimal _totalCashAndMargin;
        private decimal _unsettledTrades;
        private decimal _settledCash;
        private decimal _forNonMarginSecurities;
        private decimal _intradayBuyingPower;
        private decimal _totalAccountValue;
        private decimal _options;
        private decimal _optionsInTheMoney;
        private decimal _heldShort;
        private decimal _cashSpreadReserve;
        private decimal _heldInMargin;
        private decimal _forMarginTrades;
        private decimal _forCorporateBonds;
        private decimal _forMunicipalBonds;
        private decimal _forGovernmentBonds;
        private decimal _houseCallSurplus;
        private decimal _exchangeCallSurplus;
        private decimal _precMetalMktValue;
        private decimal _availableToWithdraw;
        private decimal _federalCall;
        // these are extra balances
        private decimal _cashCoveredPutReserve;
        private decimal _marginEquity;
        /// <summary>
        /// Stored exactly as assigned; the MarginEquityPercentage getter divides it by 100 on every
        /// read.
        /// </summary>
        private decimal _marginEquityPercentage;

        // local variables from the balance object
        // we store them so that we can calculate differences
        private decimal _cash;
        private decimal _marginBalance;
        private decimal _shortBalance;
        // Buying Power
        private decimal _buyingPowerUsed;
        private decimal _buyingPowerTodaysExecutedTransactions;
        private decimal _buyingPowerCommittedToOpenOrders;
        // MP Purchasing Power
        private decimal _puchasingPowerUsed;
        private decimal _purchasingPowerTodaysExecutedTransactions;
        private decimal _purchasingPowerCommittedToOpenOrders;
        private decimal _cashMarketValue;
        private decimal _coreMoneyMarket;
        private decimal _moneyMarketBalance;
        private decimal _otherMoneyMarket;
        private decimal _dayTradeBuyingPower;
        private decimal _dayTradeCallAmount;
        private decimal _borrowingOnMargin;
        private decimal _marketValueOfSecurities;
        private decimal _rcbRetail;
        private decimal _cashAvailableToWithdraw;
        /// <summary>
        /// A flag kept among the figures; its setter has no equality check.
        /// </summary>
        private bool _displayReserveIndicator;
        private decimal _intradayPendingMargin;
        private decimal _intradayPendingMarginPercentage;
        private decimal _intraUnCollectedBalance;

        // custom balances
        private decimal _marketValue;
        private decimal _vestedValue;
        private string _statusMessage;
        private decimal _brokerageLinkValue;
        private bool _isBrokerageLinkValue;
        private decimal _trustNetWorth;
        private decimal _trustPrincipalCash;
        private decimal _trustIncomeCash;
        private decimal _trustTotal;
        private string _multiMarginAccounts;
        /// <summary>
        /// Kept as text rather than a bool and handed out unchanged through HTBAccountIndicator.
        /// </summary>
        private string _htbAccountIndicator;
        private decimal _mtdShortInterest;
        private decimal _dailyShortInterest;
        private decimal _acctEquityPercent;
        private decimal _availNoMarginImpact;
        private decimal _dailyMarkToMarket;
        private decimal _dividend;
        private decimal _cashDVPRVP;
        private decimal _cashWhenIssue;

        // Constructor

        public AccountBalances()
        {
            // Every snapshot and both margin-call containers are built here and none has a setter.
            // As a result those getters never return null, and each Change getter can dereference
            // _priorBalances without a check.
            this._priorBalances = new Balances();
            this._intraTimeBalances = new Balances();
            this._realTimeBalances = new Balances();
            this._multiMarginPrior = new Balances();
            this._multiMarginCurrent = new Balances();
            this._multiMarginChange = new Balances();
            this._marginCallSummary = new MarginCallSummary();
            this._marginCallDetails = new ObservableCollection<MarginCallDetail>();
        }


        // public properties
        public Balances PriorBalances
        {
            // The baseline every Change getter subtracts from. Edits to its contents are not
            // announced by this class, so set prior figures before the current ones if bound
            // Change values must show the right difference at once.
            get { return _priorBalances; }
        }

        /// <summary>
        /// The public name says Intraday, but this returns _intraTimeBalances. MarginRate below
        /// also reads its rate from this snapshot.
        /// </summary>
        public Balances IntradayBalances
        {
            get { return _intraTimeBalances; }
        }

        public Balances RealtimeBalances
        {
            get { return _realTimeBalances; }
        }

        /// <summary>
        /// The three multi-margin snapshots are only handed out by these getters; nothing else in
        /// this class reads them.
        /// </summary>
        public Balances MultiMarginPrior
        {
            get { return  _multiMarginPrior; }
        }

        public Balances MultiMarginCurrent
        {
            get { return _multiMarginCurrent; }
        }

        public Balances MultiMarginChange
        {
            get { return _multiMarginChange; }
        }

        /// <summary>
        /// The summary object itself never changes, only its contents, so a view binds to its
        /// members rather than waiting for this property to raise.
        /// </summary>
        public MarginCallSummary MarginCallSummary
        {
            get { return _marginCallSummary; }
        }

        public ObservableCollection<MarginCallDetail> MarginCallDetails
        {
            get { return _marginCallDetails; }
        }
        

        public DateTime AsOfDate
        {
            // Unlike most decimal setters below, this setter and several flag and indicator
            // setters raise on every assignment, even when the value is unchanged.
            get { return _asOfDate; }
            set
            {
                _asOfDate = value;
                // Raised by a string name, which the compiler does not check. If the string drifts
                // from the property name, bindings stop updating without any error.
                this.RaisePropertyChanged("AsOfDate");
            }
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                _timeStamp = value;
                this.RaisePropertyChanged("TimeStamp");
            }
        }

        public bool IntradayAccountIndicator
        {
            get { return _intradayAccountIndicator; }
            set
            {
                _intradayAccountIndicator = value;
                this.RaisePropertyChanged("IntradayAccountIndicator");
            }
        }

        /// <summary>
        /// Raises through a cached PropertyChangedEventArgs instead of a name string. That field's
        /// text must match this property name for bindings to refresh.
        /// </summary>
        public string HTBAccountIndicator
        {
            get { return _htbAccountIndicator; }
            set
            {
                _htbAccountIndicator = value;
                this.RaisePropertyChanged(HTBAccountIndicatorChangedEventArgs);
            }
        }

        /// <summary>
        /// Like MTDShortInterest, this raises even when an equal value is assigned, and neither
        /// property has a Change companion.
        /// </summary>
        public decimal DailyShortInterest
        {
            get { return _dailyShortInterest; }
            set
            {
                _dailyShortInterest = value;
                this.RaisePropertyChanged(DailyShortInterestChangedEventArgs);
            }
        }

        public decimal MTDShortInterest
        {
            get { return _mtdShortInterest; }
            set
            {
                _mtdShortInterest = value;
                this.RaisePropertyChanged(MTDShortInterestChangedEventArgs);
            }
        }

        /// <summary>
        /// A read-only pass-through of the prior-close snapshot's flag. It reflects whatever that
        /// snapshot holds and raises no notification from this class.
        /// </summary>
        public bool DayTradeIndicator
        {
            get { return this._priorBalances.DayTradeIndicator; }
        }

        public bool IsUnpricedOrderExists
        {
            get { return _isUnpricedOrderExists; }
            set
            {
                _isUnpricedOrderExists = value;
                this.RaisePropertyChanged("IsUnpricedOrderExists");
            }
        }

        public bool IsUnpricedPositionExists
        {
            get { return _isUnpricedPositionExists; }
            set
            {
                _isUnpricedPositionExists = value;
                this.RaisePropertyChanged("IsUnpricedPositionExists");
            }
        }

        public bool IsMarginCallIndicator
        {
            get { return _isMarginCallIndicator; }
            set
            {
                _isMarginCallIndicator = value;
                this.RaisePropertyChanged("IsMarginCallIndicator");
            }
        }

        public bool IsDiscretionaryMarginIndicator
        {
            get { return _isDiscretionaryMarginIndicator; }
            set
            {
                _isDiscretionaryMarginIndicator = value;
                this.RaisePropertyChanged("IsDiscretionaryMarginIndicator");
            }
        }

        public bool IsMultipleMarginIndicator
        {
            get { return _isMultipleMarginIndicator; }
            set
            {
                _isMultipleMarginIndicator = value;
                this.RaisePropertyChanged("IsMultipleMarginIndicator");
            }
        }

        public string MultiMarginAccounts
        {
            get { return _multiMarginAccounts; }
            set
            {
                _multiMarginAccounts = value;
                this.RaisePropertyChanged("MultiMarginAccounts");
            }
        }

        public bool IsDisplayRealTimeBalances
        {
            get { return _isDisplayRealTimeBalances; }
            set
            {
                _isDisplayRealTimeBalances = value;
                this.RaisePropertyChanged("IsDisplayRealTimeBalances");
            }
        }

        public bool IsMarginAgreement
        {
            get { return _isMarginAgreement; }
            set
            {
                _isMarginAgreement = value;
                this.RaisePropertyChanged("IsMarginAgreement");
            }
        }

        public bool IsOptionAgreement
        {
            get { return _isOptionAgreement; }
            set
            {
                _isOptionAgreement = value;
                this.RaisePropertyChanged("IsOptionAgreement");
            }
        }

        /// <summary>
        /// Hard-coded to false, with no field or setter feeding it, so views bound to it always
        /// read false.
        /// </summary>
        public bool IsDisplayPriorCloseAndIntradayBalances
        {
            get { return false; }
        }

        /// <summary>
        /// Plain auto-properties. Assigning them raises no PropertyChanged from this class, unlike
        /// every other settable member here.
        /// </summary>
        public bool HasIntradayBalance { get; set; }
        public bool HasPriorBalance { get; set; }
        public bool HasRealTimeBalance { get; set; }
        public bool HasMarginBalance { get; set; }

        /// <summary>
        /// This shows the pattern most figures follow. The setter skips equal values, and because
        /// it compares decimals, 1.0 and 1.00 count as equal and raise nothing. Otherwise it stores
        /// the value and raises the pair of names for the figure and its Change companion.
        /// </summary>
        public decimal ForCashTrades
        {
            get { return this._forCashTrades; }
            set
            {
                if (this._forCashTrades != value)
                {
                    this._forCashTrades = value;
                    this.RaisePropertyChanged(ForCashTradesChangedEventArgs);
                }
            }
        }
        /// <summary>
        /// Current minus prior close. For example, 1,500 now and 1,200 at prior close gives 300,
        /// and a drop gives a negative number. Views re-read it only when ForCashTrades itself is
        /// assigned a different value.
        /// </summary>
        public decimal ChangeForCashTrades
        {
            get { return this._forCashTrades - this._priorBalances.ForCashTrades; }
        }

        public decimal TotalCashAndMargin
        {
            get { return this._totalCashAndMargin; }
            set
            {
                if (this._totalCashAndMargin != value)
                {
                    this._totalCashAndMargin = value;
                    this.RaisePropertyChanged(TotalCashAndMarginChangedEventArgs);
                }
            }
        }
        public decimal ChangeTotalCashAndMargin
        {
            get { return this._totalCashAndMargin - this._priorBalances.TotalCashAndMargin; }
        }

        /// <summary>
        /// Its argument array holds three names because UnsettledTrades is one of the six terms of
        /// PendingActivityBalance.
        /// </summary>
        public decimal UnsettledTrades
        {
            get { return this._unsettledTrades; }
            set
            {
                if (this._unsettledTrades != value)
                {
                    this._unsettledTrades = value;
                    this.RaisePropertyChanged(UnsettledTradesChangedEventArgs);
                }
            }
        }
        /// <summary>
        /// Uses the prior snapshot's UnsettledTrades directly, with no null handling, unlike the
        /// few nullable prior figures further down.
        /// </summary>
        public decimal ChangeUnsettledTrades
        {
            get { return this._unsettledTrades - this._priorBalances.UnsettledTrades; }
        }

        public decimal SettledCash
        {
            get { return this._settledCash; }
            set
            {
                if (this._settledCash != value)
                {
                    this._settledCash = value;
                    this.RaisePropertyChanged(SettledCashChangedEventArgs);
                }
            }
        }
        public decimal ChangeSettledCash
        {
            get { return this._settledCash - this._priorBalances.SettledCash; }
        }

        public decimal ForNonMarginSecurities
        {
            get { return this._forNonMarginSecurities; }
            set
            {
                if (this._forNonMarginSecurities != value)
                {
                    this._forNonMarginSecurities = value;
                    this.RaisePropertyChanged(ForNonMarginSecuritiesChangedEventArgs);
                }
            }
        }
        public decimal ChangeForNonMarginSecurities
        {
            get { return this._forNonMarginSecurities - this._priorBalances.ForNonMarginSecurities; }
        }


        /// <summary>
        /// Has no Change companion and raises by string name only, so no derived value is refreshed
        /// with it.
        /// </summary>
        public decimal IntradayBuyingPower
        {
            get { return this._intradayBuyingPower; }
            set
            {
                if (this._intradayBuyingPower != value)
                {
                    this._intradayBuyingPower = value;
                    this.RaisePropertyChanged("IntradayBuyingPower");
                }
            }
        }

        public decimal TotalAccountValue
        {
            get { return this._totalAccountValue; }
            set
            {
                if (this._totalAccountValue != value)
                {
                    this._totalAccountValue = value;
                    this.RaisePropertyChanged(TotalAccountValueChangedEventArgs);
                }
            }
        }
        /// <summary>
        /// Current total account value minus the prior-close total. For example, 20,000 against
        /// 21,000 gives -1,000.
        /// </summary>
        public decimal ChangeTotalAccountValue
        {
            get { return this._totalAccountValue - this._priorBalances.TotalAccountValue; }
        }

        public decimal Options
        {
            get { return this._options; }
            set
            {
                if (this._options != value)
                {
                    this._options = value;
                    this.RaisePropertyChanged(OptionsChangedEventArgs);
                }
            }
        }
        public decimal ChangeOptions
        {
            get { return this._options - this._priorBalances.Options; }
        }

        public decimal OptionsInTheMoney
        {
            get { return this._optionsInTheMoney; }
            set
            {
                if (this._optionsInTheMoney != value)
                {
                    this._optionsInTheMoney = value;
                    this.RaisePropertyChanged(OptionsInTheMoneyChangedEventArgs);
                }
            }
        }
        public decimal ChangeOptionsInTheMoney
        {
            get { return this._optionsInTheMoney - this._priorBalances.OptionsInTheMoney; }
        }

        public decimal HeldShort
        {
            get { return this._heldShort; }
            set
            {
                if (this._heldShort != value)
                {
                    this._heldShort = value;
                    this.RaisePropertyChanged(HeldShortChangedEventArgs);
                }
            }
        }
        /// <summary>
        /// Reads the current value through the HeldShort property instead of the field. The result
        /// is the same: current minus prior.
        /// </summary>
        public decimal ChangeHeldShort
        {
            get { return this.HeldShort - this._priorBalances.HeldShort; }
        }

        public decimal CashSpreadReserve
        {
            get { return this._cashSpreadReserve; }
            set
            {
                if (this._cashSpreadReserve != value)
                {
                    this._cashSpreadReserve = value;
                    this.RaisePropertyChanged(CashSpreadReserveChangedEventArgs);
                }
            }
        }
        public decimal ChangeCashSpreadReserve
        {
            // The prior snapshot's CashSpreadReserve is nullable, and a missing prior counts as
            // zero. For example, a current 250 with no prior value gives a change of 250 rather
            // than an error or null.
            get { return (this._cashSpreadReserve - (this._priorBalances.CashSpreadReserve.HasValue? this._priorBalances.CashSpreadReserve.Value : 0)); }
        }

        public decimal HeldInMargin
        {
            get { return this._heldInMargin; }
            set
            {
                if (this._heldInMargin != value)
                {
                    this._heldInMargin = value;
                    this.RaisePropertyChanged(HeldInMarginChangedEventArgs);
                }
            }
        }
        public decimal ChangeHeldInMargin
        {
            get { return this._heldInMargin - this._priorBalances.HeldInMargin; }
        }

        public decimal ForMarginTrades
        {
            get { return this._forMarginTrades; }
            set
            {
                if (this._forMarginTrades != value)
                {
                    this._forMarginTrades = value;
                    this.RaisePropertyChanged(ForMarginTradesChangedEventArgs);
                }
            }
        }
        public decimal ChangeForMarginTrades
        {
            get { return this._forMarginTrades - this._priorBalances.ForMarginTrades; }
        }

        public decimal ForCorporateBonds
        {
            get { return this._forCorporateBonds; }
            set
            {
                if (this._forCorporateBonds != value)
                {
                    this._forCorporateBonds = value;
                    this.RaisePropertyChanged(ForCorporateBondsChangedEventArgs);
                }
            }
        }
        public decimal ChangeForCorporateBonds
        {
            get { return this._forCorporateBonds - this._priorBalances.ForCorporateBonds; }
        }

        public decimal ForMunicipalBonds
        {
            get { return this._forMunicipalBonds; }
            set
            {
                if (this._forMunicipalBonds != value)
                {
                    this._forMunicipalBonds = value;
                    this.RaisePropertyChanged(ForMunicipalBondsChangedEventArgs);
                }
            }
        }
        public decimal ChangeForMunicipalBonds
        {
            get { return this._forMunicipalBonds - this._priorBalances.ForMunicipalBonds; }
        }

        public decimal ForGovernmentBonds
        {
            get { return this._forGovernmentBonds; }
            set
            {
                if (this._forGovernmentBonds != value)
                {
                    this._forGovernmentBonds = value;
                    this.RaisePropertyChanged(ForGovernmentBondsChangedEventArgs);
                }
            }
        }
        public decimal ChangeForGovernmentBonds
        {
            get { return this._forGovernmentBonds - this._priorBalances.ForGovernmentBonds; }
        }

        public decimal HouseCallSurplus
        {
            get { return this._houseCallSurplus; }
            set
            {
                if (this._houseCallSurplus != value)
                {
                    this._houseCallSurplus = value;
                    this.RaisePropertyChanged(HouseCallSurplusChangedEventArgs);
                }
            }
        }
        public decimal ChangeHouseCallSurplus
        {
            get { return this._houseCallSurplus - this._priorBalances.HouseCallSurplus; }
        }

        public decimal ExchangeCallSurplus
        {
            get { return this._exchangeCallSurplus; }
            set
            {
                if (this._exchangeCallSurplus != value)
                {
                    this._exchangeCallSurplus = value;
                    this.RaisePropertyChanged(ExchangeCallSurplusChangedEventArgs);
                }
            }
        }
        public decimal ChangeExchangeCallSurplus
        {
            get { return this._exchangeCallSurplus - this._priorBalances.ExchangeCallSurplus; }
        }

        public decimal PrecMetalMktValue
        {
            get { return this._precMetalMktValue; }
            set
            {
                if (this._precMetalMktValue != value)
                {
                    this._precMetalMktValue = value;
                    this.RaisePropertyChanged(PrecMetalMktValueChangedEventArgs);
                }
            }
        }
        public decimal ChangePrecMetalMktValue
        {
            // Follows the same missing-prior-counts-as-zero rule as ChangeCashSpreadReserve. For
            // example, 75 now with a prior of 50 gives 25, and 75 with no prior gives 75.
            get { return (this._precMetalMktValue - (this._priorBalances.PrecMetalMktValue.HasValue? this._priorBalances.PrecMetalMktValue.Value : 0)); }
        }

        public decimal AvailableToWithdraw
        {
            get { return this._availableToWithdraw; }
            set
            {
                if (this._availableToWithdraw != value)
                {
                    this._availableToWithdraw = value;
                    this.RaisePropertyChanged(AvailableToWithdrawChangedEventArgs);
                    // Also announced here because AvailableBalanceDisplayIndicator compares this
                    // field with _marketValue. The MarketValue setter does the same, so the flag
                    // refreshes whichever side moves.
                    this.RaisePropertyChanged("AvailableBalanceDisplayIndicator");
                }
            }
        }
        public decimal ChangeAvailableToWithdraw
        {
            // Current withdrawable amount minus the prior snapshot's AvailableToWithdraw. The
            // prior value is non-nullable here, so no zero substitution happens.
            get { return this._availableToWithdraw - this._priorBalances.AvailableToWithdraw; }
        }

        public decimal FederalCall
        {
            get { return this._federalCall; }
            set
            {
                if (this._federalCall != value)
                {
                    this._federalCall = value;
                    this.RaisePropertyChanged(FederalCallChangedEventArgs);
                }
            }
        }
        public decimal ChangeFederalCall
        {
            get { return this._federalCall - this._priorBalances.FederalCall; }
        }

        /// <summary>
        /// CashCoveredPutReserve, MarginEquity and MarginEquityPercentage have no Change companion
        /// and raise only their own name.
        /// </summary>
        public decimal CashCoveredPutReserve
        {
            get { return this._cashCoveredPutReserve; }
            set
            {
                if (this._cashCoveredPutReserve != value)
                {
                    this._cashCoveredPutReserve = value;
                    this.RaisePropertyChanged("CashCoveredPutReserve");
                }
            }
        }

        public decimal MarginEquity
        {
            get { return this._marginEquity; }
            set
            {
                if (this._marginEquity != value)
                {
                    this._marginEquity = value;
                    this.RaisePropertyChanged("MarginEquity");
                }
            }
        }

        public decimal MarginEquityPercentage
        {
            // Returns the stored figure divided by 100, so a stored 35 reads back as 0.35. The
            // setter compares and stores the undivided figure, so assign the percent form, not the
            // fraction.
            get { return this._marginEquityPercentage/100; }
            set
            {
                if (this._marginEquityPercentage != value)
                {
                    this._marginEquityPercentage = value;
                    this.RaisePropertyChanged("MarginEquityPercentage");
                }
            }
        }

        public decimal Cash
        {
            get { return this._cash; }
            set
            {
                if (this._cash != value)
                {
                    this._cash = value;
                    this.RaisePropertyChanged(CashChangedEventArgs);
                }
            }
        }
        public decimal ChangeCash
        {
            // Current cash minus prior-close cash. For example, 3,000 now and 3,400 before gives
            // -400.
            get { return this._cash - this._priorBalances.Cash; }
        }

        /// <summary>
        /// Part of PendingActivityBalance, so its argument array announces MarginBalance,
        /// ChangeMarginBalance and PendingActivityBalance together.
        /// </summary>
        public decimal MarginBalance
        {
            get { return this._marginBalance; }
            set
            {
                if (this._marginBalance != value)
                {
                    this._marginBalance = value;
                    this.RaisePropertyChanged(MarginBalanceChangedEventArgs);
                }
            }
        }
        public decimal ChangeMarginBalance
        {
            get { return this._marginBalance - this._priorBalances.MarginBalance; }
        }

        /// <summary>
        /// Also a term of PendingActivityBalance, so its setter announces three names, like
        /// MarginBalance and UnsettledTrades.
        /// </summary>
        public decimal ShortBalance
        {
            get { return this._shortBalance; }
            set
            {
                if (this._shortBalance != value)
                {
                    this._shortBalance = value;
                    this.RaisePropertyChanged(ShortBalanceChangedEventArgs);
                }
            }
        }
        public decimal ChangeShortBalance
        {
            get { return this._shortBalance - this._priorBalances.ShortBalance; }
        }

        /// <summary>
        /// The three buying-power figures are standalone values. They have no Change companion and
        /// no derived total, and each raises only its own string name.
        /// </summary>
        public decimal BuyingPowerUsed
        {
            get { return this._buyingPowerUsed; }
            set
            {
                if (this._buyingPowerUsed != value)
                {
                    this._buyingPowerUsed = value;
                    this.RaisePropertyChanged("BuyingPowerUsed");
                }
            }
        }

        public decimal BuyingPowerTodaysExecutedTransactions
        {
            get { return this._buyingPowerTodaysExecutedTransactions; }
            set
            {
                if (this._buyingPowerTodaysExecutedTransactions != value)
                {
                    this._buyingPowerTodaysExecutedTransactions = value;
                    this.RaisePropertyChanged("BuyingPowerTodaysExecutedTransactions");
                }
            }
        }

        public decimal BuyingPowerCommittedToOpenOrders
        {
            get { return this._buyingPowerCommittedToOpenOrders; }
            set
            {
                if (this._buyingPowerCommittedToOpenOrders != value)
                {
                    this._buyingPowerCommittedToOpenOrders = value;
                    this.RaisePropertyChanged("BuyingPowerCommittedToOpenOrders");
                }
            }
        }

        /// <summary>
        /// Backed by _puchasingPowerUsed. The three purchasing-power figures mirror the
        /// buying-power trio in shape and notification.
        /// </summary>
        public decimal PurchasingPowerUsed
        {
            get { return this._puchasingPowerUsed; }
            set
            {
                if (this._puchasingPowerUsed != value)
                {
                    this._puchasingPowerUsed = value;
                    this.RaisePropertyChanged("PurchasingPowerUsed");
                }
            }
        }

        public decimal PurchasingPowerTodaysExecutedTransactions
        {
            get { return this._purchasingPowerTodaysExecutedTransactions; }
            set
            {
                if (_purchasingPowerTodaysExecutedTransactions != value)
                {
                    this._purchasingPowerTodaysExecutedTransactions = value;
                    this.RaisePropertyChanged("PurchasingPowerTodaysExecutedTransactions");
                }
            }
        }

        public decimal PurchasingPowerCommittedToOpenOrders
        {
            get { return this._purchasingPowerCommittedToOpenOrders; }
            set
            {
                if (this._purchasingPowerCommittedToOpenOrders != value)
                {
                    this._purchasingPowerCommittedToOpenOrders = value;
                    this.RaisePropertyChanged("PurchasingPowerCommittedToOpenOrders");
                }
            }
        }

        public decimal CashMarketValue
        {
            get { return this._cashMarketValue; }
            set
            {
                if (this._cashMarketValue != value)
                {
                    this._cashMarketValue = value;
                    this.RaisePropertyChanged(CashMarketValueChangedEventArgs);
                }
            }
        }
        public decimal ChangeCashMarketValue
        {
            // Current cash market value minus the prior snapshot's figure, with no null handling.
            get { return this._cashMarketValue - this._priorBalances.CashMarketValue; }
        }

        public decimal CoreMoneyMarket
        {
            get { return this._coreMoneyMarket; }
            set
            {
                if (this._coreMoneyMarket != value)
                {
                    this._coreMoneyMarket = value;
                    this.RaisePropertyChanged(CoreMoneyMarketChangedEventArgs);
                }
            }
        }
        public decimal ChangeCoreMoneyMarket
        {
            get { return this._coreMoneyMarket - this._priorBalances.CoreMoneyMarket; }
        }

        public decimal MoneyMarketBalance
        {
            get { return this._moneyMarketBalance; }
            set
            {
                if (this._moneyMarketBalance != value)
                {
                    this._moneyMarketBalance = value;
                    this.RaisePropertyChanged(MoneyMarketBalanceChangedEventArgs);
                }
            }
        }
        public decimal ChangeMoneyMarketBalance
        {
            get { return this._moneyMarketBalance - this._priorBalances.MoneyMarketBalance; }
        }

        public decimal OtherMoneyMarket
        {
            get { return this._otherMoneyMarket; }
            set
            {
                if (this._otherMoneyMarket != value)
                {
                    this._otherMoneyMarket = value;
                    this.RaisePropertyChanged(OtherMoneyMarketChangedEventArgs);
                }
            }
        }
        public decimal ChangeOtherMoneyMarket
        {
            get { return this._otherMoneyMarket - this._priorBalances.OtherMoneyMarket; }
        }

        public decimal DayTradeBuyingPower
        {
            get { return this._dayTradeBuyingPower; }
            set
            {
                if (this._dayTradeBuyingPower != value)
                {
                    this._dayTradeBuyingPower = value;
                    this.RaisePropertyChanged(DayTradeBuyingPowerChangedEventArgs);
                }
            }
        }
        public decimal ChangeDayTradeBuyingPower
        {
            // The prior DayTradeBuyingPower is nullable and treated as zero when absent. For
            // example, 40,000 now with no prior gives 40,000, and 40,000 against a prior of 30,000
            // gives 10,000.
            get { return (this._dayTradeBuyingPower - (this._priorBalances.DayTradeBuyingPower.HasValue ? this._priorBalances.DayTradeBuyingPower.Value : 0)); }
        }

        public decimal DayTradeCallAmount
        {
            get { return this._dayTradeCallAmount; }
            set
            {
                if (this._dayTradeCallAmount != value)
                {
                    this._dayTradeCallAmount = value;
                    this.RaisePropertyChanged(DayTradeCallAmountChangedEventArgs);
                }
            }
        }
        public decimal ChangeDayTradeCallAmount
        {
            // Uses the same rule: a missing prior DayTradeCallAmount counts as zero. With a
            // current 0 and a prior of 500 the change is -500.
            get { return this._dayTradeCallAmount - (this._priorBalances.DayTradeCallAmount.HasValue ? this._priorBalances.DayTradeCallAmount.Value : 0); }
        }

        public decimal BorrowingOnMargin
        {
            get { return this._borrowingOnMargin; }
            set
            {
                if (_borrowingOnMargin != value)
                {
                    _borrowingOnMargin = value;
                    this.RaisePropertyChanged(BorrowingOnMarginChangedEventArgs);
                }
            }
        }
        public decimal ChangeBorrowingOnMargin
        {
            // Current borrowing minus the prior-close borrowing. A repaid loan shows as a negative
            // change.
            get { return this._borrowingOnMargin - this._priorBalances.BorrowingOnMargin; }
        }

        public decimal MarketValueOfSecurities
        {
            get { return this._marketValueOfSecurities; }
            set
            {
                if (this._marketValueOfSecurities != value)
                {
                    this._marketValueOfSecurities = value;
                    this.RaisePropertyChanged(MarketValueOfSecuritiesChangedEventArgs);
                }
            }
        }
        public decimal ChangeMarketValueOfSecurities
        {
            get { return this._marketValueOfSecurities - this._priorBalances.MarketValueOfSecurities; }
        }

        /// <summary>
        /// RcbRetail and CashAvailableToWithdraw raise by string name and have no Change companion.
        /// </summary>
        public decimal RcbRetail
        {
            get { return this._rcbRetail; }
            set
            {
                if (this._rcbRetail != value)
                {
                    this._rcbRetail = value;
                    this.RaisePropertyChanged("RcbRetail");
                }
            }
        }

        public decimal CashAvailableToWithdraw
        {
            get { return this._cashAvailableToWithdraw; }
            set
            {
                if (this._cashAvailableToWithdraw != value)
                {
                    this._cashAvailableToWithdraw = value;
                    this.RaisePropertyChanged("CashAvailableToWithdraw");
                }
            }
        }

        /// <summary>
        /// Has no equality check, so every assignment raises, even when the flag keeps its value.
        /// </summary>
        public bool DisplayReserveIndicator
        {
            get { return this._displayReserveIndicator; }
            set
            {
                this._displayReserveIndicator = value;
                this.RaisePropertyChanged("DisplayReserveIndicator");
            }
        }

        public decimal IntradayPendingMargin
        {
            // The intraday pending-margin figures have no Change companion.
            // IntradayPendingMarginPercentage is returned as stored, unlike
            // MarginEquityPercentage, which is divided by 100.
            get { return this._intradayPendingMargin; }
            set
            {
                if (this._intradayPendingMargin != value)
                {
                    this._intradayPendingMargin = value;
                    this.RaisePropertyChanged("IntradayPendingMargin");
                }
            }
        }

        public decimal IntradayPendingMarginPercentage
        {
            get { return this._intradayPendingMarginPercentage; }
            set
            {
                if (this._intradayPendingMarginPercentage != value)
                {
                    this._intradayPendingMarginPercentage = value;
                    this.RaisePropertyChanged("IntradayPendingMarginPercentage");
                }
            }
        }

        public decimal IntraUnCollectedBalance
        {
            get { return this._intraUnCollectedBalance; }
            set
            {
                if (this._intraUnCollectedBalance != value)
                {
                    this._intraUnCollectedBalance = value;
                    this.RaisePropertyChanged("IntraUnCollectedBalance");
                }
            }
        }

        public decimal MarginRate
        {
            // Read-only: the intraday snapshot's MarginRate divided by 100, so 8.5 becomes 0.085.
            // It raises nothing, because the snapshot's contents change outside this class's
            // setters.
            get { return (this._intraTimeBalances.MarginRate/100); }
        }

        public decimal MarketValue
        {
            get { return this._marketValue; }
            set
            {
                if (this._marketValue != value)
                {
                    this._marketValue = value;
                    this.RaisePropertyChanged("MarketValue");
                    // Raised alongside MarketValue because the display flag compares this value
                    // with AvailableToWithdraw.
                    this.RaisePropertyChanged("AvailableBalanceDisplayIndicator");
                }
            }
        }

        public decimal VestedValue
        {
            get { return this._vestedValue; }
            set
            {
                if (this._vestedValue != value)
                {
                    this._vestedValue = value;
                    this.RaisePropertyChanged("VestedValue");
                }
            }
        }

        // This is a convenience flag for the Data Binding on the UI
        public bool AvailableBalanceDisplayIndicator
        {
            // True when the withdrawable amount and the market value differ. For example, 800
            // against 1,000 gives true and 1,000 against 1,000 gives false. Both fields start at
            // zero, so a fresh instance reads false.
            get { return (this._availableToWithdraw != this._marketValue); }
        }

        /// <summary>
        /// The four trust figures are independent values. TrustTotal is assigned from outside and
        /// is not computed from the other three.
        /// </summary>
        public decimal TrustNetWorth
        {
            get { return this._trustNetWorth; }
            set
            {
                if (this._trustNetWorth != value)
                {
                    this._trustNetWorth = value;
                    this.RaisePropertyChanged("TrustNetWorth");
                }
            }
        }

        public decimal TrustPrincipalCash
        {
            get { return this._trustPrincipalCash; }
            set
            {
                if (this._trustPrincipalCash != value)
                {
                    this._trustPrincipalCash = value;
                    this.RaisePropertyChanged("TrustPrincipalCash");
                }
            }
        }

        public decimal TrustIncomeCash
        {
            get { return this._trustIncomeCash; }
            set
            {
                if (this._trustIncomeCash != value)
                {
                    this._trustIncomeCash = value;
                    this.RaisePropertyChanged("TrustIncomeCash");
                }
            }
        }

        public decimal TrustTotal
        {
            get { return this._trustTotal; }
            set
            {
                if (this._trustTotal != value)
                {
                    this._trustTotal = value;
                    this.RaisePropertyChanged("TrustTotal");
                }
            }
        }

        public decimal BrokerageLinkValue
        {
            get { return this._brokerageLinkValue; }
            set
            {
                if (this._brokerageLinkValue != value)
                {
                    this._brokerageLinkValue = value;
                    this.RaisePropertyChanged("BrokerageLinkValue");
                }
            }
        }

        /// <summary>
        /// Set separately from BrokerageLinkValue. Nothing here ties the flag to whether that value
        /// is zero.
        /// </summary>
        public bool IsBrokerageLinkValue
        {
            get { return this._isBrokerageLinkValue; }
            set
            {
                if (this._isBrokerageLinkValue != value)
                {
                    this._isBrokerageLinkValue = value;
                    this.RaisePropertyChanged("IsBrokerageLinkValue");
                }
            }
        }

        public string AccountNumber
        {
            get { return this._accountNumber; }
            set
            {
                // Has no equality check, so every assignment raises. Equals and GetHashCode use
                // this value, so changing it changes the instance's identity. Do not change it
                // while the object is held in a hash-based collection or used as a dictionary key.
                this._accountNumber = value;
                this.RaisePropertyChanged("AccountNumber");
            }
        }

        public string StatusMessage
        {
            get { return this._statusMessage; }
            set
            {
                // String inequality compares contents, so assigning an equal string raises
                // nothing, and null replacing null also counts as unchanged.
                if (this._statusMessage != value)
                {
                    this._statusMessage = value;
                    this.RaisePropertyChanged("StatusMessage");
                }
            }
        }

        public decimal AcctEquityPercent
        {
            get { return this._acctEquityPercent; }
            set
            {
                if (this._acctEquityPercent != value)
                {
                    this._acctEquityPercent = value;
                    // Raises one cached args object; there is no ChangeAcctEquityPercent
                    // companion.
                    this.RaisePropertyChanged(AcctEquityPercentChangedEventArgs);
                }
            }
        }

        public decimal AvailNoMarginImpact
        {
            get { return this._availNoMarginImpact; }
            set
            {
                if (this._availNoMarginImpact != value)
                {
                    this._availNoMarginImpact = value;
                    // Its argument array also names ChangeAvailNoMarginImpact, so the companion
                    // below is re-read with it.
                    this.RaisePropertyChanged(AvailNoMarginImpactChangedEventArgs);
                }
            }
        }
        public decimal ChangeAvailNoMarginImpact
        {
            // Goes through the public properties rather than the fields. The result is still
            // current minus the prior snapshot's AvailNoMarginImpact.
            get { return (this.AvailNoMarginImpact - this.PriorBalances.AvailNoMarginImpact); }
        }

        public decimal DailyMarkToMarket
        {
            get { return this._dailyMarkToMarket; }
            set
            {
                if (this._dailyMarkToMarket != value)
                {
                    this._dailyMarkToMarket = value;
                    this.RaisePropertyChanged(DailyMarkToMarketChangedEventArgs);
                }
            }
        }
        public decimal ChangeDailyMarkToMarket
        {
            // Current daily mark-to-market minus the prior snapshot's value. For example, -120 now
            // against 80 before gives -200.
            get { return (this.DailyMarkToMarket - this.PriorBalances.DailyMarkToMarket); }
        }

        public decimal Dividend
        {
            get { return this._dividend; }
            set
            {
                if (this._dividend != value)
                {
                    this._dividend = value;
                    // Dividend, CashDVPRVP and CashWhenIssue have no Change companion. Their
                    // arrays pair the property's own name with PendingActivityBalance because each
                    // is a term of that sum.
                    this.RaisePropertyChanged(DividendChangedEventArgs);
                }
            }
        }

        public decimal CashDVPRVP
        {
            get { return this._cashDVPRVP; }
            set
            {
                if (this._cashDVPRVP != value)
                {
                    this._cashDVPRVP = value;
                    this.RaisePropertyChanged(CashDVPRVPChangedEventArgs);
                }
            }
        }

        public decimal CashWhenIssue
        {
            get { return this._cashWhenIssue; }
            set
            {
                if (this._cashWhenIssue != value)
                {
                    this._cashWhenIssue = value;
                    this.RaisePropertyChanged(CashWhenIssueChangedEventArgs);
                }
            }
        }

        public decimal PendingActivityBalance 
        {
            // Computed on every read from six figures, with no backing field. For example,
            // UnsettledTrades 500, MarginBalance -200, ShortBalance 0, Dividend 25, CashDVPRVP 0
            // and CashWhenIssue 10 give 335. Each of those six setters lists
            // PendingActivityBalance in its event arguments so bound views re-read it.
            get { return (this.UnsettledTrades + this.MarginBalance + this.ShortBalance + this.Dividend + this.CashDVPRVP + this.CashWhenIssue); } 
        }

        #region ChangedEventArgs

        /// <summary>
        /// Built once per type and shared by all instances, so setters do not allocate a new args
        /// object for each raise. Each string must match its property name exactly for bindings to
        /// refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs HTBAccountIndicatorChangedEventArgs = new PropertyChangedEventArgs("HTBAccountIndicator");
        private static readonly PropertyChangedEventArgs DailyShortInterestChangedEventArgs = new PropertyChangedEventArgs("DailyShortInterest");
        private static readonly PropertyChangedEventArgs MTDShortInterestChangedEventArgs = new PropertyChangedEventArgs("MTDShortInterest");
        /// <summary>
        /// Must stay declared above the arrays that reuse it. Static field initializers run in
        /// textual order, so moving it below them would leave null entries in those arrays.
        /// </summary>
        private static readonly PropertyChangedEventArgs PendingActivityBalanceChangedEventArgs = new PropertyChangedEventArgs("PendingActivityBalance");
        private static readonly PropertyChangedEventArgs AcctEquityPercentChangedEventArgs = new PropertyChangedEventArgs("AcctEquityPercent");
        /// <summary>
        /// The array form lets one RaisePropertyChanged call carry both the value's name and its
        /// Change companion's name.
        /// </summary>
        private static readonly PropertyChangedEventArgs[] AvailNoMarginImpactChangedEventArgs = new[] {new PropertyChangedEventArgs("AvailNoMarginImpact"), new PropertyChangedEventArgs("ChangeAvailNoMarginImpact")};
        private static readonly PropertyChangedEventArgs[] DailyMarkToMarketChangedEventArgs = new[] { new PropertyChangedEventArgs("DailyMarkToMarket"), new PropertyChangedEventArgs("ChangeDailyMarkToMarket") };
        private static readonly PropertyChangedEventArgs[] ForCashTradesChangedEventArgs = new[] { new PropertyChangedEventArgs("ForCashTrades"), new PropertyChangedEventArgs("ChangeForCashTrades") };
        private static readonly PropertyChangedEventArgs[] TotalCashAndMarginChangedEventArgs = new[] { new PropertyChangedEventArgs("TotalCashAndMargin"), new PropertyChangedEventArgs("ChangeTotalCashAndMargin") };
        private static readonly PropertyChangedEventArgs[] SettledCashChangedEventArgs = new[] { new PropertyChangedEventArgs("SettledCash"), new PropertyChangedEventArgs("ChangeSettledCash") };
        private static readonly PropertyChangedEventArgs[] ForNonMarginSecuritiesChangedEventArgs = new[] { new PropertyChangedEventArgs("ForNonMarginSecurities"), new PropertyChangedEventArgs("ChangeForNonMarginSecurities") };
        private static readonly PropertyChangedEventArgs[] TotalAccountValueChangedEventArgs = new[] { new PropertyChangedEventArgs("TotalAccountValue"), new PropertyChangedEventArgs("ChangeTotalAccountValue") };
        private static readonly PropertyChangedEventArgs[] OptionsChangedEventArgs = new[] { new PropertyChangedEventArgs("Options"), new PropertyChangedEventArgs("ChangeOptions") };
        private static readonly PropertyChangedEventArgs[] OptionsInTheMoneyChangedEventArgs = new[] { new PropertyChangedEventArgs("OptionsInTheMoney"), new PropertyChangedEventArgs("ChangeOptionsInTheMoney") };
        private static readonly PropertyChangedEventArgs[] HeldShortChangedEventArgs = new[] { new PropertyChangedEventArgs("HeldShort"), new PropertyChangedEventArgs("ChangeHeldShort") };
        /// <summary>
        /// Pairs CashSpreadReserve with its Change companion, which applies the
        /// missing-prior-counts-as-zero rule.
        /// </summary>
        private static readonly PropertyChangedEventArgs[] CashSpreadReserveChangedEventArgs = new[] { new PropertyChangedEventArgs("CashSpreadReserve"), new PropertyChangedEventArgs("ChangeCashSpreadReserve") };
        private static readonly PropertyChangedEventArgs[] HeldInMarginChangedEventArgs = new[] { new PropertyChangedEventArgs("HeldInMargin"), new PropertyChangedEventArgs("ChangeHeldInMargin") };
        private static readonly PropertyChangedEventArgs[] ForMarginTradesChangedEventArgs = new[] { new PropertyChangedEventArgs("ForMarginTrades"), new PropertyChangedEventArgs("ChangeForMarginTrades") };
        private static readonly PropertyChangedEventArgs[] ForCorporateBondsChangedEventArgs = new[] { new PropertyChangedEventArgs("ForCorporateBonds"), new PropertyChangedEventArgs("ChangeForCorporateBonds") };
        private static readonly PropertyChangedEventArgs[] ForMunicipalBondsChangedEventArgs = new[] { new PropertyChangedEventArgs("ForMunicipalBonds"), new PropertyChangedEventArgs("ChangeForMunicipalBonds") };
        private static readonly PropertyChangedEventArgs[] ForGovernmentBondsChangedEventArgs = new[] { new PropertyChangedEventArgs("ForGovernmentBonds"), new PropertyChangedEventArgs("ChangeForGovernmentBonds") };
        private static readonly PropertyChangedEventArgs[] HouseCallSurplusChangedEventArgs = new[] { new PropertyChangedEventArgs("HouseCallSurplus"), new PropertyChangedEventArgs("ChangeHouseCallSurplus") };
        private static readonly PropertyChangedEventArgs[] ExchangeCallSurplusChangedEventArgs = new[] { new PropertyChangedEventArgs("ExchangeCallSurplus"), new PropertyChangedEventArgs("ChangeExchangeCallSurplus") };
        private static readonly PropertyChangedEventArgs[] PrecMetalMktValueChangedEventArgs = new[] { new PropertyChangedEventArgs("PrecMetalMktValue"), new PropertyChangedEventArgs("ChangePrecMetalMktValue") };
        private static readonly PropertyChangedEventArgs[] AvailableToWithdrawChangedEventArgs = new[] { new PropertyChangedEventArgs("AvailableToWithdraw"), new PropertyChangedEventArgs("ChangeAvailableToWithdraw") };
        private static readonly PropertyChangedEventArgs[] FederalCallChangedEventArgs = new[] { new PropertyChangedEventArgs("FederalCall"), new PropertyChangedEventArgs("ChangeFederalCall") };
        private static readonly PropertyChangedEventArgs[] CashChangedEventArgs = new[] { new PropertyChangedEventArgs("Cash"), new PropertyChangedEventArgs("ChangeCash") };
        private static readonly PropertyChangedEventArgs[] CashMarketValueChangedEventArgs = new[] { new PropertyChangedEventArgs("CashMarketValue"), new PropertyChangedEventArgs("ChangeCashMarketValue") };
        private static readonly PropertyChangedEventArgs[] CoreMoneyMarketChangedEventArgs = new[] { new PropertyChangedEventArgs("CoreMoneyMarket"), new PropertyChangedEventArgs("ChangeCoreMoneyMarket") };
        private static readonly PropertyChangedEventArgs[] MoneyMarketBalanceChangedEventArgs = new[] { new PropertyChangedEventArgs("MoneyMarketBalance"), new PropertyChangedEventArgs("ChangeMoneyMarketBalance") };
        private static readonly PropertyChangedEventArgs[] OtherMoneyMarketChangedEventArgs = new[] { new PropertyChangedEventArgs("OtherMoneyMarket"), new PropertyChangedEventArgs("ChangeOtherMoneyMarket") };
        private static readonly PropertyChangedEventArgs[] DayTradeBuyingPowerChangedEventArgs = new[] { new PropertyChangedEventArgs("DayTradeBuyingPower"), new PropertyChangedEventArgs("ChangeDayTradeBuyingPower") };
        private static readonly PropertyChangedEventArgs[] DayTradeCallAmountChangedEventArgs = new[] { new PropertyChangedEventArgs("DayTradeCallAmount"), new PropertyChangedEventArgs("ChangeDayTradeCallAmount") };
        private static readonly PropertyChangedEventArgs[] BorrowingOnMarginChangedEventArgs = new[] { new PropertyChangedEventArgs("BorrowingOnMargin"), new PropertyChangedEventArgs("ChangeBorrowingOnMargin") };
        private static readonly PropertyChangedEventArgs[] MarketValueOfSecuritiesChangedEventArgs = new[] { new PropertyChangedEventArgs("MarketValueOfSecurities"), new PropertyChangedEventArgs("ChangeMarketValueOfSecurities") };
        /// <summary>
        /// These three arrays hold the property's own name plus the single shared
        /// PendingActivityBalance args instance.
        /// </summary>
        private static readonly PropertyChangedEventArgs[] DividendChangedEventArgs = new[] { new PropertyChangedEventArgs("Dividend"), PendingActivityBalanceChangedEventArgs };
        private static readonly PropertyChangedEventArgs[] CashDVPRVPChangedEventArgs = new[] { new PropertyChangedEventArgs("CashDVPRVP"), PendingActivityBalanceChangedEventArgs };
        private static readonly PropertyChangedEventArgs[] CashWhenIssueChangedEventArgs = new[] { new PropertyChangedEventArgs("CashWhenIssue"), PendingActivityBalanceChangedEventArgs };
        /// <summary>
        /// These arrays hold three names because each of these terms has a Change companion and
        /// also feeds PendingActivityBalance.
        /// </summary>
        private static readonly PropertyChangedEventArgs[] UnsettledTradesChangedEventArgs = new[] { new PropertyChangedEventArgs("UnsettledTrades"), new PropertyChangedEventArgs("ChangeUnsettledTrades"), PendingActivityBalanceChangedEventArgs };
        private static readonly PropertyChangedEventArgs[] ShortBalanceChangedEventArgs = new[] { new PropertyChangedEventArgs("ShortBalance"), new PropertyChangedEventArgs("ChangeShortBalance"), PendingActivityBalanceChangedEventArgs };
        private static readonly PropertyChangedEventArgs[] MarginBalanceChangedEventArgs = new[] { new PropertyChangedEventArgs("MarginBalance"), new PropertyChangedEventArgs("ChangeMarginBalance"), PendingActivityBalanceChangedEventArgs };

        #endregion ChangedEventArgs


        #region Equality Members

        /// <summary>
        /// Two AccountBalances are equal when their AccountNumber strings match by ordinal
        /// comparison, and two instances whose numbers are both null also count as equal. Any other
        /// argument, including null, goes to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AccountBalances)
            {
                // The type test above already succeeded, so ab is not null here.
                AccountBalances ab = obj as AccountBalances;
                return string.Equals(AccountNumber, ab.AccountNumber);
            }

            // Reached for null or any object that is not an AccountBalances.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // A null account number hashes to 0, which keeps two null-numbered instances, equal
            // under Equals, in the same bucket. Otherwise it uses the string's own hash, which
            // agrees with ordinal string equality.
            return AccountNumber == null ? 0 : AccountNumber.GetHashCode();
        }
        #endregion
    }
}
