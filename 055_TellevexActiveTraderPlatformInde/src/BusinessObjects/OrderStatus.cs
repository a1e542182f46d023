/*
 * Holds one order's status as a bindable view model: raw codes and values (status, action, price
 * type, quantities, currency fields) are stored in fields whose setters raise change notifications
 * only when the value actually changes. Display text such as DisplaySymbol, Description,
 * StatusDescription and PriceType is never stored; it is rebuilt on every read from those codes,
 * so a setter must also re-announce any derived property that reads its field. UpdateOrderDetails
 * refreshes an instance from a newer copy of the same order and merges its option legs and
 * executions. UpdateCurrencyExchangeFields and UpdateAutoFxExecutions fold a linked currency
 * exchange order into this one. The tax lot collection is watched so that the unspecified-share
 * message follows edits. Two instances are equal when their account and order numbers match.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Represents the current status and other details for an order.
    /// Implementation follows the MVVM pattern; 
    /// the standard INotifyPropertyChanged interface is implemented to allow this class to serve as a view 
    /// model for MVVM style development.
    /// </summary>
    public partial class OrderStatus : ObservableObject, IDisposable
    {
        #region Constants

        /// <summary>
        /// Message shown when no trigger price is available
        /// </summary>
        private const string TriggerPriceNotAvailableMessage = "Data not available";

        /// <summary>
        /// Name of the status property used to raise property changed notifications
        /// </summary>
        public const string StatusPropertyName = "Status";

        /// <summary>
        /// Description of the order status
        /// </summary>
        public const string StatusDescriptionPropertyName = "StatusDescription";

        /// <summary>
        /// CUSIP or SEDOL depending on the security
        /// </summary>
        public const string CusipSedolPropertyName = "CusipSedol";

        /// <summary>
        /// Tax lots associated with this order
        /// </summary>
        public const string TaxLotsPropertyName = "TaxLots";

        /// <summary>
        /// Local indicator of whether this order has unspecified shares or not
        /// </summary>
        public const string HasUnspecifiedSharesMessagePropertyName = "HasUnspecifiedSharesMessage";

        /// <summary>
        /// Message to inform the user that there are unspecified shares associated with this order
        /// </summary>
        public const string UnspecifiedSharesMessagePropertyName = "UnspecifiedSharesMessage";

        /// <summary>
        /// Indicates whether tax lots are available to use or not
        /// </summary>
        public const string TaxLotsAvailablePropertyName = "TaxLotsAvailable";
        /// <summary>
        /// Property-name strings for the trailing-stop notifications; the static event-argument
        /// objects below are built from them, so a renamed property needs its constant renamed too
        /// or bound views stop refreshing.
        /// </summary>
        public const string IsOpenTrailPropertyName = "IsOpenTrail";
        public const string TrailToolTipTextPropertyName = "TrailToolTipText";
        public const string TrailToolTipTimePropertyName = "TrailToolTipTime";
        
        #endregion

        /// <summary>
        /// Shared, pre-built event arguments let the setters announce a change without allocating a
        /// new PropertyChangedEventArgs each time; elsewhere the code passes plain name strings to
        /// RaisePropertyChanged instead, and both forms are in use.
        /// </summary>
        private static PropertyChangedEventArgs StatusPropertyChangedEventArgs = new PropertyChangedEventArgs(StatusPropertyName);

        private static PropertyChangedEventArgs StatusDescriptionPropertyChangedEventArgs = new PropertyChangedEventArgs(StatusDescriptionPropertyName);

        private static PropertyChangedEventArgs CusipSedolPropertyChangedEventArgs = new PropertyChangedEventArgs(CusipSedolPropertyName);

        private static PropertyChangedEventArgs TaxLotsPropertyChangedEventArgs = new PropertyChangedEventArgs(TaxLotsPropertyName);

        private static PropertyChangedEventArgs HasUnspecifiedSharesMessagePropertyChangedEventArgs = new PropertyChangedEventArgs(HasUnspecifiedSharesMessagePropertyName);

        private static PropertyChangedEventArgs UnspecifiedSharesMessagePropertyChangedEventArgs = new PropertyChangedEventArgs(UnspecifiedSharesMessagePropertyName);

        private static PropertyChangedEventArgs TaxLotsAvailablePropertyChangedEventArgs = new PropertyChangedEventArgs(TaxLotsAvailablePropertyName);

        private static PropertyChangedEventArgs IsOpenTrailPropertyChangedEventArgs = new PropertyChangedEventArgs(IsOpenTrailPropertyName);

        private static PropertyChangedEventArgs TrailToolTipTextPropertyChangedEventArgs = new PropertyChangedEventArgs(TrailToolTipTextPropertyName);

        private static PropertyChangedEventArgs TrailToolTipTimePropertyChangedEventArgs = new PropertyChangedEventArgs(TrailToolTipTimePropertyName);

        /// <summary>
        /// Built from a literal rather than a constant, so this text must stay identical to the
        /// IsCancelDateValid property name; the Status and CancelDate setters both raise it because
        /// that getter reads both fields.
        /// </summary>
        private static readonly PropertyChangedEventArgs IsCancelDateValidPropertyChangedEventArgs = new PropertyChangedEventArgs("IsCancelDateValid");

        #region Book Keeping variables

        /// <summary>
        /// Backing list for Executions, created empty in the constructor so UpdateOrderDetails can
        /// append merged executions without first checking for null.
        /// </summary>
        private ObservableCollection<OrderExecution> _executions;

        /// <summary>
        /// Executions taken from a linked currency exchange order; UpdateAutoFxExecutions appends
        /// to this list, and CurrencyExchangeExecutions returns it when HasAutoCurrencyExchange is
        /// set and the order itself is not a currency exchange.
        /// </summary>
        private ObservableCollection<OrderExecution> _autoFXExecutions;

        /// <summary>
        /// Child orders, one per leg; each leg is a full OrderStatus. Description walks this list
        /// for complex option orders, and UpdateOrderDetails merges new legs into it, matching them
        /// by symbol.
        /// </summary>
        private ObservableCollection<OrderStatus> _multiLegOptionOrderLegs;

        /// <summary>
        /// Identifies the Tax Lots that are associated with this order.
        /// </summary>
        private ObservableCollection<TaxLot> _taxLots;

        /// <summary>
        /// Raw status code compared against literals: StatusDescription switches on it,
        /// IsCancelDateValid, TaxLotsAvailable and IsVerifiedCancelled test it for "7", and
        /// IsOpenTrail tests it for "3" or "84".
        /// </summary>
        private string _status;

        /// <summary>
        /// Free text appended under the symbol in DisplaySymbol for the three conditional trade
        /// types; UpdateOrderDetails copies it only while it is still null or empty, so the first
        /// non-empty value is kept.
        /// </summary>
        private string _conditionalOrderType;
        
        /// <summary>
        /// Price type code read by TradeOrderType, GetPriceType, PriceType, IsTrail and, through
        /// the field itself, TrailToolTipHeader; the codes handled in this class are M, MC, L, LD,
        /// OB, S, SL, TS and TL.
        /// </summary>
        private string _priceTypeCode;

        private string _priceTypeDescription;
        
        /// <summary>
        /// Filled quantity; for the partial-fill statuses, StatusDescription prints it beside
        /// TradeQuantity as "executed OF trade".
        /// </summary>
        private double _executedQuantity;
        
        /// <summary>
        /// Ordered quantity; GetNumSharesUnspecified subtracts the summed tax lot quantities from
        /// it, and GetTradeQuantity formats it by security type for Description.
        /// </summary>
        private double _tradeQuantity;
        
        private double _averagePrice;

        private string _orderStatusDescription;

        /// <summary>
        /// Kept as text rather than a number; every display path sends it through ConvertValue or
        /// ConvertInternationalValue, which return an empty string when the text cannot be
        /// converted.
        /// </summary>
        private string _limitPrice;

        private string _stopPrice;
        
        private double _trailingValueAmount;

        /// <summary>
        /// Indicator "D" selects the dollar form: TradeOrderType returns the Amount order types for
        /// it and TrailingValueAmountDescription adds a "$" prefix. "P" adds a "%" suffix, and any
        /// other value is treated as a percentage by TradeOrderType.
        /// </summary>
        private string _trailingValueIndicator;

        /// <summary>
        /// Reference-price code mapped by TrailingValueDescription: "T" becomes Last, "B" becomes
        /// Bid and "A" becomes Ask; any other value gives no text.
        /// </summary>
        private string _trailingValueType;
        
        private string _conditionCode;
        
        /// <summary>
        /// Set by UpdateOrderDetails to whether the merged Executions list holds at least one entry
        /// after the merge.
        /// </summary>
        private bool _executionsDownloaded;

        private bool _autoFxExecutionsDownloaded;
    
        /// <summary>
        /// Set from the primary order in UpdateOrderDetails and cleared by
        /// UpdateCurrencyExchangeFields once a linked exchange with valid quantities has been
        /// merged; together with HasAutoCurrencyExchange it decides whether Description adds a
        /// currency exchange line.
        /// </summary>
        private bool _hasLatendFXOrder;

        /// <summary>
        /// Turned on by UpdateCurrencyExchangeFields; it routes CurrencyExchangeExecutions to
        /// AutoFXExecutions and marks an international order as having a completed linked exchange.
        /// </summary>
        private bool _hasAutoCurrencyExchange;

        /// <summary>
        /// Action code whose prefix drives TradeAction and option action text: "B…" for buys, "S…"
        /// for sells (with "SH" for a short sale), and "EF" for mutual fund exchanges. Those
        /// getters call StartsWith on it, so it must be set before they are read.
        /// </summary>
        private string _actionCode;

        private string _actionDescription;
        
        /// <summary>
        /// Time-in-force text; TimeInForceDescription shortens only the exact value "Good 'til
        /// Canceled" to "GTC" and passes every other value through unchanged.
        /// </summary>
        private string _timeInForce;

        private string _orderNumber;
        
        private string _fBSIOrderNum;

        private string _accountNumber;

        /// <summary>
        /// Quantity type for mutual funds: "D" selects the dollar actions and dollar formatting,
        /// and "S" selects the share actions and adds a " Shares" suffix; TradeAction calls Equals
        /// on it for mutual fund sells and exchanges, so it must be non-null there.
        /// </summary>
        private string _qtyType;

        /// <summary>
        /// Account type held as a description; BrokerageAccountType maps the exact strings Cash,
        /// Margin and Short to single-letter codes.
        /// </summary>
        private string _tradeType;
        
        private DateTime _orderDateTime;

        /// <summary>
        /// DateTime.MinValue, the default for a field that was never assigned, means there is no
        /// cancel date; IsCancelDateValid tests for exactly that value.
        /// </summary>
        private DateTime _cancelDate;

        private string _marketSession;

        private bool _isBasketOrder;

        private string _basketName;

        private bool _isComplexOption;

        private string _complexOptionType;
            
        private bool _isConditionalOrder;
        
        private string _contingentDescription;
        
        private string _destination;
        
        private string _optionType;

        /// <summary>
        /// Security category behind the IsEquity, IsOption, IsFixedIncome, IsMutualFund,
        /// IsInternational and IsCurrencyExchange checks, which choose the formatting branch in
        /// nearly every description getter.
        /// </summary>
        private SecurityType _securityType;
        
        private ConditionalTrade.ConditionalTradeType _conditionalTradeType;

        private string _replaceOrderQueryParameters;

        /// <summary>
        /// Yield/price flag for limit orders: "Y" produces Yield Limit text and "R" produces Limit
        /// Coupon text with no price, in GetPriceType; PriceType tests only for "Y".
        /// </summary>
        private string _priceYield;

        private bool _cancelIndicator;

        /// <summary>
        /// For complex option limit orders, PriceType shows "D" as Net Debit, "C" as Net Credit and
        /// "E" as Even; any other value leaves the price type blank.
        /// </summary>
        private string _debitCreditEvenIndicator;

        /// <summary>
        /// Currency of the source side when the order is itself a currency exchange; DisplaySymbol
        /// prints it as "FROM to TO". ConvertInternationalValue also uses it as the suffix on
        /// international prices.
        /// </summary>
        private string _fromCurrencyCode;

        /// <summary>
        /// Source currency of a linked exchange; UpdateCurrencyExchangeFields copies the linked
        /// order's FromCurrencyCode into this field, and GetCurrencyExchangeDescription reads it
        /// when describing an auto exchange.
        /// </summary>
        private string _fromCurrencyCodeForAutoFX;

        /// <summary>
        /// Currency symbol stored as HTML-encoded text; WebUtility.HtmlDecode turns it into the
        /// displayed symbol before it is prefixed to an amount.
        /// </summary>
        private string _fromCurrencyUnicode;

        private string _fromCurrencyUnicodeForAutoFX;

        /// <summary>
        /// Exchange amount kept as text; it is parsed with double.TryParse under the current
        /// culture, both when merging a linked order and when building the exchange description.
        /// </summary>
        private string _fromQuantity;

        /// <summary>
        /// Fallback text that GetCurrencyExchangeDescription shows whenever the from and to
        /// quantities do not both parse to non-zero numbers.
        /// </summary>
        private string _fXOrderText;

        private bool _hasLinkedOrder;

        private bool _isLadderOrder;

        private bool _isPrimaryConditionalOrder;

        private bool _isQuotable;

        private bool _levelOneAccountIndicator;

        private string _linkedOrderNumber;

        private string _portfolioReviewIndicator;

        private string _portfolioReviewType;

        /// <summary>
        /// Compared case-sensitively with "GBp" by IsMinorCurrency, which calls Equals on it, so it
        /// must be non-null wherever international prices are formatted.
        /// </summary>
        private string _priceCurrencyCode;
        
        private bool _replaceIndicator;

        private string _routingCode;

        private string _secondaryConditionalOrderNumber;

        private string _toCurrencyCode;

        private string _toCurrencyUnicode;

        private string _toQuantity;

        private string _tradeRouteIndicator;

        /// <summary>
        /// The traded instrument. Symbol and CusipSedol return an empty string when it is null, but
        /// DisplaySymbol for complex options and GetOptionDescription dereference it directly.
        /// </summary>
        private Security _security;

        /// <summary>
        /// Target fund of a mutual fund exchange; GetPriceType prints its Symbol after "to" when
        /// ActionCode is "EF", so it must be set for those orders.
        /// </summary>
        private Security _exchangeSecurity;
        
        /// <summary>
        /// Indicator of whether tax lots are available to use or not.
        /// </summary>
        private bool _taxLotsAvailable;
        
        private string _marketplaceCode;

        /// <summary>
        /// Null means no display quantity was supplied; IsDisplayQuantityValid reports exactly
        /// that.
        /// </summary>
        private Nullable<decimal> _displayQty;

        private double _discretionaryAmt;

        private bool _isPegged;

        private bool _isHidden;

        /// <summary>
        /// Null means no quantity was supplied; IsQuantityValid is false only for null, so zero is
        /// still reported as valid.
        /// </summary>
        private Nullable<decimal> _quantity;

        private string _statusMessage;

        private ResponseStatusCode _cancelOrderStatus;

        /// <summary>
        /// Text and time behind the trailing-stop tooltip; the LimitPrice setter refreshes both on
        /// every assignment.
        /// </summary>
        private string _toolTipText;

        private string _toolTipTime;

        #endregion

        #region Constructor

        /// <summary>
        /// The four collections start empty rather than null, so the merge methods and the tax lot
        /// math can run on a newly constructed instance. The tax lot change handler is hooked here,
        /// and Dispose is where it is removed.
        /// </summary>
        public OrderStatus()
        {
            _executions = new ObservableCollection<OrderExecution>();

            _autoFXExecutions = new ObservableCollection<OrderExecution>();

            _multiLegOptionOrderLegs = new ObservableCollection<OrderStatus>();

            _taxLots = new ObservableCollection<TaxLot>();

            // Any add, remove or replace on the tax lot list re-announces the two
            // unspecified-share properties, whose getters recompute their values when read.
            this._taxLots.CollectionChanged += this.TaxLotsCollectionChanged;
        }

        #endregion

        #region Public methods

        #region Get/set methods

        /// <summary>
        /// Gets the symbol the order status pertains to.
        /// </summary>
        public string Symbol
        {
            get
            {
                // A missing Security yields an empty symbol instead of an exception.
                // UpdateOrderDetails relies on this when it matches legs by symbol, so all legs
                // without a security share the symbol "".
                if (Security != null)
                {
                    return Security.Symbol;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the security symbol for this instrument
        /// taking into account multi-leg options
        /// </summary>
        public string DisplaySymbol
        {
            get
            {
                // Builds a label of one or more lines: the first line comes from the instrument,
                // and each tag (strategy type, LADDER, conditional type, CONTINGENT) adds a
                // further line. For example, a complex option with no contract symbol, Symbol
                // "XYZ", ComplexOptionType "spread" and IsLadderOrder set renders as "XYZ",
                // "SPREAD", "LADDER" on three lines.
                StringBuilder displaySymbol = new StringBuilder();

                // A currency exchange has no meaningful instrument symbol, so the label is built
                // from the two currency codes instead, such as "USD to EUR".
                if (IsCurrencyExchange)
                {
                    displaySymbol.Append(this.FromCurrencyCode + " to " + this.ToCurrencyCode);
                }
                else
                {
                    if (IsComplexOption)
                    {
                        // For complex options the contract symbol is preferred and the underlying
                        // Symbol is the fallback; Security must be non-null here and
                        // ComplexOptionType must be non-null for ToUpper.
                        string strategyName = Security.OptionContractSymbol;
                       
                        displaySymbol.Append(string.IsNullOrEmpty(strategyName) ? Symbol : strategyName);
                        displaySymbol.Append(Environment.NewLine);
                        displaySymbol.Append(ComplexOptionType.ToUpper());
                    }
                    else
                    {
                        // An empty symbol falls back to the CUSIP. When Security itself is null,
                        // Symbol is empty and this branch reads Security.Cusip, so orders that are
                        // not currency exchanges need a Security to render a label.
                        displaySymbol.Append(!string.IsNullOrEmpty(Symbol) ? Symbol : Security.Cusip);
                    }
                }

                // check for LadderOrder
                if (IsLadderOrder)
                {
                    displaySymbol.Append(Environment.NewLine);
                    displaySymbol.Append("LADDER");
                }

                // For the three conditional trade types, the raw ConditionalOrderType text goes on
                // its own line; other types add nothing here.
                if (IsOneCancelsTheOther || IsOneTriggersTheOther || IsOneTriggersOneCancelsTheOther)
                {
                    displaySymbol.Append(Environment.NewLine);
                    displaySymbol.Append(ConditionalOrderType);
                }

                // check if order is multi contingent or contingent
                if (this.IsContingent)
                {
                    displaySymbol.Append(Environment.NewLine);
                    displaySymbol.Append("CONTINGENT");
                }
                else if (this.IsMultiContingent)
                {
                    displaySymbol.Append(Environment.NewLine);
                    displaySymbol.Append("MULTI-");
                    displaySymbol.Append(Environment.NewLine);
                    displaySymbol.Append("CONTINGENT");
                }

                return displaySymbol.ToString();
            }
        }

        public string Status
        {
            get
            {
                return this._status;
            }

            set
            {
                // These getters read Status, so changing it re-announces StatusDescription,
                // IsOpenTrail and IsCancelDateValid together with Status itself.
                if (this._status != value)
                {
                    this._status = value;

                    this.RaisePropertyChanged(StatusPropertyChangedEventArgs);
                    this.RaisePropertyChanged(StatusDescriptionPropertyChangedEventArgs);
                    this.RaisePropertyChanged(IsOpenTrailPropertyChangedEventArgs);
                    this.RaisePropertyChanged(IsCancelDateValidPropertyChangedEventArgs);
                }
            }
        }

        public Security Security
        {
            get
            {
                return this._security;
            }

            set
            {
                // CusipSedol is computed from Security, so it is re-announced alongside Security
                // whenever the reference changes.
                if (this._security != value)
                {
                    this._security = value;

                    this.RaisePropertyChanged("Security");
                    this.RaisePropertyChanged(CusipSedolPropertyChangedEventArgs);
                }
            }
        }

        public Security ExchangeSecurity
        {
            get
            {
                return this._exchangeSecurity;
            }

            set
            {
                if (this._exchangeSecurity != value)
                {
                    this._exchangeSecurity = value;

                    this.RaisePropertyChanged("ExchangeSecurity");
                }
            }
        }

        public string ActionCode
        {
            get
            {
                return this._actionCode;
            }

            set
            {
                if (this._actionCode != value)
                {
                    this._actionCode = value;

                    this.RaisePropertyChanged("ActionCode");
                }
            }
        }

        public string ActionDescription
        {
            get
            {
                return this._actionDescription;
            }

            set
            {
                if (this._actionDescription != value)
                {
                    this._actionDescription = value;

                    this.RaisePropertyChanged("ActionDescription");
                }
            }
        }

        public string TimeInForce
        {
            get
            {
                return this._timeInForce;
            }

            set
            {
                if (this._timeInForce != value)
                {
                    this._timeInForce = value;

                    this.RaisePropertyChanged("TimeInForce");
                }
            }
        }

        public string OrderNumber
        {
            get
            {
                return this._orderNumber;
            }

            set
            {
                if (this._orderNumber != value)
                {
                    this._orderNumber = value;

                    this.RaisePropertyChanged("OrderNumber");
                }
            }
        }

        public string FBSIOrderNum
        {
            get
            {
                return this._fBSIOrderNum;
            }

            set
            {
                if (this._fBSIOrderNum != value)
                {
                    this._fBSIOrderNum = value;

                    this.RaisePropertyChanged("FBSIOrderNum");
                }
            }
        }

        public string AccountNumber
        {
            get
            {
                return this._accountNumber;
            }

            set
            {
                if (this._accountNumber != value)
                {
                    this._accountNumber = value;

                    this.RaisePropertyChanged("AccountNumber");
                }
            }
        }

        public ObservableCollection<OrderExecution> Executions
        {
            get
            {
                return this._executions;
            }

            set
            {
                // Replacing the list re-announces the view built from it:
                // CurrencyExchangeExecutions for a currency exchange order (which returns this
                // list), otherwise TotalValue (which sums it). Adding to the existing list does
                // not go through this setter, so UpdateOrderDetails raises those notifications
                // itself.
                if (this._executions != value)
                {
                    this._executions = value;

                    this.RaisePropertyChanged("Executions");

                    if (this.IsCurrencyExchange)
                    {
                        this.RaisePropertyChanged("CurrencyExchangeExecutions");
                    }
                    else
                    {
                        this.RaisePropertyChanged("TotalValue");
                    }
                }
            }
        }

        public ObservableCollection<OrderExecution> AutoFXExecutions
        {
            get
            {
                return this._autoFXExecutions;
            }

            set
            {
                if (this._autoFXExecutions != value)
                {
                    this._autoFXExecutions = value;

                    this.RaisePropertyChanged("AutoFXExecutions");

                    // Only when HasAutoCurrencyExchange is set can CurrencyExchangeExecutions
                    // return this list, so that is the only case where the derived property is
                    // raised.
                    if (this.HasAutoCurrencyExchange)
                    {
                        this.RaisePropertyChanged("CurrencyExchangeExecutions");
                    }
                }
            }
        }

        public bool ExecutionsDownloaded
        {
            get
            {
                return this._executionsDownloaded;
            }

            set
            {
                if (this._executionsDownloaded != value)
                {
                    this._executionsDownloaded = value;

                    this.RaisePropertyChanged("ExecutionsDownloaded");
                }
            }
        }

        public bool AutoFXExecutionsDownloaded
        {
            get
            {
                return this._autoFxExecutionsDownloaded;
            }

            set
            {
                if (this._autoFxExecutionsDownloaded != value)
                {
                    this._autoFxExecutionsDownloaded = value;

                    this.RaisePropertyChanged("AutoFXExecutionsDownloaded");
                    // CurrencyExchangeExecutions is raised as well so that views bound to the
                    // exchange list refresh when the download state flips.
                    this.RaisePropertyChanged("CurrencyExchangeExecutions");
                }
            }
        }

        public string OrderStatusDescription
        {
            get
            {
                return this._orderStatusDescription;
            }

            set
            {
                if (this._orderStatusDescription != value)
                {
                    this._orderStatusDescription = value;

                    this.RaisePropertyChanged("OrderStatusDescription");
                }
            }
        }

        public string PriceTypeCode
        {
            get
            {
                return this._priceTypeCode;
            }

            set
            {
                if (this._priceTypeCode != value)
                {
                    this._priceTypeCode = value;

                    this.RaisePropertyChanged("PriceTypeCode");
                    // TrailToolTipHeader reads the price type code field directly, so it must be
                    // re-announced whenever the code changes.
                    this.RaisePropertyChanged("TrailToolTipHeader");
                }
            }
        }

        public string PriceTypeDescription
        {
            get
            {
                return this._priceTypeDescription;
            }

            set
            {
                if (this._priceTypeDescription != value)
                {
                    this._priceTypeDescription = value;

                    this.RaisePropertyChanged("PriceTypeDescription");
                }
            }
        }

        public string QtyType
        {
            get
            {
                return this._qtyType;
            }

            set
            {
                if (this._qtyType != value)
                {
                    this._qtyType = value;

                    this.RaisePropertyChanged("QtyType");
                }
            }
        }

        public string TradeType
        {
            get
            {
                return this._tradeType;
            }

            set
            {
                if (this._tradeType != value)
                {
                    this._tradeType = value;

                    this.RaisePropertyChanged("TradeType");
                }
            }
        }

        public DateTime OrderDateTime
        {
            get
            {
                return this._orderDateTime;
            }

            set
            {
                if (this._orderDateTime != value)
                {
                    this._orderDateTime = value;

                    this.RaisePropertyChanged("OrderDateTime");
                }
            }
        }

        public DateTime CancelDate
        {
            get
            {
                return this._cancelDate;
            }

            set
            {
                if (this._cancelDate != value)
                {
                    this._cancelDate = value;

                    this.RaisePropertyChanged("CancelDate");
                    // IsCancelDateValid compares CancelDate with DateTime.MinValue, so it has to
                    // be re-announced with every change of the date.
                    this.RaisePropertyChanged(IsCancelDateValidPropertyChangedEventArgs);
                }
            }
        }

        public string MarketSession
        {
            get
            {
                return this._marketSession;
            }

            set
            {
                if (this._marketSession != value)
                {
                    this._marketSession = value;

                    this.RaisePropertyChanged("MarketSession");
                }
            }
        }

        public bool IsBasketOrder
        {
            get
            {
                return this._isBasketOrder;
            }

            set
            {
                if (this._isBasketOrder != value)
                {
                    this._isBasketOrder = value;

                    this.RaisePropertyChanged("IsBasketOrder");
                }
            }
        }

        public string BasketName
        {
            get
            {
                return this._basketName;
            }

            set
            {
                if (this._basketName != value)
                {
                    this._basketName = value;

                    this.RaisePropertyChanged("BasketName");
                }
            }
        }

        public bool IsComplexOption
        {
            get
            {
                return this._isComplexOption;
            }

            set
            {
                if (this._isComplexOption != value)
                {
                    this._isComplexOption = value;

                    this.RaisePropertyChanged("IsComplexOption");
                }
            }
        }

        public string ComplexOptionType
        {
            get
            {
                return this._complexOptionType;
            }

            set
            {
                if (this._complexOptionType != value)
                {
                    this._complexOptionType = value;

                    this.RaisePropertyChanged("ComplexOptionType");
                }
            }
        }

        public bool IsConditionalOrder
        {
            get
            {
                return this._isConditionalOrder;
            }

            set
            {
                if (this._isConditionalOrder != value)
                {
                    this._isConditionalOrder = value;

                    this.RaisePropertyChanged("IsConditionalOrder");
                }
            }
        }

        public string ConditionalOrderType
        {
            get
            {
                return this._conditionalOrderType;
            }

            set
            {
                if (this._conditionalOrderType != value)
                {
                    this._conditionalOrderType = value;

                    this.RaisePropertyChanged("ConditionalOrderType");
                }
            }
        }

        public string ContingentDescription
        {
            get
            {
                return this._contingentDescription;
            }

            set
            {
                if (this._contingentDescription != value)
                {
                    this._contingentDescription = value;

                    this.RaisePropertyChanged("ContingentDescription");
                }
            }
        }

        public string Destination
        {
            get
            {
                return this._destination;
            }

            set
            {
                if (this._destination != value)
                {
                    this._destination = value;

                    this.RaisePropertyChanged("Destination");
                }
            }
        }

        public bool IsTrailingStopOrderType
        {
            get
            {
                // The four order types cover both outcomes of each trailing code in
                // TradeOrderType, so this is true exactly when PriceTypeCode is "TL" or "TS",
                // whatever TrailingValueIndicator holds. For example, "TS" with indicator "P" maps
                // to TrailingStopLossPercent, which gives true.
                return this.TradeOrderType.Equals(Trade.OrderTypes.TrailingStopLimitAmount) ||
                       this.TradeOrderType.Equals(Trade.OrderTypes.TrailingStopLossAmount) ||
                       this.TradeOrderType.Equals(Trade.OrderTypes.TrailingStopLimitPercent) ||
                       this.TradeOrderType.Equals(Trade.OrderTypes.TrailingStopLossPercent);
            }
        }

        public string TrailingValueType
        {
            get
            {
                return this._trailingValueType;
            }

            set
            {
                if (this._trailingValueType != value)
                {
                    this._trailingValueType = value;

                    this.RaisePropertyChanged("TrailingValueType");
                }
            }
        }

        public string TrailingValueIndicator
        {
            get
            {
                return this._trailingValueIndicator;
            }

            set
            {
                if (this._trailingValueIndicator != value)
                {
                    this._trailingValueIndicator = value;

                    this.RaisePropertyChanged("TrailingValueIndicator");
                }
            }
        }

        public double TrailingValueAmount
        {
            get
            {
                return this._trailingValueAmount;
            }

            set
            {
                if (this._trailingValueAmount != value)
                {
                    this._trailingValueAmount = value;

                    this.RaisePropertyChanged("TrailingValueAmount");
                }
            }
        }

        public double ExecutedQuantity
        {
            get
            {
                return this._executedQuantity;
            }

            set
            {
                if (this._executedQuantity != value)
                {
                    this._executedQuantity = value;

                    this.RaisePropertyChanged("ExecutedQuantity");
                }
            }
        }

        public double TradeQuantity
        {
            get
            {
                return this._tradeQuantity;
            }

            set
            {
                if (this._tradeQuantity != value)
                {
                    this._tradeQuantity = value;

                    // TradeQuantityAsString formats this value, so it is announced together with
                    // it.
                    this.RaisePropertyChanged("TradeQuantity");
                    this.RaisePropertyChanged("TradeQuantityAsString");
                }
            }
        }

        public string ConditionCode
        {
            get
            {
                return this._conditionCode;
            }

            set
            {
                if (this._conditionCode != value)
                {
                    this._conditionCode = value;

                    this.RaisePropertyChanged("ConditionCode");
                }
            }
        }

        public string OptionType
        {
            get
            {
                return this._optionType;
            }

            set
            {
                if (this._optionType != value)
                {
                    this._optionType = value;

                    this.RaisePropertyChanged("OptionType");
                }
            }
        }

        public bool CancelIndicator
        {
            get
            {
                return this._cancelIndicator;
            }

            set
            {
                if (this._cancelIndicator != value)
                {
                    this._cancelIndicator = value;

                    this.RaisePropertyChanged("CancelIndicator");
                }
            }
        }

        public bool ReplaceIndicator
        {
            get
            {
                return this._replaceIndicator;
            }

            set
            {
                if (this._replaceIndicator != value)
                {
                    this._replaceIndicator = value;

                    this.RaisePropertyChanged("ReplaceIndicator");
                }
            }
        }

        public bool LevelOneAccountIndicator
        {
            get
            {
                return this._levelOneAccountIndicator;
            }

            set
            {
                if (this._levelOneAccountIndicator != value)
                {
                    this._levelOneAccountIndicator = value;

                    this.RaisePropertyChanged("LevelOneAccountIndicator");
                }
            }
        }

        public string PortfolioReviewType
        {
            get
            {
                return this._portfolioReviewType;
            }

            set
            {
                if (this._portfolioReviewType != value)
                {
                    this._portfolioReviewType = value;

                    this.RaisePropertyChanged("PortfolioReviewType");
                }
            }
        }

        public string PortfolioReviewIndicator
        {
            get
            {
                return this._portfolioReviewIndicator;
            }

            set
            {
                if (this._portfolioReviewIndicator != value)
                {
                    this._portfolioReviewIndicator = value;

                    this.RaisePropertyChanged("PortfolioReviewIndicator");
                }
            }
        }

        public bool IsQuotable
        {
            get
            {
                return this._isQuotable;
            }

            set
            {
                if (this._isQuotable != value)
                {
                    this._isQuotable = value;

                    this.RaisePropertyChanged("IsQuotable");
                }
            }
        }

        public SecurityType SecurityType
        {
            get
            {
                return this._securityType;
            }

            set
            {
                if (this._securityType != value)
                {
                    this._securityType = value;

                    this.RaisePropertyChanged("SecurityType");
                }
            }
        }

        public ConditionalTrade.ConditionalTradeType ConditionalTradeType
        {
            get
            {
                return this._conditionalTradeType;
            }

            set
            {
                if (this._conditionalTradeType != value)
                {
                    this._conditionalTradeType = value;

                    this.RaisePropertyChanged("ConditionalTradeType");
                }
            }
        }

        public string LimitPrice
        {
            get
            {
                return this._limitPrice;
            }

            set
            {
                if (this._limitPrice != value)
                {
                    this._limitPrice = value;

                    this.RaisePropertyChanged("LimitPrice");
                    this.RaisePropertyChanged("LimitPriceDescription");
                }

                // Runs on every assignment, even when the value did not change, so each refresh
                // stamps the trailing tooltip again: a blank or whitespace limit shows the fixed
                // "Data not available" text, otherwise LimitPriceDescription. That description
                // reads SecurityType and the currency fields as they are at the moment of
                // assignment.
                this.TrailToolTipText = string.IsNullOrWhiteSpace(this._limitPrice) ? TriggerPriceNotAvailableMessage : LimitPriceDescription;
                // The stamp comes from the local clock via DateTime.Now, formatted on a 12-hour
                // clock with an AM/PM designator and a fixed suffix.
                TrailToolTipTime = DateTime.Now.ToString("hh:mm:ss tt ET");
            }
        }

        public string StopPrice
        {
            get
            {
                return this._stopPrice;
            }

            set
            {
                if (this._stopPrice != value)
                {
                    this._stopPrice = value;

                    this.RaisePropertyChanged("StopPrice");
                }
            }
        }

        public double AveragePrice
        {
            get
            {
                return this._averagePrice;
            }

            set
            {
                if (this._averagePrice != value)
                {
                    this._averagePrice = value;

                    this.RaisePropertyChanged("AveragePrice");
                }
            }
        }

        public bool IsLadderOrder
        {
            get
            {
                return this._isLadderOrder;
            }

            set
            {
                if (this._isLadderOrder != value)
                {
                    this._isLadderOrder = value;

                    this.RaisePropertyChanged("IsLadderOrder");
                }
            }
        }

        public string PriceYield
        {
            get
            {
                return this._priceYield;
            }

            set
            {
                if (this._priceYield != value)
                {
                    this._priceYield = value;

                    this.RaisePropertyChanged("PriceYield");
                }
            }
        }

        public string ReplaceOrderQueryParameters
        {
            get
            {
                return this._replaceOrderQueryParameters;
            }

            set
            {
                if (this._replaceOrderQueryParameters != value)
                {
                    this._replaceOrderQueryParameters = value;

                    this.RaisePropertyChanged("ReplaceOrderQueryParameters");
                }
            }
        }

        public bool HasAutoCurrencyExchange
        {
            get
            {
                return this._hasAutoCurrencyExchange;
            }

            set
            {
                if (this._hasAutoCurrencyExchange != value)
                {
                    this._hasAutoCurrencyExchange = value;

                    this.RaisePropertyChanged("HasAutoCurrencyExchange");
                }
            }
        }

        public bool HasLatendFXOrder
        {
            get
            {
                return this._hasLatendFXOrder;
            }

            set
            {
                if (this._hasLatendFXOrder != value)
                {
                    this._hasLatendFXOrder = value;

                    this.RaisePropertyChanged("HasLatendFXOrder");
                }
            }
        }

        public bool HasLinkedOrder
        {
            get
            {
                return this._hasLinkedOrder;
            }

            set
            {
                if (this._hasLinkedOrder != value)
                {
                    this._hasLinkedOrder = value;

                    this.RaisePropertyChanged("HasLinkedOrder");
                }
            }
        }

        public string LinkedOrderNumber
        {
            get
            {
                return this._linkedOrderNumber;
            }

            set
            {
                if (this._linkedOrderNumber != value)
                {
                    this._linkedOrderNumber = value;

                    this.RaisePropertyChanged("LinkedOrderNumber");
                }
            }
        }

        public string FXOrderText
        {
            get
            {
                return this._fXOrderText;
            }

            set
            {
                if (this._fXOrderText != value)
                {
                    this._fXOrderText = value;

                    this.RaisePropertyChanged("FXOrderText");
                }
            }
        }

        public string FromCurrencyCode
        {
            get
            {
                return this._fromCurrencyCode;
            }

            set
            {
                if (this._fromCurrencyCode != value)
                {
                    this._fromCurrencyCode = value;

                    this.RaisePropertyChanged("FromCurrencyCode");
                }
            }
        }

        public string FromCurrencyUnicode
        {
            get
            {
                return this._fromCurrencyUnicode;
            }

            set
            {
                if (this._fromCurrencyUnicode != value)
                {
                    this._fromCurrencyUnicode = value;

                    this.RaisePropertyChanged("FromCurrencyUnicode");
                }
            }
        }

        public string FromCurrencyCodeForAutoFX
        {
            get
            {
                return this._fromCurrencyCodeForAutoFX;
            }

            set
            {
                if (this._fromCurrencyCodeForAutoFX != value)
                {
                    this._fromCurrencyCodeForAutoFX = value;

                    this.RaisePropertyChanged("FromCurrencyCodeForAutoFX");
                }
            }
        }

        public string FromCurrencyUnicodeForAutoFX
        {
            get
            {
                return this._fromCurrencyUnicodeForAutoFX;
            }

            set
            {
                if (this._fromCurrencyUnicodeForAutoFX != value)
                {
                    this._fromCurrencyUnicodeForAutoFX = value;

                    this.RaisePropertyChanged("FromCurrencyUnicodeForAutoFX");
                }
            }
        }

        public string FromQuantity
        {
            get
            {
                return this._fromQuantity;
            }

            set
            {
                if (this._fromQuantity != value)
                {
                    this._fromQuantity = value;

                    this.RaisePropertyChanged("FromQuantity");
                }
            }
        }

        public string ToCurrencyCode
        {
            get
            {
                return this._toCurrencyCode;
            }

            set
            {
                if (this._toCurrencyCode != value)
                {
                    this._toCurrencyCode = value;

                    this.RaisePropertyChanged("ToCurrencyCode");
                }
            }
        }

        public string ToCurrencyUnicode
        {
            get
            {
                return this._toCurrencyUnicode;
            }

            set
            {
                if (this._toCurrencyUnicode != value)
                {
                    this._toCurrencyUnicode = value;

                    this.RaisePropertyChanged("ToCurrencyUnicode");
                }
            }
        }

        public string ToQuantity
        {
            get
            {
                return this._toQuantity;
            }

            set
            {
                if (this._toQuantity != value)
                {
                    this._toQuantity = value;

                    this.RaisePropertyChanged("ToQuantity");
                }
            }
        }

        public string PriceCurrencyCode
        {
            get
            {
                return this._priceCurrencyCode;
            }

            set
            {
                if (this._priceCurrencyCode != value)
                {
                    this._priceCurrencyCode = value;

                    this.RaisePropertyChanged("PriceCurrencyCode");
                }
            }
        }

        public ObservableCollection<OrderStatus> MultiLegOptionOrderLegs
        {
            get
            {
                return this._multiLegOptionOrderLegs;
            }

            set
            {
                if (this._multiLegOptionOrderLegs != value)
                {
                    this._multiLegOptionOrderLegs = value;

                    this.RaisePropertyChanged("MultiLegOptionOrderLegs");
                }
            }
        }

        public string DebitCreditEvenIndicator
        {
            get
            {
                return this._debitCreditEvenIndicator;
            }

            set
            {
                if (this._debitCreditEvenIndicator != value)
                {
                    this._debitCreditEvenIndicator = value;

                    this.RaisePropertyChanged("DebitCreditEvenIndicator");
                }
            }
        }

        public string TradeRouteIndicator
        {
            get
            {
                return this._tradeRouteIndicator;
            }

            set
            {
                if (this._tradeRouteIndicator != value)
                {
                    this._tradeRouteIndicator = value;

                    this.RaisePropertyChanged("TradeRouteIndicator");
                }
            }
        }

        public string RoutingCode
        {
            get
            {
                return this._routingCode;
            }

            set
            {
                if (this._routingCode != value)
                {
                    this._routingCode = value;

                    this.RaisePropertyChanged("RoutingCode");
                }
            }
        }

        public bool IsPrimaryConditionalOrder
        {
            get
            {
                return this._isPrimaryConditionalOrder;
            }

            set
            {
                if (this._isPrimaryConditionalOrder != value)
                {
                    this._isPrimaryConditionalOrder = value;

                    this.RaisePropertyChanged("IsPrimaryConditionalOrder");
                }
            }
        }

        public string SecondaryConditionalOrderNumber
        {
            get
            {
                return this._secondaryConditionalOrderNumber;
            }

            set
            {
                if (this._secondaryConditionalOrderNumber != value)
                {
                    this._secondaryConditionalOrderNumber = value;

                    this.RaisePropertyChanged("SecondaryConditionalOrderNumber");
                }
            }
        }

        public ObservableCollection<TaxLot> TaxLots
        {
            get
            {
                return this._taxLots;
            }

            set
            {
                if (this._taxLots != value)
                {
                    this._taxLots = value;

                    // Replacing the list changes the lot quantities the unspecified-share count is
                    // based on, so the dependent message properties are re-announced along with
                    // TaxLots.
                    this.RaisePropertyChanged(TaxLotsPropertyChangedEventArgs);
                    this.TaxLotsRaisePropertyChanged();
                }
            }
        }

        public bool TaxLotsAvailable
        {
            get
            {
                // Even when the raw flag is set, a status of "7" (rendered as VERIFIED CANCELLED
                // by StatusDescription) hides the lots. Every unspecified-share calculation goes
                // through this getter and inherits that rule.
                return this._taxLotsAvailable && !"7".Equals(this.Status);
            }

            set
            {
                if (this._taxLotsAvailable != value)
                {
                    this._taxLotsAvailable = value;

                    // TaxLots is also re-announced so that views gating the lot list on
                    // availability re-evaluate, followed by the two message properties.
                    this.RaisePropertyChanged(TaxLotsAvailablePropertyChangedEventArgs);
                    this.RaisePropertyChanged(TaxLotsPropertyChangedEventArgs);
                    this.TaxLotsRaisePropertyChanged();
                }
            }
        }

        public bool HasUnspecifiedSharesMessage
        {
            get
            {
                // True only when lots are available and the trade quantity exceeds the summed lot
                // quantities. For example, TradeQuantity 100 with lots of 60 and 30 leaves 10
                // unspecified and gives true; lots summing to 100 or more give false.
                return this.TaxLotsAvailable && this.GetNumSharesUnspecified() > 0;
            }
        }

        public string UnspecifiedSharesMessage
        {
            get
            {
                // Stays empty when lots are unavailable or when the unspecified count is not
                // positive.
                string message = string.Empty;

                if (TaxLotsAvailable)
                {
                    double numSharesUnspecified = this.GetNumSharesUnspecified();

                    // Exactly one share takes the singular wording; any count above one is
                    // formatted into the plural text, so 10 produces "An additional 10 Unspecified
                    // Shares…". A fractional count between 0 and 1, such as 0.5, matches neither
                    // branch and leaves the message empty.
                    if (numSharesUnspecified == 1)
                    {
                        message = "An additional Unspecified Share is associated with this order.";
                    }
                    else if (numSharesUnspecified > 1)
                    {
                        message = string.Format("An additional {0} Unspecified Shares are associated with this order.", numSharesUnspecified);
                    }
                }

                return message;
            }
        }

        public bool IsCurrencyExchange
        {
            get
            {
                // On the left, SecurityType names the enum type rather than this property; the
                // property is the argument. The result routes display symbols, execution lists and
                // status text to their currency exchange forms.
                return SecurityType.Currency.Equals(this.SecurityType);
            }
        }

        public bool IsOneCancelsTheOther
        {
            get
            {
                return ConditionalTrade.ConditionalTradeType.OneCancelsTheOther.Equals(ConditionalTradeType);
            }
        }

        public bool IsOneTriggersTheOther
        {
            get
            {
                return ConditionalTrade.ConditionalTradeType.OneTriggersTheOther.Equals(ConditionalTradeType);
            }
        }

        public bool IsContingent
        {
            get
            {
                // Unlike the other conditional predicates, this one also requires the
                // IsConditionalOrder flag, so a Contingent trade type alone is not enough.
                return IsConditionalOrder && ConditionalTrade.ConditionalTradeType.Contingent.Equals(ConditionalTradeType);
            }
        }

        public bool IsMultiContingent
        {
            get
            {
                return ConditionalTrade.ConditionalTradeType.MultiContingent.Equals(ConditionalTradeType);
            }
        }

        public bool IsOneTriggersOneCancelsTheOther
        {
            get
            {
                return ConditionalTrade.ConditionalTradeType.OneTriggersOneCancelsTheOther.Equals(ConditionalTradeType);
            }
        }

        public bool IsInternational
        {
            get
            {
                return SecurityType.International.Equals(this.SecurityType);
            }
        }

        public bool IsOption
        {
            get
            {
                return SecurityType.Option.Equals(this.SecurityType);
            }
        }

        public bool IsEquity
        {
            get
            {
                return SecurityType.Equity.Equals(this.SecurityType);
            }
        }

        public bool IsFixedIncome
        {
            get
            {
                return SecurityType.FixedIncome.Equals(this.SecurityType);
            }
        }

        public bool IsMutualFund
        {
            get
            {
                return SecurityType.MutualFund.Equals(this.SecurityType);
            }
        }

        public string MarketplaceCode
        {
            get
            {
                return this._marketplaceCode;
            }

            set
            {
                if (this._marketplaceCode != value)
                {
                    this._marketplaceCode = value;

                    this.RaisePropertyChanged("MarketplaceCode");
                }
            }
        }

        public Nullable<decimal> DisplayQuantity
        {
            get
            {
                return this._displayQty;
            }

            set
            {
                if (this._displayQty != value)
                {
                    this._displayQty = value;

                    this.RaisePropertyChanged("DisplayQuantity");
                }
            }
        }

        public double DiscretionaryAmount
        {
            get
            {
                return this._discretionaryAmt;
            }

            set
            {
                if (this._discretionaryAmt != value)
                {
                    this._discretionaryAmt = value;

                    this.RaisePropertyChanged("DiscretionaryAmount");
                }
            }
        }

        public bool IsPegged
        {
            get
            {
                return this._isPegged;
            }

            set
            {
                if (this._isPegged != value)
                {
                    this._isPegged = value;

                    this.RaisePropertyChanged("IsPegged");
                }
            }
        }

        public bool IsHidden
        {
            get
            {
                return this._isHidden;
            }

            set
            {
                if (this._isHidden != value)
                {
                    this._isHidden = value;

                    this.RaisePropertyChanged("IsHidden");
                }
            }
        }

        public Nullable<decimal> Quantity
        {
            get
            {
                return this._quantity;
            }

            set
            {
                if (this._quantity != value)
                {
                    this._quantity = value;

                    this.RaisePropertyChanged("Quantity");
                }
            }
        }
        
        /// <summary>
        /// Converts the action code and quantity type codes to the appropriate Action value
        /// </summary>
        /// <returns>Trade Action for the trade</returns>
        public Trade.Actions TradeAction
        {
            get
            {
                // Maps action code, security type and option or quantity type to a Trade.Actions
                // value; any combination not matched falls through to Undefined at the end.
                // ActionCode must be non-null, and OptionType or QtyType must be non-null on the
                // branches that call Equals on them.
                if (this.ActionCode.StartsWith("B"))
                {
                    // For an option buy, "O" means BuyToOpen and "C" means BuyToClose; any other
                    // option type leaves this branch without a return and ends as Undefined.
                    if (this.IsOption)
                    {
                        if (this.OptionType.Equals("O"))
                        {
                            return Trade.Actions.BuyToOpen;
                        }
                        else if (this.OptionType.Equals("C"))
                        {
                            return Trade.Actions.BuyToClose;
                        }
                    }
                    else
                    {
                        // Mutual fund buys are checked before the Buy to Cover description, so a
                        // mutual fund is never mapped to BuyToCover.
                        if (this.IsMutualFund)
                        {
                            return Trade.Actions.BuyMutualFund;
                        }
                        else if (this.ActionDescription.Equals("Buy to Cover"))
                        {
                            return Trade.Actions.BuyToCover;
                        }

                        return Trade.Actions.Buy;
                    }
                }
                else if (this.ActionCode.StartsWith("S"))
                {
                    if (this.IsOption)
                    {
                        if (this.OptionType.Equals("O"))
                        {
                            return Trade.Actions.SellToOpen;
                        }
                        else if (this.OptionType.Equals("C"))
                        {
                            return Trade.Actions.SellToClose;
                        }
                    }
                    else if (this.IsMutualFund)
                    {
                        // Mutual fund sells split by quantity type, "D" for dollars and "S" for
                        // shares; any other type falls through to Undefined.
                        if (this.QtyType.Equals("D"))
                        {
                            return Trade.Actions.SellByDollars;
                        }
                        else if (this.QtyType.Equals("S"))
                        {
                            return Trade.Actions.SellByShares;
                        }
                    }
                    else
                    {
                        // "SH" also starts with "S", which is why it is tested inside the sell
                        // branch; every other non-option, non-fund sell code maps to the plain
                        // Sell action.
                        if (this.ActionCode.Equals("SH"))
                        {
                            return Trade.Actions.SellShort;
                        }
                        else
                        {                            
                            return Trade.Actions.Sell;
                        }
                    }
                }
                else if (this.ActionCode.StartsWith("EF") && this.IsMutualFund)
                {
                    // Exchange actions are recognised only for mutual funds; an "EF…" code on any
                    // other security type returns Undefined.
                    if (this.QtyType.Equals("D"))
                    {
                        return Trade.Actions.ExchangeByDollars;
                    }
                    else if (this.QtyType.Equals("S"))
                    {
                        return Trade.Actions.ExchangeByShares;
                    }
                }

                return Trade.Actions.Undefined;
            }
        }

        /// <summary>
        /// Converts the price type code to the appropriate value
        /// </summary>
        /// <returns>Trade order type for the trade</returns>
        public Trade.OrderTypes TradeOrderType
        {
            get
            {
                // A null PriceTypeCode goes to the default case and returns None, as does any code
                // not listed, including "OB" and "LD", which the description getters do handle.
                switch (this.PriceTypeCode)
                {
                    case "M":
                    case "MC":
                        {
                            return Trade.OrderTypes.Market;
                        }

                    case "L":
                        {
                            return Trade.OrderTypes.Limit;
                        }

                    case "S":
                        {
                            return Trade.OrderTypes.Stop;
                        }

                    case "SL":
                        {
                            return Trade.OrderTypes.StopLimit;
                        }

                    case "TL":
                        {
                            // For TL, every indicator other than "D", including null, counts as a
                            // percentage trail.
                            if (!"D".Equals(this.TrailingValueIndicator))
                            {
                                return Trade.OrderTypes.TrailingStopLimitPercent;
                            }
                            else
                            {
                                return Trade.OrderTypes.TrailingStopLimitAmount;
                            }
                        }

                    case "TS":
                        {
                            // TS uses the same rule written the other way round: only "D" gives
                            // the Amount type, and everything else, null included, gives Percent.
                            if ("D".Equals(this.TrailingValueIndicator))
                            {
                                return Trade.OrderTypes.TrailingStopLossAmount;
                            }
                            else
                            {
                                return Trade.OrderTypes.TrailingStopLossPercent;
                            }
                        }

                    default:
                        {
                            return Trade.OrderTypes.None;
                        }
                }
            }
        }

        public string StatusMessage
        {
            get
            {
                return this._statusMessage;
            }

            set
            {
                if (this._statusMessage != value)
                {
                    this._statusMessage = value;

                    this.RaisePropertyChanged("StatusMessage");
                }
            }
        }

        public ResponseStatusCode CancelOrderStatus
        {
            get
            {
                return this._cancelOrderStatus;
            }

            set
            {
                if (this._cancelOrderStatus != value)
                {
                    this._cancelOrderStatus = value;

                    this.RaisePropertyChanged("CancelOrderStatus");
                }
            }
        }

        /// <summary>
        /// Plain auto-properties: assigning them raises no change notification, and
        /// UpdateOrderDetails does not copy them, so callers must set them directly.
        /// </summary>
        public DateTime? GTCExpirationTime { get; set; }

        public DateTime? GTCExpirationDate { get; set; }

        public int LatestExecutionSequenceNumber { get; set; }

        #endregion

        #region Tax Lot specific

        /// <summary>
        /// Gets the number of shares from the order that were not included in the tax lot selections made 
        /// by the user or that is returned. Where applicable for partial fills, the order quantity or the order
        /// fill quantity is used.
        /// </summary>
        /// <returns>The number of shares associated with the order that were not included in the tax lot selections.</returns>
        private double GetNumSharesUnspecified()
        {
            // Returns 0 when lots are unavailable. The result can be negative when lot quantities
            // exceed the trade quantity (for example, 100 ordered with lots of 40 and 70 gives
            // -10), and callers treat anything not above zero as nothing unspecified.
            double numSharesUnspecified = 0;
            // TaxLots can be set to null through its setter, so the null check is needed; an empty
            // list sums to 0, which leaves the whole trade quantity unspecified.
            if (TaxLotsAvailable && TaxLots != null)
            {
                numSharesUnspecified = TradeQuantity - TaxLots.Select(taxLot => taxLot.QuantityAvailable).Sum();
            }

            return numSharesUnspecified;
        }

        /// <summary>
        /// Listens for the tax lot collection to change; this typically happens when a user enters the tax lot details for the unspecified
        /// number of shares. After performing the number of shares unspecified calculation again.
        /// </summary>
        /// <param name="sender">Changed sender.</param>
        /// <param name="e">CollectionChanged handler arguments.</param>
        private void TaxLotsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Raises only notifications; the message getters recompute the count when the view
            // reads them again.
            this.TaxLotsRaisePropertyChanged();
        }

        /// <summary>
        /// Raises the propert chanaged events for those properties dependent on the tax lot collection.
        /// </summary>
        private void TaxLotsRaisePropertyChanged()
        {
            this.RaisePropertyChanged(HasUnspecifiedSharesMessagePropertyChangedEventArgs);
            this.RaisePropertyChanged(UnspecifiedSharesMessagePropertyChangedEventArgs);            
        }

        #endregion

        #region Update method

        /// <summary>
        /// Updates the order status details using the primary order status
        /// </summary>
        /// <param name="orderStatus">Primary order status information</param>
        public void UpdateOrderDetails(OrderStatus orderStatus)
        {
            // The scalar fields are copied one at a time through the setters, so only values that
            // really change raise notifications. The Executions, AutoFXExecutions and TaxLots
            // collections are not replaced. Legs and executions are merged further down.
            this.AccountNumber = orderStatus.AccountNumber;
            this.ActionCode = orderStatus.ActionCode;
            this.ActionDescription = orderStatus.ActionDescription;
            this.AveragePrice = orderStatus.AveragePrice;
            this.BasketName = orderStatus.BasketName;
            this.CancelDate = orderStatus.CancelDate;
            this.CancelIndicator = orderStatus.CancelIndicator;
            this.ComplexOptionType = orderStatus.ComplexOptionType;
            // A conditional order type already present on this instance is kept, even if the
            // incoming order carries a different one.
            if (string.IsNullOrEmpty(this.ConditionalOrderType))
            {
                this.ConditionalOrderType = orderStatus.ConditionalOrderType;
            }
            this.ConditionCode = orderStatus.ConditionCode;
            this.ContingentDescription = orderStatus.ContingentDescription;
            this.DebitCreditEvenIndicator = orderStatus.DebitCreditEvenIndicator;
            this.Destination = orderStatus.Destination;
            this.ExchangeSecurity = orderStatus.ExchangeSecurity;
            this.ExecutedQuantity = orderStatus.ExecutedQuantity;
            this.FBSIOrderNum = orderStatus.FBSIOrderNum;
            this.FromCurrencyCode = orderStatus.FromCurrencyCode;
            this.FromCurrencyCodeForAutoFX = orderStatus.FromCurrencyCodeForAutoFX;
            this.FromCurrencyUnicode = orderStatus.FromCurrencyUnicode;
            this.FromCurrencyUnicodeForAutoFX = orderStatus.FromCurrencyUnicodeForAutoFX;
            this.FromQuantity = orderStatus.FromQuantity;
            this.FXOrderText = orderStatus.FXOrderText;
            this.HasLatendFXOrder = orderStatus.HasLatendFXOrder;
            this.HasLinkedOrder = orderStatus.HasLinkedOrder;
            this.IsBasketOrder = orderStatus.IsBasketOrder;
            this.IsComplexOption = orderStatus.IsComplexOption;
            this.IsConditionalOrder = orderStatus.IsConditionalOrder;
            this.IsLadderOrder = orderStatus.IsLadderOrder;
            this.IsPrimaryConditionalOrder = orderStatus.IsPrimaryConditionalOrder;
            this.IsQuotable = orderStatus.IsQuotable;
            this.LevelOneAccountIndicator = orderStatus.LevelOneAccountIndicator;
            // The LimitPrice setter restamps the trailing tooltip on every call, so this line
            // refreshes it on each update, using whatever SecurityType and currency fields were
            // copied before it.
            this.LimitPrice = orderStatus.LimitPrice;
            this.LinkedOrderNumber = orderStatus.LinkedOrderNumber;
            this.MarketSession = orderStatus.MarketSession;
            this.OptionType = orderStatus.OptionType;
            this.OrderDateTime = orderStatus.OrderDateTime;
            this.OrderNumber = orderStatus.OrderNumber;
            this.OrderStatusDescription = orderStatus.OrderStatusDescription;
            this.ConditionalTradeType = orderStatus.ConditionalTradeType;
            this.SecurityType = orderStatus.SecurityType;
            this.PortfolioReviewIndicator = orderStatus.PortfolioReviewIndicator;
            this.PortfolioReviewType = orderStatus.PortfolioReviewType;
            this.PriceCurrencyCode = orderStatus.PriceCurrencyCode;
            this.PriceTypeCode = orderStatus.PriceTypeCode;
            this.PriceTypeDescription = orderStatus.PriceTypeDescription;
            this.PriceYield = orderStatus.PriceYield;
            this.QtyType = orderStatus.QtyType;
            this.ReplaceIndicator = orderStatus.ReplaceIndicator;
            this.RoutingCode = orderStatus.RoutingCode;
            this.SecondaryConditionalOrderNumber = orderStatus.SecondaryConditionalOrderNumber;
            this.Security = orderStatus.Security;
            this.Status = orderStatus.Status;
            this.StopPrice = orderStatus.StopPrice;
            this.TimeInForce = orderStatus.TimeInForce;
            this.ToCurrencyCode = orderStatus.ToCurrencyCode;
            this.ToCurrencyUnicode = orderStatus.ToCurrencyUnicode;
            this.ToQuantity = orderStatus.ToQuantity;
            this.TradeQuantity = orderStatus.TradeQuantity;
            this.TradeRouteIndicator = orderStatus.TradeRouteIndicator;
            this.TradeType = orderStatus.TradeType;
            this.TrailingValueAmount = orderStatus.TrailingValueAmount;
            this.TrailingValueIndicator = orderStatus.TrailingValueIndicator;
            this.TrailingValueType = orderStatus.TrailingValueType;

            //// Add secondary order leg if it does not exist in the list
            foreach (var mloOrder in orderStatus.MultiLegOptionOrderLegs)
            {
                // Because matching is by symbol, two incoming legs with the same symbol (including
                // two legs with no Security, both of which have the empty symbol) result in only
                // the first being kept.
                OrderStatus existingSymbolOrder = MultiLegOptionOrderLegs.Where(
                    ord => ord.Symbol == mloOrder.Symbol).FirstOrDefault();

                if (existingSymbolOrder == null)
                {
                    MultiLegOptionOrderLegs.Add(mloOrder);
                }
            }

            bool executionExists = false;

            //// Add secondary order execution if it does not exist in the list
            foreach (OrderExecution executionToAdd in orderStatus.Executions)
            {
                // Reset for each incoming execution so that a match found for an earlier item does
                // not suppress a later one.
                executionExists = false;

                foreach (OrderExecution existingExecution in this.Executions)
                {
                    // How duplicates are recognised depends on the incoming order: for complex
                    // option or currency exchange orders OrderExecution.Compare decides, for all
                    // others two executions match when their ExecutionCount values are equal.
                    if (orderStatus.IsComplexOption || orderStatus.IsCurrencyExchange)
                    {
                        if (OrderExecution.Compare(executionToAdd, existingExecution))
                        {
                            executionExists = true;
                            break;
                        }
                    }
                    else
                    {
                        if (executionToAdd.ExecutionCount == existingExecution.ExecutionCount)
                        {
                            executionExists = true;
                            break;
                        }
                    }
                }

                // Unmatched executions are appended at the end, and matched ones are left
                // unchanged, so a merge never corrects an execution that is already stored.
                if (!executionExists)
                {
                    this.Executions.Add(executionToAdd);
                }
            }

            // Based on the merged list, so the flag stays true once any execution has been stored,
            // even if the incoming order brought none.
            this.ExecutionsDownloaded = (this.Executions.Count > 0);

            // Adding to Executions bypasses its setter, and Description depends on many of the
            // fields just copied, so both derived strings are announced explicitly here.
            this.RaisePropertyChanged("TotalValue");
            this.RaisePropertyChanged("Description");

            // Tested after SecurityType has been copied, so the check reflects the incoming
            // order's security type.
            if (this.IsCurrencyExchange)
            {
                this.RaisePropertyChanged("CurrencyExchangeExecutions");
            }
        }

        /// <summary>
        /// Folds a linked currency exchange order into this order, but only when both quantity
        /// strings parse as numbers above zero. For example, "1000" and "850.5" are merged, while
        /// "0", an empty string or non-numeric text leaves this instance completely unchanged.
        /// </summary>
        public void UpdateCurrencyExchangeFields(OrderStatus orderStatus)
        {
            double fromQty;
            double toQty;

            if (double.TryParse(orderStatus.FromQuantity, out fromQty) &&
                fromQty > 0 &&
                double.TryParse(orderStatus.ToQuantity, out toQty) &&
                toQty > 0)
            {
                // The original strings are stored rather than the parsed numbers, so later parsing
                // in GetCurrencyExchangeDescription sees the same text.
                this.FromQuantity = orderStatus.FromQuantity;
                this.ToQuantity = orderStatus.ToQuantity;
                // The linked order's source currency goes into the ForAutoFX fields, leaving this
                // order's own From fields alone, while its target currency overwrites the regular
                // To fields. GetCurrencyExchangeDescription reads the fields in that same split.
                this.FromCurrencyCodeForAutoFX = orderStatus.FromCurrencyCode;
                this.FromCurrencyUnicodeForAutoFX = orderStatus.FromCurrencyUnicode;
                this.ToCurrencyCode = orderStatus.ToCurrencyCode;
                this.ToCurrencyUnicode = orderStatus.ToCurrencyUnicode;
                this.HasLinkedOrder = true;
                this.LinkedOrderNumber = orderStatus.OrderNumber;
                // Clearing the latent flag and setting the auto-exchange flag switches
                // IsInternationalOrderWithOpenAutoFX off and IsInternationalOrderWithClosedAutoFX
                // on, and sends CurrencyExchangeExecutions to AutoFXExecutions.
                this.HasLatendFXOrder = false;

                this.HasAutoCurrencyExchange = true;
                // Description reads the fields set above, but none of their setters announce it,
                // so it is raised here.
                this.RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Appends each execution of the linked order to AutoFXExecutions unless
        /// OrderExecution.Compare reports a match among those already stored; existing entries are
        /// never changed or removed.
        /// </summary>
        public void UpdateAutoFxExecutions(OrderStatus linkedOrderStatus)
        {
            bool executionExists;
            foreach (var executionToAdd in linkedOrderStatus.Executions)
            {
                executionExists = false;

                foreach (var existingExecution in this.AutoFXExecutions)
                {
                    if (OrderExecution.Compare(executionToAdd, existingExecution))
                    {
                        // Found existing execution, so break
                        executionExists = true;
                        break;
                    }
                }

                if (!executionExists)
                {
                    this.AutoFXExecutions.Add(executionToAdd);
                }
            }

            // The flag is taken from the count of linkedOrderStatus.AutoFXExecutions, not from the
            // linked Executions list that was just merged.
            AutoFXExecutionsDownloaded = (linkedOrderStatus.AutoFXExecutions.Count > 0);

            // Add bypasses the AutoFXExecutions setter, so the derived list is announced
            // unconditionally after the merge.
            this.RaisePropertyChanged("CurrencyExchangeExecutions");
        }

        #endregion

        #endregion

        #region Overridden equals

        /// <summary>
        /// Overrides the default equals to do a basic comparison of account number and order number.
        /// </summary>
        /// <param name="obj">Object being compared to.</param>
        /// <returns>true if the object being compared is an OrderStatus and the account number and order number match; false otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Identity is the concatenation of account number and order number, with a null part
            // concatenating as empty. For example, account "A1" with order "55" compares as
            // "A155". Objects of any other type fall back to the base comparison.
            if (obj is OrderStatus)
            {
                OrderStatus orderStatus = obj as OrderStatus;
                return string.Equals(this.AccountNumber + this.OrderNumber, orderStatus.AccountNumber + orderStatus.OrderNumber);
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Overrides default hash code instead based on hash codes or account number and order number.
        /// (Required for overridding equals.).
        /// </summary>
        /// <returns>Hash code for OrderStatus.</returns>
        public override int GetHashCode()
        {
            // When either number is missing, the base hash is used instead of the combined string.
            if (this.AccountNumber == null || this.OrderNumber == null)
            {
                return base.GetHashCode();
            }

            return (this.AccountNumber + this.OrderNumber).GetHashCode();
        }

        /// <summary>
        /// Provides IDisposable interface to allow support for using for data templates.
        /// </summary>
        public void Dispose()
        {
            // Removes the constructor's handler from the collection _taxLots refers to now, so
            // this instance stops reacting to tax lot edits.
            if (this._taxLots != null)
            {
                this._taxLots.CollectionChanged -= this.TaxLotsCollectionChanged;                
            }
        }
        
        /// <summary>
        /// Gets a boolean value indicating whether the order status is one that has executions or not
        /// </summary>
        public bool HasExecutions
        {
            get
            {
                // Membership of the raw status code in OrderConstants.OrdersWithExecutions; a null
                // Status is passed to that lookup as is.
                return OrderConstants.OrdersWithExecutions.Contains(this.Status);
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether the market session exists and is valid or not.
        /// </summary>
        public bool IsMarketSessionValid
        {
            get
            {
                return !string.IsNullOrEmpty(this.MarketSession);
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the cancel date is valid or not
        /// </summary>
        public bool IsCancelDateValid
        {
            get
            {
                // False for the default DateTime.MinValue (no date set) and for status "7", so a
                // verified-cancelled order never shows a cancel date.
                return !this.CancelDate.Equals(DateTime.MinValue) && !"7".Equals(this.Status);
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether the destination exists and is valid or not.
        /// </summary>
        public bool IsDestinationValid
        {
            get
            {
                return !string.IsNullOrEmpty(this.Destination);
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether the quantity exists and is valid or not.
        /// </summary>
        public bool IsQuantityValid
        {
            get
            {
                // Only null counts as invalid; zero or negative quantities are still reported as
                // valid.
                if (this.Quantity != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether the quantity exists and is valid or not for display.
        /// </summary>
        public bool IsDisplayQuantityValid
        {
            get
            {
                if (this.DisplayQuantity != null)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsTrail
        {
            get
            {
                // A substring test, so it is true for "TL" and "TS" and for any other code
                // containing an upper-case T. PriceTypeCode must be non-null.
                return this.PriceTypeCode.Contains("T");
            }
        }

        public bool IsOpenTrail
        {
            get
            {
                // Requires both one of the two listed status codes and a trailing price type; the
                // Status setter re-announces it, since Status is one of its inputs.
                return ("3".Equals(this.Status) || "84".Equals(this.Status)) && IsTrail;
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether the Time in Force exists and is valid or not.
        /// </summary>
        public bool IsTIFValid
        {
            get
            {
                return !string.IsNullOrEmpty(this.TimeInForce);
            }
        }

        public bool IsFXOrHasAutoFX
        {
            get
            {
                // True for an order that is itself a currency exchange or that has merged a linked
                // exchange, covering both sources CurrencyExchangeExecutions can return.
                return IsCurrencyExchange || HasAutoCurrencyExchange;
            }            
        }

        public bool IsExchangeFund
        {
            get
            {
                // An exact match on "EF", whereas TradeAction accepts any action code that starts
                // with "EF".
                return "EF".Equals(this.ActionCode);
            }
        }
        public bool IsVerifiedCancelled
        {
            get
            {
                return "7".Equals(this.Status);
            }
        }

        /// <summary>
        /// Gets the CUSIP or SEDOL depending on the security type
        /// </summary>
        public string CusipSedol
        {
            get
            {
                // International securities report the SEDOL, and every other security type reports
                // the CUSIP; a missing Security gives an empty string.
                if (Security == null)
                {
                    return string.Empty;
                }

                if (!IsInternational)
                {
                    return Security.Cusip;
                }

                return Security.SEDOL;
            }
        }

        /// <summary>
        /// Gets a description of the time in force; truncates GTC
        /// </summary>
        public string TimeInForceDescription
        {
            get
            {
                // Only the exact long form is shortened; other wordings and null pass through
                // unchanged.
                if (!"Good 'til Canceled".Equals(this.TimeInForce))
                {
                    return this.TimeInForce;
                }

                return "GTC";
            }
        }

        /// <summary>
        /// Gets the executed quantity of the order as a string.
        /// </summary>
        public string ExecutedQuantityAsString
        {
            get
            {
                // double.ToString formats under the current culture, so the decimal separator
                // follows the user's settings.
                return this.ExecutedQuantity.ToString();
            }
        }

        /// <summary>
        /// Gets the trade quantity of the order as a string.
        /// </summary>
        public string TradeQuantityAsString
        {
            get
            {
                return this.TradeQuantity.ToString();
            }
        }

        public string BrokerageAccountType
        {
            get
            {
                // Converts the stored description into its one-letter code; unrecognised
                // descriptions give an empty string.
                return GetTradeTypeCodeFromDescription(TradeType);
            }
        }

        public string Description
        {
            get
            {
                // Builds the order sentence from helpers that each end their piece with a space,
                // so the parts join without further separators. For example, an equity order with
                // ActionDescription "Buy", TradeQuantity 100, PriceTypeCode "L" and ConditionCode
                // "None" reads "Buy 100 Limit at <formatted limit> ".
                StringBuilder order = new StringBuilder();
                if (this.IsComplexOption)
                {
                    ////Descriptions for the MLO Leg Orders
                    ObservableCollection<OrderStatus> legOrders = MultiLegOptionOrderLegs;
                    // For complex options each leg gives action, quantity and, for option legs,
                    // the option details; the parent's price type and condition are not added on
                    // this path.
                    int legOrdersCount = legOrders.Count;
                    if (legOrders != null && legOrdersCount > 0)
                    {
                        foreach (OrderStatus legOrder in legOrders)
                        {
                            if (legOrder.IsOption)
                            {
                                // Generating description for option
                                order.Append(legOrder.GetOrderActionDescription());
                                order.Append(legOrder.GetTradeQuantity());
                                order.Append(legOrder.GetOptionDescription());
                            }
                            else
                            {
                                // For MLO Stock
                                order.Append(legOrder.GetOrderActionDescription());
                                order.Append(legOrder.GetTradeQuantity());
                            }

                            // The remaining-leg counter puts a line break between legs but not
                            // after the last one, so three legs produce two breaks.
                            legOrdersCount--;

                            //Add a new line in the description if there are more than one
                            if (legOrdersCount > 0)
                            {
                                order.Append(Environment.NewLine);
                            }
                        }
                    }                   
                }
                else
                {
                    order.Append(this.GetOrderActionDescription());
                    order.Append(this.GetTradeQuantity());               
                    if (this.IsOption)
                    {
                        order.Append(this.GetOptionDescription());
                    }                    

                    order.Append(this.GetPriceType());
                    if (this.IsEquity || this.IsOption || this.IsConditionalOrder)
                    {
                        // The condition text is appended raw unless it is literally "None"; a null
                        // value appends nothing.
                        string conditionCodeDescription = this.ConditionCode;
                        if (!"None".Equals(conditionCodeDescription))
                        {
                            order.Append(conditionCodeDescription);
                        }
                    }

                    // An international order with a linked or pending exchange adds an exchange
                    // line using the ForAutoFX source currency; a currency exchange order
                    // describes itself with its own From fields.
                    if (this.IsInternationalOrderWithAutoFX)
                    {
                        order.Append(this.GetCurrencyExchangeDescription(true));
                    }

                    if (this.IsCurrencyExchange)
                    {
                        order.Append(this.GetCurrencyExchangeDescription(false));
                    }
                }

                //// Add the contingent condition

                if (this.IsContingent || this.IsMultiContingent)
                {
                    order.Append(Environment.NewLine);
                    order.Append("PLACE TRADE IF: ");
                    order.Append(this.ContingentDescription);
                }

                return order.ToString();
            }
        }

        private bool IsInternationalOrderWithAutoFX
        {
            // True for an international order with an exchange either completed or still pending;
            // this decides whether Description and GetCurrencyExchangeDescription add the exchange
            // line and its heading.
            get { return this.IsInternational && (this.HasAutoCurrencyExchange || this.HasLatendFXOrder); }
        }

        /// <summary>
        /// The open and closed variants split the check above by flag; UpdateCurrencyExchangeFields
        /// moves an order from the first to the second by clearing one flag and setting the other.
        /// </summary>
        private bool IsInternationalOrderWithOpenAutoFX
        {
            get { return this.IsInternational && this.HasLatendFXOrder; }
        }

        private bool IsInternationalOrderWithClosedAutoFX
        {
            get { return this.IsInternational && this.HasAutoCurrencyExchange; }
        }

        /// <summary>
        /// Gets the description for the trailing stop type
        /// </summary>
        public string TrailingValueAmountDescription
        {
            get
            {
                // "D" prefixes a dollar sign and "P" appends a percent sign; any other indicator
                // leaves the bare formatted number. If the conversion fails, only the sign
                // characters remain.
                StringBuilder trailingDescription = new StringBuilder();
                if ("D".Equals(this.TrailingValueIndicator))
                {
                    trailingDescription.Append("$");
                }

                trailingDescription.Append(this.ConvertValue(this.TrailingValueAmount, "24"));

                if ("P".Equals(this.TrailingValueIndicator))
                {
                    trailingDescription.Append("%");
                }

                return trailingDescription.ToString();
            }
        }

        /// <summary>
        /// Gets the description to display based on the trailing value type
        /// </summary>
        public string TrailingValueDescription
        {
            get
            {
                // Unknown or null trailing types give an empty string, and GetPriceType adds
                // "Based On" text only when TrailingValueType is non-empty.
                string trailingValueDescription = string.Empty;

                switch (this.TrailingValueType)
                {
                    case "T":
                        {
                            trailingValueDescription = "Last";
                            break;
                        }

                    case "B":
                        {
                            trailingValueDescription = "Bid";
                            break;
                        }

                    case "A":
                        {
                            trailingValueDescription = "Ask";
                            break;
                        }
                }

                return trailingValueDescription;
            }
        }

        public string TrailToolTipHeader
        {
            get
            {
                string value = string.Empty;
                // Reads the field rather than the property, matching the PriceTypeCode setter that
                // announces it; price types other than TL and TS give an empty header.
                if ("TL".Equals(this._priceTypeCode))
                {
                    value = "Trailing Stop Limit" + " at:";
                }
                else if ("TS".Equals(this._priceTypeCode))
                {
                    value = "Trailing Stop Loss" + " at:";
                }

                return value;
            }
        }

        public string TrailToolTipText
        {
            get { return this._toolTipText; }
            // This setter does not check for equality, so it announces every assignment, including
            // the repeat made by each LimitPrice set.
            set
            {
                this._toolTipText = value;
                this.RaisePropertyChanged(TrailToolTipTextPropertyChangedEventArgs);
            }
        }

        public string TrailToolTipTime
        {
            get { return this._toolTipTime; }
            set
            {
                this._toolTipTime = value;
                this.RaisePropertyChanged(TrailToolTipTimePropertyChangedEventArgs);
            }
        }
        #endregion

        #region Private methods
        private string GetOptionDescription()
        {
            // Requires Security with an OptionExpirationDate value (reading Value on an empty
            // nullable throws InvalidOperationException) and a non-null CallPutIndicator; the
            // expiry is shown as abbreviated month, two-digit day and four-digit year in the
            // current culture.
            StringBuilder option = new StringBuilder();     
            option.Append(this.Security.OptionExpirationDate.Value.ToString("MMM dd yyyy"));
            option.Append(" ");

            option.Append(this.ConvertValue(this.Security.OptionStrikePrice, "24D"));
            option.Append(" ");
            
            if ("C".Equals(this.Security.CallPutIndicator.ToUpper()))
            {
                // Pluralised by order size: a TradeQuantity of 1 reads "Call" and 2 reads "Calls";
                // an indicator other than C or P adds no word.
                string call = (TradeQuantity > 1) ? "Calls" : "Call";
                option.Append(call);
            }
            else if ("P".Equals(this.Security.CallPutIndicator.ToUpper()))
            {
                string put = (TradeQuantity > 1) ? "Puts" : "Put";
                option.Append(put);
            }

            // The date and separators are always added, so a returned description always ends with
            // the trailing space that Description relies on.
            if(!String.IsNullOrEmpty(option.ToString()))
            {
                return (option.ToString() + " ");
            }
            return (option.ToString()); 
        }

        public string LimitPriceDescription
        {
            get
            {
                // International prices get the currency decoration from ConvertInternationalValue;
                // all others go through ConvertValue, which returns an empty string when
                // conversion fails.
                if (this.IsInternational)
                {
                    return this.ConvertInternationalValue(LimitPrice, "24");
                }

                return ConvertValue(LimitPrice, "24D");
            }
        }

        public string AveragePriceDescription
        {
            get
            {
                string averagePrice = string.Empty;

                // A negative average price produces an empty string, while zero is still
                // formatted.
                if (this.AveragePrice >= 0)
                {
                    if (this.IsInternational)
                    {
                        averagePrice = this.ConvertInternationalValue(AveragePrice, "24");
                    }
                    else
                    {
                        averagePrice = this.ConvertValue(AveragePrice, "24D");
                    }
                }
  
                return averagePrice;
            }
        }

        private string GetPriceType()
        {
            // Covers equity, option, fixed income, international and conditional orders in the
            // first branch and mutual funds in the second; any other security type, such as a
            // currency exchange, gets no price text.
            StringBuilder priceDescription = new StringBuilder();
            double stopPrice = 0;

            if (IsEquity || IsOption || IsFixedIncome || IsInternational || IsConditionalOrder)
            {
                switch (PriceTypeCode)
                {
                    case "M":
                    case "MC":
                        {
                            // MO - Market order
                            priceDescription.Append("at ");
                            priceDescription.Append("Market");
                            break;
                        }

                    case "L":
                        {
                            // L - Limit order
                            if ("Y".Equals(PriceYield))
                            {
                                priceDescription.Append("Yield Limit");
                                priceDescription.Append(" at ");
                                priceDescription.Append(this.LimitPriceDescription);
                            }
                            else if ("R".Equals(PriceYield))
                            {
                                priceDescription.Append("Limit Coupon ");
                            }
                            else
                            {
                                priceDescription.Append("Limit");
                                priceDescription.Append(" at ");
                                priceDescription.Append(this.LimitPriceDescription);
                            }

                            break;
                        }

                    case "OB":
                        {
                            // OB - Limit or better
                            priceDescription.Append("Limit at ");
                            priceDescription.Append(this.LimitPriceDescription);
                            priceDescription.Append(" Or Better");
                            break;
                        }

                    case "S":
                        {
                            // S - Stop loss
                            priceDescription.Append("Stop Loss");
                            priceDescription.Append(" at ");
                            priceDescription.Append(this.LimitPriceDescription);
                            break;
                        }

                    case "SL":
                        {
                            // SL - Stop limit
                            if (double.TryParse(this.StopPrice, out stopPrice) && (stopPrice > 0))
                            {
                                priceDescription.Append("Stop at ");
                                priceDescription.Append(ConvertValue(this.StopPrice, "24D"));
                                priceDescription.Append(" Limit at ");
                                priceDescription.Append(this.LimitPriceDescription);
                            }
                            else
                            {
                                priceDescription.Append("Stop Limit at ");
                                priceDescription.Append(this.LimitPriceDescription);
                            }

                            break;
                        }
                    
                    case "TS":
                        {
                            // TS - Trailing stop loss
                            priceDescription.Append("Trailing Stop Loss");
                            break;
                        }

                    case "TL":
                        {
                            // TL - Trailing stop limit
                            priceDescription.Append("Trailing Stop Limit");
                            break;
                        }

                    // Codes with no case of their own show the PriceTypeDescription text as it is.
                    default:
                        {
                            priceDescription.Append(PriceTypeDescription);
                            break;
                        }
                }

                priceDescription.Append(" ");

                // Trailing orders add the trail size and, when known, its reference price. For
                // example, "TS" with indicator "D" and type "B" reads "Trailing Stop Loss Trail of
                // $<amount> Based On Bid".
                if ("TS".Equals(PriceTypeCode) || "TL".Equals(PriceTypeCode))
                {
                    // Specific type of order
                    priceDescription.Append("Trail of ");
                    priceDescription.Append(this.TrailingValueAmountDescription);
                    priceDescription.Append(" ");

                    if (!string.IsNullOrEmpty(this.TrailingValueType))
                    {
                        priceDescription.Append("Based On ");
                        priceDescription.Append(this.TrailingValueDescription);
                        priceDescription.Append(" ");
                    }
                }
            }
            else if (IsMutualFund)
            {
                // For exchanges, the text names the source and target funds instead of a price, so
                // ExchangeSecurity must be set whenever ActionCode is "EF".
                if ("EF".Equals(this.ActionCode))
                {
                    // E.F. When ActionCode is 'EF' pricetypecode is 'L' which should not be used to set the price type description.
                    priceDescription.Append("of ");
                    priceDescription.Append(this.Symbol);
                    priceDescription.Append(" ");
                    priceDescription.Append("to ");
                    priceDescription.Append(this.ExchangeSecurity.Symbol);
                    priceDescription.Append(" ");
                }
                else
                {
                    priceDescription.Append("at ");
                    priceDescription.Append(PriceTypeDescription);
                }
            }
            
            // A separator space is added only when some text was produced, so an unsupported
            // security type contributes nothing to Description.
            if(!String.IsNullOrEmpty(priceDescription.ToString()))
            {
                return (priceDescription.ToString() + " ");
            }
            return (priceDescription.ToString());
        }

        private string GetCurrencyExchangeDescription(bool isAutoFX)
        {
            // The heading and line break are added only for international orders with an exchange;
            // a currency exchange order describes itself without a heading.
            StringBuilder currencyExchange = new StringBuilder();
            if (this.IsInternationalOrderWithAutoFX)
            {
                currencyExchange.Append(Environment.NewLine);
                currencyExchange.Append("Currency Exchange");
                currencyExchange.Append(": ");
            }

            double fromQuantity;
            double toQuantity;

            // Both quantities must parse and be non-zero to produce "<from> Exchanged for <to>";
            // otherwise FXOrderText is shown instead. The isAutoFX flag switches only the source
            // currency, while the target always uses the regular To fields.
            if (double.TryParse(this.FromQuantity, out fromQuantity) && double.TryParse(this.ToQuantity, out toQuantity) && fromQuantity != 0 && toQuantity != 0)
            {
                if (isAutoFX)
                {
                    currencyExchange.Append(this.ConvertCurrencyExchangeValue(this.FromQuantity, "24", this.FromCurrencyUnicodeForAutoFX, this.FromCurrencyCodeForAutoFX));
                }
                else
                {
                    currencyExchange.Append(this.ConvertCurrencyExchangeValue(this.FromQuantity, "24", this.FromCurrencyUnicode, this.FromCurrencyCode));
                }

                currencyExchange.Append(" Exchanged for ");
                currencyExchange.Append(this.ConvertCurrencyExchangeValue(this.ToQuantity, "24", this.ToCurrencyUnicode, this.ToCurrencyCode));
            }
            else
            {
                currencyExchange.Append(this.FXOrderText);
            }

            return currencyExchange.ToString();
        }

        private string ConvertCurrencyExchangeValue(double value, string parameter, string currencyUnicode, string currencyCode)
        {
            return ConvertCurrencyExchangeValue(value.ToString(), parameter, currencyUnicode, currencyCode);
        }

        private static string GetTradeTypeCodeFromDescription(string tradeTypeDesc)
        {
            // Case-sensitive exact matches only; null or any other description gives an empty
            // code.
            string tradeType = string.Empty;
            if ("Cash".Equals(tradeTypeDesc))
            {
                tradeType = "C";
            }
            else if ("Margin".Equals(tradeTypeDesc))
            {
                tradeType = "M";
            }
            else if ("Short".Equals(tradeTypeDesc))
            {
                tradeType = "S";
            }

            return tradeType;
        }

        public string StatusDescription
        {
            get
            {
                // Produces an upper-case label split over lines for narrow status cells. A null or
                // unlisted Status goes to the default case, which requires OrderStatusDescription
                // to be non-null.
                StringBuilder statusDescription = new StringBuilder();
                switch (Status)
                {
                    case "1":
                        statusDescription.Append("FILLED");
                        // A fill shows its average price underneath, except for complex options,
                        // exchange funds and currency exchanges, where the label stays "FILLED".
                        if (!IsComplexOption && !IsExchangeFund && !IsCurrencyExchange && !AveragePrice.Equals(string.Empty))
                        {
                            statusDescription.Append(" AT");
                            statusDescription.Append(Environment.NewLine);
                            statusDescription.Append(AveragePriceDescription);
                        }

                        break;
                    case "2":
                        // The same code reads UNTRIGGERED for conditional orders and PENDING for
                        // all others.
                        if (IsConditionalOrder)
                        {
                            statusDescription.Append("UNTRIGGERED");
                        }
                        else
                        {
                            statusDescription.Append("PENDING");
                        }

                        break;
                    case "4":
                    case "9":
                    case "0":
                        if ("4".Equals(Status))
                        {
                            statusDescription.Append("PARTIAL");
                        }
                        else if ("9".Equals(Status))
                        {
                            statusDescription.Append("VERIFIED");
                            statusDescription.Append(Environment.NewLine);
                            statusDescription.Append("CANCELLED");
                            statusDescription.Append(Environment.NewLine);
                            statusDescription.Append("PARTIAL FILL");
                        }
                        else if ("0".Equals(Status))
                        {
                            statusDescription.Append("PENDING");
                            statusDescription.Append(Environment.NewLine);
                            statusDescription.Append("CANCEL");
                            statusDescription.Append(Environment.NewLine);
                            statusDescription.Append("PARTIAL FILL");
                        }

                        // The partial statuses add a progress line. For example, status "4" with
                        // 30 executed of 100 reads "PARTIAL" above "30 OF 100"; complex options
                        // omit the line.
                        if (!IsComplexOption)
                        {
                            statusDescription.Append(Environment.NewLine);
                            statusDescription.Append(ExecutedQuantity);
                            statusDescription.Append(" OF ");
                            statusDescription.Append(TradeQuantity);
                        }
                        break;
                    case "5":
                        statusDescription.Append("ERROR");
                        break;
                    case "6":
                        statusDescription.Append("PENDING");
                        statusDescription.Append(Environment.NewLine);
                        statusDescription.Append("CANCEL");
                        break;
                    case "7":
                        statusDescription.Append("VERIFIED");
                        statusDescription.Append(Environment.NewLine);
                        statusDescription.Append("CANCELLED");
                        break;
                    case "8":
                        statusDescription.Append("SETTLEMENT");
                        statusDescription.Append(Environment.NewLine);
                        statusDescription.Append("PENDING");
                        break;
                    case "E":
                        statusDescription.Append("EXECUTION");
                        statusDescription.Append(Environment.NewLine);
                        statusDescription.Append("PENDING");
                        break;
                    default:
                        // Unlisted codes reuse the server text with each space turned into a line
                        // break, so "Open order" becomes "OPEN" and "ORDER" on separate lines.
                        statusDescription.Append(OrderStatusDescription.ToUpper());
                        statusDescription.Replace(" ", Environment.NewLine);
                        break;
                }
                
                return statusDescription.ToString();
            }
        }

        private string GetTradeQuantity()
        {
            // Buy 200 shares (adding space is for 'option')
            string tradeQuantity = string.Empty;

            // Equity, option, international and conditional orders show the raw number; fixed
            // income and mutual funds go through ConvertValue with their own format parameters.
            // Currency exchanges, and mutual funds whose QtyType is neither "D" nor "S", get no
            // quantity.
            if (IsEquity || IsOption || IsInternational || IsConditionalOrder)
            {
                tradeQuantity = this.TradeQuantity.ToString();
            }
            else if (IsFixedIncome)
            {
                tradeQuantity = this.ConvertValue(this.TradeQuantity, "24D");
            }
            else if (IsMutualFund)
            {
                if ("D".Equals(this.QtyType))
                {
                    tradeQuantity = this.ConvertValue(this.TradeQuantity, "2D");
                }
                else if ("S".Equals(this.QtyType))
                {
                    tradeQuantity = this.ConvertValue(this.TradeQuantity, "03");
                    tradeQuantity = tradeQuantity + " Shares";
                }
            }
            
            if(!String.IsNullOrEmpty(tradeQuantity))
            {
                return (tradeQuantity + " ");
            }
            return (tradeQuantity);
        }

        private string GetOrderActionDescription()
        {
            string orderAction = string.Empty;

            // Any conditional order, option or not, takes the ActionDescription text because this
            // test comes first; only non-conditional options build their text from ActionCode and
            // OptionType, following the same rules as TradeAction.
            if (IsEquity || IsMutualFund || IsFixedIncome || IsInternational || IsConditionalOrder)
            {
                orderAction = ActionDescription;
            }
            else if (IsOption)
            {
                if (ActionCode.StartsWith("B"))
                {
                    if (OptionType.Equals("O"))
                    {
                        orderAction = "Buy to Open";
                    }
                    else if (OptionType.Equals("C"))
                    {
                        orderAction = "Buy to Close";
                    }
                }
                else if (ActionCode.StartsWith("S"))
                {
                    if (OptionType.Equals("O"))
                    {
                        orderAction = "Sell to Open";
                    }
                    else if (OptionType.Equals("C"))
                    {
                        orderAction = "Sell to Close";
                    }
                }
            }
            
            if(!String.IsNullOrEmpty(orderAction))
            {
                return (orderAction + " ");
            }
            return (orderAction);
        }

        /// <summary>
        /// Any exception from NumericHelper.Convert is turned into an empty string, so callers
        /// never see a conversion failure, only missing text.
        /// </summary>
        private static string ConvertValue(string value, string parameter)
        {
            string result;

            try
            {
                result = NumericHelper.Convert(value, parameter);
            }
            catch (Exception)
            {
                result = string.Empty;
            }
            
            return result;
        }

        private string ConvertInternationalValue(double value, string parameter)
        {
            return ConvertInternationalValue(value.ToString(), parameter);
        }

        public bool IsMinorCurrency
        {
            get
            {
                // An exact, case-sensitive comparison; PriceCurrencyCode must be non-null or this
                // getter throws.
                return PriceCurrencyCode.Equals("GBp");
            }

        }

        /// <summary>
        /// When IsMinorCurrency is false, the decoded FromCurrencyUnicode symbol is prefixed and
        /// FromCurrencyCode is appended; when it is true, there is no symbol prefix and
        /// PriceCurrencyCode is appended instead. Only ArgumentOutOfRangeException is caught here,
        /// so other failures propagate to the caller.
        /// </summary>
        private string ConvertInternationalValue(string value, string parameter)
        {
            string result;

            try
            {
                StringBuilder internationalValue = new StringBuilder();
                if (!IsMinorCurrency)
                {
                    internationalValue.Append(WebUtility.HtmlDecode(this.FromCurrencyUnicode));
                }
                
                internationalValue.Append(NumericHelper.Convert(value, parameter));
                internationalValue.Append(" ");

                if (IsMinorCurrency)
                {
                    internationalValue.Append(PriceCurrencyCode);   
                }
                else
                {
                    internationalValue.Append(FromCurrencyCode); 
                }

                result = internationalValue.ToString();
            }
            catch (ArgumentOutOfRangeException)
            {
                result = string.Empty;
            }
            
            return result;
        }

        private string ConvertCurrencyExchangeValue(string value, string parameter, string currencyUnicode, string currencyCode)
        {
            // The stored symbol text is HTML-decoded and placed before the formatted amount, with
            // the currency code after a space; a failed conversion leaves just the symbol and
            // code.
            return WebUtility.HtmlDecode(currencyUnicode) + ConvertValue(value, parameter) + " " + currencyCode;
        }

        private string ConvertValue(double value, string parameter)
        {
            return ConvertValue(value.ToString(), parameter);
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets the price type description - added to support standard output for CO orders
        /// </summary>
        public string PriceType
        {
            get
            {
                // A short price-type label with no prices, except for complex option limits, where
                // Net Debit or Net Credit is followed on a new line by the formatted limit. Codes
                // not listed, and a complex option limit with an unknown indicator, give an empty
                // string.
                string priceType = string.Empty;
                switch (PriceTypeCode)
                {
                    case "M":
                    case "MC":
                        priceType = "Market";
                        break;
                    case "L":
                    case "LD":
                    case "OB":
                        if ("Y".Equals(PriceYield))
                        {
                            priceType = "Yield Limit";
                        }
                        else if (IsComplexOption)
                        {
                            switch (DebitCreditEvenIndicator)
                            {
                                case "D":
                                    priceType = "Net Debit" + Environment.NewLine + "at " + ConvertValue(this.LimitPrice, "24D");
                                    break;
                                case "C":
                                    priceType = "Net Credit" + Environment.NewLine + "at " + ConvertValue(this.LimitPrice, "24D");
                                    break;
                                case "E":
                                    priceType = "Even";
                                    break;
                                default:
                                    priceType = string.Empty;
                                    break;
                            }
                        }
                        else
                        {
                            priceType = "Limit";
                        }

                        break;
                    case "S":
                        priceType = "Stop Loss";
                        break;
                    case "SL":
                        priceType = "Stop Limit";
                        break;
                    case "TS":
                        priceType = "Trailing Stop Loss";
                        break;
                    case "TL":
                        priceType = "Trailing Stop Limit";
                        break;
                }

                return priceType;
            }
        }

        public string TotalValue
        {
            get
            {
                // Sums the Total of every execution; a null or empty list gives "0", and the text
                // is formatted under the current culture.
                double totalValue = 0;

                if (this.Executions != null && this.Executions.Count > 0)
                {
                    totalValue = this.Executions.Select(execution => execution.Total).Sum();
                }

                return totalValue.ToString();
            }
        }

        public ObservableCollection<OrderExecution> CurrencyExchangeExecutions
        {
            get
            {
                // A currency exchange order's own executions take precedence over auto exchange
                // executions; when neither applies the result is null, so bound views must accept
                // a null list.
                if (this.IsCurrencyExchange)
                {
                    return this.Executions;
                }
                else if (this.HasAutoCurrencyExchange)
                {
                    return this.AutoFXExecutions;
                }

                return null;
            }
        }

        public override string ToString()
        {
            // Combines the display symbol, which may already contain line breaks, with the order
            // number and the short date and time in the current culture.
            return DisplaySymbol + " " + OrderNumber + " " +
                OrderDateTime.ToShortDateString() + " " + OrderDateTime.ToShortTimeString();
        }
        #endregion
    }
}
