namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    #region Using directives
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.Common.Util;
    using System.Windows.Input;
    #endregion

    /// <summary>
    /// This is the UI helper class that takes in an order status and extracts information from it.
    /// </summary>
    public class OrderStatusItemData : ObservableObject, IStreamingObject, IDisposable
    {
        #region Fields
        /// <summary>The orders context property name.</summary>
        public const string OrdersContextPropertyName = "OrdersContext";

        /// <summary>The are order details expanded property name.</summary>
        public const string AreOrderDetailsExpandedPropertyName = "AreOrderDetailsExpanded";

        /// <summary>The is item highlighted property name.</summary>
        public const string IsItemHighlightedPropertyName = "IsItemHighlighted";

        /// <summary>The should show context menu property name.</summary>
        public const string ShouldShowContextMenuPropertyName = "ShouldShowContextMenu";

        /// <summary>The date format string.</summary>
        protected const string DateFormatString = "MM/dd/yyyy";

        /// <summary>The quantity format string.</summary>
        protected const string QuantityFormatString = "#,0.###";

        /// <summary>The time format string.</summary>
        protected const string TimeFormatString = "hh:mm:ss tt";

        /// <summary>The invalid text.</summary>
        protected const string InvalidText = "--";

        /// <summary>The ISIN property name.</summary>
        public const string ISINPropertyName = "ISIN";

        /// <summary>The currency property name.</summary>
        public const string CurrencyPropertyName = "Currency";

        /// <summary>The is quote object valid property name.</summary>
        public const string IsQuoteObjectValidPropertyName = "IsQuoteObjectValid";

        /// <summary>The quote data property name.</summary>
        public const string QuoteDataPropertyName = "QuoteData";

        /// <summary>The trail tool tip text property name.</summary>
        public const string TrailToolTipTextPropertyName = "TrailToolTipText";

        /// <summary>The trail tool tip time property name.</summary>
        public const string TrailToolTipTimePropertyName = "TrailToolTipTime";

        /// <summary>The account data.</summary>
        private Account _accountData;

        /// <summary>The item highlighted.</summary>
        private bool _itemHighlighted;

        /// <summary>The details expanded.</summary>
        private bool _detailsExpanded;

        /// <summary>The order status.</summary>
        private OrderStatus _orderStatusData;
        #endregion

        #region Account Property Accessors
        /// <summary>Initializes the account.</summary>
        /// <param name="account">The account.</param>
        private void InitializeAccount(Account account)
        {
            _accountData = account;
        }

        /// <summary>Gets the account data.</summary>
        public Account AccountData
        {
            get
            {
                return _accountData;
            }
        }

        /// <summary>Gets the account nickname.</summary>
        public string AccountNickname
        {
            get
            {
                if (_accountData != null)
                {
                    return _accountData.Nickname;
                }

                return null;
            }
        }

        /// <summary>Gets the account number.</summary>
        public string AccountNumber
        {
            get
            {
                if (_accountData != null)
                {
                    return _accountData.Number;
                }

                return null;
            }
        }

        /// <summary>Gets the account name.</summary>
        public string AccountName
        {
            get
            {
                if (_accountData != null)
                {
                    return _accountData.Name;
                }

                return null;
            }
        }
        #endregion

        #region OrderStatusItemData Commands and Property Accessors
        /// <summary>
        /// Gets the display symbol.
        /// </summary>
        private string DisplaySymbol
        {
            get
            {
                string xlsDisplaySymbol;

                // Checked in this order: complex option, fixed income, currency exchange, then
                // plain symbol. An order matching several kinds takes the first. For example,
                // currency exchange gives "USD to EUR".
                if (_orderStatusData.IsComplexOption)
                {
                    xlsDisplaySymbol = string.Format(
                                                "{0} {1}", _orderStatusData.Security.OptionContractSymbol, _orderStatusData.ComplexOptionType.ToUpper());
                }
                else if (_orderStatusData.IsFixedIncome)
                {
                    xlsDisplaySymbol = _orderStatusData.Security.Cusip;
                }
                else if (_orderStatusData.IsCurrencyExchange)
                {
                    xlsDisplaySymbol = string.Format("{0} to {1}", _orderStatusData.FromCurrencyCode, _orderStatusData.ToCurrencyCode);
                }
                else
                {
                    xlsDisplaySymbol = _orderStatusData.Security.Symbol;
                }

                return xlsDisplaySymbol;
            }
        }

        /// <summary>
        /// Gets the cancel trade description.
        /// </summary>
        public string CancelTradeDescription
        {
            get
            {
                // Newlines are stripped from the description so the cancel text stays on one line.
                return string.Format("{0} {1}", DisplaySymbol, _orderStatusData.Description.Replace(Environment.NewLine, string.Empty));
            }
        }

        /// <summary>
        /// Gets or sets the warnings.
        /// </summary>
        public string Warnings { get; set; }

        /// <summary>
        /// Gets a value indicating whether is trade warning.
        /// </summary>
        public bool IsTradeWarning
        {
            get
            {
                return !string.IsNullOrEmpty(Warnings);
            }
        }

        /// <summary>
        /// Initializes the order status item commands.
        /// </summary>
        private void InitializeOrderStatusItemCommands()
        {
            // In the designer no command is created, so GetTrailingPriceCommand stays null there.
            if (!DesignTimeHelper.IsInDesignTime)
            {
                // Instantiate the Get Trailing Price Command
                GetTrailingPriceCommand = ClassFactory.CreateInstance<IGetTrailingPriceCommand>();
            }
        }

        /// <summary>
        /// Gets or sets the get trailing price command.
        /// </summary>
        public ICommand GetTrailingPriceCommand { get; set; }

        /// <summary>Gets the Orders Context in which the Chart takes action - Order Context should contain the following parameters.
        /// "IsMLO"
        /// MultiLegOptionOrderLegs
        /// MultiLegOptionOrderLegsSymbol
        /// ConditionalOrderType
        /// SecurityType 
        /// Security
        /// SEDOL
        /// DisplaySymbol
        /// Symbol 
        /// IsFixedIncome
        /// Cusip
        /// Quote Status
        /// </summary>
        public Context OrdersContext
        {
            get
            {
                var orderStatusData = _orderStatusData;

                // A new Context is built on every read, so each caller gets its own snapshot and
                // mutations do not affect this row.
                var ordersContext = new Context();

                // IsMLO needs both the complex-option flag and a non-null leg list. A complex
                // option without legs reports false.
                ordersContext["IsMLO"] = _orderStatusData.IsComplexOption && _orderStatusData.MultiLegOptionOrderLegs != null;
                ordersContext["IsFixedIncome"] = _orderStatusData.IsFixedIncome;

                if (_orderStatusData.MultiLegOptionOrderLegs != null)
                {
                    ordersContext["MultiLegOptionOrderLegs"] = _orderStatusData.MultiLegOptionOrderLegs;
                    // Select is deferred, so the symbol sequence is evaluated when it is read,
                    // against the leg list as it is at that time.
                    ordersContext["MultiLegOptionOrderLegsSymbol"] = _orderStatusData.MultiLegOptionOrderLegs.Select(m => m.Symbol);
                }

                ordersContext["ConditionalOrderType"] = _orderStatusData.ConditionalOrderType;
                ordersContext["SecurityType"] = _orderStatusData.SecurityType;

                // Security, SEDOL and Cusip are left out when the order has no security, unless a
                // valid quote adds Cusip below.
                if (orderStatusData.Security != null)
                {
                    ordersContext["Security"] = orderStatusData.Security;
                    ordersContext["SEDOL"] = orderStatusData.Security.SEDOL;
                    ordersContext["Cusip"] = orderStatusData.Security.Cusip;
                }

                ordersContext["Symbol"] = _orderStatusData.Symbol;

                if (QuoteData != null && QuoteData.IsValidQuote)
                {
                    ordersContext["ValidQuote"] = QuoteData.IsValidQuote;
                    ordersContext["SCCode"] = QuoteData.Security.SCCode;
                    // With a valid quote, the quote security's Cusip overwrites the value taken
                    // from the order security above.
                    ordersContext["Cusip"] = QuoteData.Security.Cusip;

                    // Option-only keys are added only when SCCode is "O". ExpirationDate.Value
                    // requires the quote to carry an expiration date; reading Value on an empty
                    // one throws.
                    if (QuoteData.Security.SCCode == "O")
                    {
                        ordersContext["CallPut"] = QuoteData.CallPutFlag;
                        ordersContext["optExp1"] = QuoteData.ExpirationDate.Value.ToShortDateString();
                        ordersContext["optStrike1"] = QuoteData.StrikePrice;
                        ordersContext["snapshotsymbols"] = QuoteData.Security.TradingSymbol;
                        MLOTradeHelper.SetModelProfitLossParameter(ordersContext, QuoteData);
                    }
                }
                else
                {
                    // Without a valid quote, SCCode and ValidQuote are still written, so both keys
                    // are always present in the context.
                    ordersContext["SCCode"] = string.Empty;
                    ordersContext["ValidQuote"] = false;
                }

                return ordersContext;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderStatusItemData" /> class.
        /// </summary>
        /// <param name="orderStatus">The order status.</param>
        /// <param name="account">The account.</param>
        public OrderStatusItemData(OrderStatus orderStatus, Account account)
        {
            // Order matters: the order status must be set first because InitializeStreaming reads
            // the symbol from it through GetSymbol.
            InitializeOrderStatus(orderStatus);
            InitializeAccount(account);
            // Streaming starts during construction, so a quote push can arrive before the
            // constructor finishes setting up the commands.
            InitializeStreaming();
            InitializeOrderStatusItemCommands();
        }

        /// <summary>Initializes a new instance of the <see cref="OrderStatusItemData" /> class.</summary>
        /// <param name="orderStatus">The order status.</param>
        public OrderStatusItemData(OrderStatus orderStatus)
        {
            // This constructor sets no account, starts no streaming and creates no command.
            // AccountData is null, quote fields show "--", and GetTrailingPriceCommand is null.
            InitializeOrderStatus(orderStatus);
        }

        /// <summary>
        /// Gets a value indicating whether display no trade executions.
        /// </summary>
        public bool DisplayNoTradeExecutions
        {
            get
            {
                // True only when none of the three execution views applies.
                return !DisplayExecutions && !DisplayFXExecutions && !DisplayMFExchangeFilled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether display executions.
        /// </summary>
        /// <value><c>true</c> if display executions; otherwise, <c>false</c>.</value>
        public bool DisplayExecutions
        {
            get
            {
                var orderStatusData = OrderStatusData;
                return !orderStatusData.IsCurrencyExchange && !orderStatusData.IsExchangeFund && orderStatusData.HasExecutions;
            }
        }

        /// <summary>
        /// Gets a value indicating whether display FX executions.
        /// </summary>
        public bool DisplayFXExecutions
        {
            get
            {
                var orderStatusData = OrderStatusData;
                // Unlike DisplayExecutions, this does not exclude exchange funds.
                return orderStatusData.IsFXOrHasAutoFX && orderStatusData.HasExecutions;
            }
        }

        /// <summary>
        /// Gets a value indicating whether display MF exchange filled.
        /// </summary>
        public bool DisplayMFExchangeFilled
        {
            get
            {
                var orderStatusData = _orderStatusData;
                // Requires action code "EF" and a status listed in
                // OrderConstants.OrdersWithExecutions.
                return "EF".Equals(orderStatusData.ActionCode) && OrderConstants.OrdersWithExecutions.Contains(orderStatusData.Status);
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show the totals on the multi-leg option details
        /// </summary>
        public bool ShowTotalsInDetailsGrid
        {
            get
            {
                // Totals show only for plain executions, never for complex options or mutual
                // funds.
                return DisplayExecutions && (!OrderStatusData.IsComplexOption && !OrderStatusData.IsMutualFund);
            }
        }
        #endregion

        #region Order and Cancel Status Properties
        /// <summary>
        /// Gets the 'Cancel' indicator
        /// </summary>
        public bool DisplayCancel
        {
            get
            {
                var orderStatusData = _orderStatusData;
                var orderStatus = orderStatusData.Status;
                // Cancel shows only when CancelIndicator is set and the status is none of "1",
                // "6", "7", "9" or "0".
                return orderStatusData.CancelIndicator && !"1".Equals(orderStatus)
                    && !"6".Equals(orderStatus) && !"7".Equals(orderStatus) && !"9".Equals(orderStatus)
                    && !"0".Equals(orderStatus);
            }
        }

        /// <summary>
        /// Gets the 'Replace' indicator
        /// </summary>
        public bool DisplayReplace
        {
            get
            {
                var orderStatusData = _orderStatusData;
                var showReplaceLink = false;

                if (orderStatusData.ReplaceIndicator)
                {
                    showReplaceLink = true;
                    var orderStatus = orderStatusData.Status;
                    // Replace is hidden for status "1", "6" or "7" even when ReplaceIndicator is
                    // set. Unlike DisplayCancel, "9" and "0" do not hide it.
                    if ("1".Equals(orderStatus) || "7".Equals(orderStatus)
                        || "6".Equals(orderStatus))
                    {
                        showReplaceLink = false;
                    }
                }

                return showReplaceLink;
            }
        }

        #endregion Order and Cancel Status Properties

        #region Return Value Stuff
        // Note: Implementation for Equals retaining the Equality operator (==) value. Implentation is only
        // valid once it satisfies 'reflexivity' as per the definition of 'equivalence relations'.
        // a. x.Equals(x) returns true.
        // b. x.Equals(y) returns the same value as y.Equals(x).
        // c. if (x.Equals(y) && y.Equals(z)) returns true, then x.Equals(z) returns true.
        // d. Successive invocations of x.Equals(y) return the same value as long as the objects referenced by x and y are not modified.
        // e. x.Equals(null) returns false.
        /// <summary>Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.</summary>
        /// <param name="obj">The <see cref="T:System.Object" /> to compare with the current <see cref="T:System.Object" />.</param>
        /// <returns>true if the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            var itemData = obj as OrderStatusItemData;

            // Two rows wrapping equal order statuses are equal regardless of account or quote.
            // With a null order status this falls back to reference equality.
            if ((itemData != null) && (OrderStatusData != null))
            {
                // a. itemData.OrderStatusData.Equals(itemData.OrderStatusData) returns true.
                // b. itemData.OrderStatusData.Equals(_orderStatusData) returns true.
                // c. if (itemData.OrderStatusData.Equals(_orderStatusData) && _orderStatusData.Equals(itemData.OrderStatusData))
                //     returns true, then itemData.OrderStatusData.Equals(_orderStatusData) returns true.
                // d. I cannot change either itemData.OrderStatusData or _orderStatusData.
                // e. itemData.OrderStatusData.Equals(null) returns false.
                return OrderStatusData.Equals(itemData.OrderStatusData);
            }

            // If cast unsuccessful obj == null, then use the default Object.Equals
            return base.Equals(obj);
        }

        /// <summary>Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode" /> is suitable for use in hashing algorithms and data structures like a hash table.</summary>
        /// <returns>A hash code for the current <see cref="T:System.Object" />.</returns>
        public override int GetHashCode()
        {
            // Hashes the same object Equals compares, so equal rows land in the same hash bucket.
            return OrderStatusData == null ? base.GetHashCode() : OrderStatusData.GetHashCode();
        }
        #endregion Return Value Stuff

        #region Commands

        public bool HasRequestedDetails { get; set; }

        #region Item Highlighted

        /// <summary>Gets or sets the is item highlighted.</summary>
        public bool IsItemHighlighted
        {
            get
            {
                return _itemHighlighted;
            }

            set
            {
                // Notifications fire only on an actual change of value.
                if (value != _itemHighlighted)
                {
                    _itemHighlighted = value;
                    OnIsItemHighlightedPropertyChanged();
                }
            }
        }
        #endregion

        /// <summary>Gets or sets the is details expanded.</summary>
        public bool AreOrderDetailsExpanded
        {
            get
            {
                return _detailsExpanded;
            }

            set
            {
                if (value != _detailsExpanded)
                {
                    _detailsExpanded = value;
                    RaisePropertyChanged(AreOrderDetailsExpandedChangedEventArgs);
                }
            }
        }

        /// <summary>Gets or sets the should show context menu.</summary>
        public bool ShouldShowContextMenu
        {
            get
            {
                // && binds tighter than ||, so this reads as highlighted and (valid quote with
                // SCCode "X", or complex option, or fixed income). IsQuoteObjectValid excludes
                // complex options, so those qualify only through their own flag.
                return IsItemHighlighted && (IsQuoteObjectValid && QuoteData.Security.SCCode == "X" || OrderStatusData.IsComplexOption || OrderStatusData.IsFixedIncome);
            }
        }

        /// <summary>Called when is item highlighted property changed.</summary>
        private void OnIsItemHighlightedPropertyChanged()
        {
            // ShouldShowContextMenu reads IsItemHighlighted, so the two are raised together.
            RaisePropertyChangedParams(
                IsItemHighlightedChangedEventArgs, ShouldShowContextMenuChangedEventArgs);
        }
        #endregion

        /// <summary>Initializes the order status.</summary>
        /// <param name="orderstatus">The orderstatus.</param>
        private void InitializeOrderStatus(OrderStatus orderstatus)
        {
            _orderStatusData = orderstatus;
            // This subscription is removed only in Dispose. A row that is never disposed stays
            // attached until finalization.
            _orderStatusData.PropertyChanged += OnOrderStatusDataPropertyChanged;
        }

        #region Order Status Properties

        /// <summary>Gets the order status data.</summary>
        public OrderStatus OrderStatusData
        {
            get
            {
                return _orderStatusData;
            }
        }

        /// <summary>Gets the order status description.</summary>
        public string OrderStatusDescription
        {
            get
            {
                if (_orderStatusData != null)
                {
                    return _orderStatusData.Description;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets order status is open trail status
        /// </summary>
        public bool OrderStatusIsOpenTrail
        {
            get
            {
                return _orderStatusData != null && _orderStatusData.IsOpenTrail;
            }
        }

        /// <summary>Gets the tif.</summary>
        public string TIF
        {
            get
            {
                // "--" covers both a missing order status and a time in force the order marks
                // invalid.
                if (_orderStatusData == null || !_orderStatusData.IsTIFValid)
                {
                    return InvalidText;
                }

                return _orderStatusData.TimeInForceDescription;
            }
        }

        /// <summary>
        /// Get whether the cancel-date is valid
        /// </summary>
        public bool IsCancelDateValid
        {
            get
            {
                if (_orderStatusData == null)
                {
                    return false;
                }

                return _orderStatusData.IsCancelDateValid;
            }
        }

        public string FormattedDateTime
        {
            get
            {
                // "hh" is a 12-hour clock. The embedded '\n' puts the time on the first line and
                // the date on the second. Returns null, not "--", when the cancel date is invalid.
                return IsCancelDateValid ? _orderStatusData.CancelDate.ToString("hh:mm:ss tt\nMM/dd/yyyy") : null;
            }
        }

        /// <summary>
        /// Gets the market session.
        /// </summary>
        public string MarketSession
        {
            get
            {
                if (_orderStatusData == null || !_orderStatusData.IsMarketSessionValid)
                {
                    return InvalidText;
                }

                return _orderStatusData.MarketSession;
            }
        }

        /// <summary>Gets the order date.</summary>
        public string OrderDate
        {
            get
            {
                if (_orderStatusData == null)
                {
                    return null;
                }

                // Despite the name, this returns time and date on two lines. OrderTime returns
                // only the time part.
                return _orderStatusData.OrderDateTime.ToString("hh:mm:ss tt\nMM/dd/yyyy");
            }
        }

        /// <summary>Gets the order time.</summary>
        public string OrderTime
        {
            get
            {
                if (_orderStatusData != null)
                {
                    return _orderStatusData.OrderDateTime.ToString(TimeFormatString);
                }

                return null;
            }
        }

        /// <summary>Gets the open order cancel date.</summary>
        public string OrderCancelDate
        {
            get
            {
                if (_orderStatusData != null && _orderStatusData.IsCancelDateValid)
                {
                    return _orderStatusData.CancelDate.ToString(DateFormatString);
                }

                return InvalidText;
            }
        }

        /// <summary>Gets the basket.</summary>
        public string BasketName
        {
            get
            {
                if (_orderStatusData != null && _orderStatusData.IsBasketOrder)
                {
                    return _orderStatusData.BasketName;
                }

                return InvalidText;
            }
        }

        /// <summary>Gets the order destination.</summary>
        public string OrderDestination
        {
            get
            {
                if (_orderStatusData != null && _orderStatusData.IsDestinationValid)
                {
                    return _orderStatusData.Destination;
                }

                return InvalidText;
            }
        }

        /// <summary>Gets the exchange security.</summary>
        public string ExchangeFund
        {
            get
            {
                if (_orderStatusData != null && _orderStatusData.IsExchangeFund)
                {
                    return _orderStatusData.ExchangeSecurity.Symbol;
                }

                return InvalidText;
            }
        }

        /// <summary>Gets the exchange security description.</summary>
        public string ExchangeFundDescription
        {
            get
            {
                if (_orderStatusData != null && _orderStatusData.IsExchangeFund)
                {
                    return _orderStatusData.ExchangeSecurity.Description;
                }

                return InvalidText;
            }
        }

        /// <summary>Gets the security description.</summary>
        public string SecurityDescription
        {
            get
            {
                if (_orderStatusData != null && !_orderStatusData.IsComplexOption)
                {
                    // Complex options show "--" here and in Cusip because their description and
                    // identifiers come from the legs.
                    return _orderStatusData.Security.Description;
                }

                return InvalidText;
            }
        }

        /// <summary>Gets the cusip.</summary>
        public string Cusip
        {
            get
            {
                if (_orderStatusData != null && !_orderStatusData.IsComplexOption)
                {
                    return _orderStatusData.CusipSedol;
                }

                return InvalidText;
            }
        }

        /// <summary>Gets the quantity.</summary>
        public string Quantity
        {
            get
            {
                if (_orderStatusData != null && _orderStatusData.IsQuantityValid)
                {
                    // "#,0.###" drops trailing zeros and keeps at most three decimals. For
                    // example, 1500 gives "1,500", 10.25 gives "10.25" and 0.12345 gives "0.123".
                    return _orderStatusData.Quantity.Value.ToString(QuantityFormatString);
                }

                return InvalidText;
            }
        }

        /// <summary>Gets the display quantity.</summary>
        public string DisplayQuantity
        {
            get
            {
                if (_orderStatusData != null && _orderStatusData.IsDisplayQuantityValid)
                {
                    // Uses the price format rather than QuantityFormatString, so 100 shows as
                    // "100.00".
                    return _orderStatusData.DisplayQuantity.Value.ToString(NUMFORM_CS_2_4DP);
                }

                return InvalidText;
            }
        }

        /// <summary>Gets the trailing indicator.</summary>
        public string TrailingType
        {
            get
            {
                if (_orderStatusData != null && _orderStatusData.IsTrail)
                {
                    return _orderStatusData.TrailingValueDescription;
                }

                return InvalidText;
            }
        }

        /// <summary>Gets the amount.</summary>
        public string TrailingAmount
        {
            get
            {
                if (_orderStatusData != null && _orderStatusData.IsTrail)
                {
                    return _orderStatusData.TrailingValueAmountDescription;
                }

                return InvalidText;
            }
        }

        /// <summary>Gets the condition.</summary>
        public string Conditions
        {
            get
            {
                if (_orderStatusData != null)
                {
                    return _orderStatusData.ConditionCode;
                }

                return null;
            }
        }

        /// <summary>Gets the trade type.</summary>
        public string TradeType
        {
            get
            {
                if (_orderStatusData != null)
                {
                    return _orderStatusData.TradeType;
                }

                return null;
            }
        }

        /// <summary>Gets the order number</summary>
        public string OrderNumber
        {
            get
            {
                if (_orderStatusData != null)
                {
                    return _orderStatusData.OrderNumber;
                }

                return null;
            }
        }

        /// <summary>Gets the order type.</summary>
        public string OrderType
        {
            get
            {
                if (_orderStatusData != null)
                {
                    return _orderStatusData.PriceType;
                }

                return null;
            }
        }

        /// <summary>Gets the status.</summary>
        public string Status
        {
            get
            {
                if (_orderStatusData != null)
                {
                    return _orderStatusData.StatusDescription;
                }

                return null;
            }
        }

        /// <summary>Gets the display symbol description.</summary>
        public string DisplaySymbolDescription
        {
            get
            {
                string displayText = _orderStatusData.DisplaySymbol;

                // Applies only to complex options whose quote option type is not RootSymbol.
                if (_orderStatusData.IsComplexOption && QuoteData != null && QuoteData.OptionType != OptionTypes.RootSymbol)
                {
                    var optionType = (QuoteData.OptionType == OptionTypes.Adjusted) ? "Mini Adjusted" : Convert.ToString(QuoteData.OptionType);

                    // Every run of digits is replaced, and the digits are dropped. For example,
                    // "XYZ1" with Adjusted gives "XYZ (Mini Adjusted) ".
                    displayText = Regex.Replace(_orderStatusData.DisplaySymbol, @"(\d+)", " (" + optionType + ") ");
                }

                return displayText;
            }
        }

        /// <summary>Called when order status data property changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnOrderStatusDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps source property names to this row's bound names. A Status change also refreshes
            // the cancel and replace links and the cancel date, because those read Status. Source
            // properties not listed raise nothing.
            if (e.PropertyName == "Status")
            {
                RaisePropertyChanged("DisplayCancel");
                RaisePropertyChanged("DisplayReplace");
                RaisePropertyChanged("Status");
                RaisePropertyChanged(OrderCancelDatePropertyChangedEventArg);
            }
            else if (e.PropertyName == "AutoFXExecutionsDownloaded")
            {
                RaisePropertyChanged("DisplayFXExecutions");
            }
            else if (e.PropertyName == "Description")
            {
                RaisePropertyChanged("OrderStatusDescription");
            }
            else if (e.PropertyName == "IsOpenTrail")
            {
                RaisePropertyChanged("OrderStatusIsOpenTrail");
            }
            else if (e.PropertyName == "TimeInForceDescription")
            {
                RaisePropertyChanged("TIF");
            }
            else if (e.PropertyName == "MarketSession")
            {
                RaisePropertyChanged("MarketSession");
            }
            else if (e.PropertyName == "CancelDate")
            {
                // The cancel date is raised through the shared args instance, the same as on a
                // Status change.
                RaisePropertyChanged(OrderCancelDatePropertyChangedEventArg);
            }
            else if (e.PropertyName == "BasketName")
            {
                RaisePropertyChanged("BasketName");
            }
            else if (e.PropertyName == "Destination")
            {
                RaisePropertyChanged("OrderDestination");
            }
            else if (e.PropertyName == "Quantity")
            {
                RaisePropertyChanged("Quantity");
            }
            else if (e.PropertyName == "DisplayQuantity")
            {
                RaisePropertyChanged("DisplayQuantity");
            }
            else if (e.PropertyName == "TrailingValueDescription")
            {
                RaisePropertyChanged("TrailingType");
            }
            else if (e.PropertyName == "TrailingValueAmountDescription")
            {
                RaisePropertyChanged("TrailingAmount");
            }
            else if (e.PropertyName == "ConditionCode")
            {
                RaisePropertyChanged("Conditions");
            }
            else if (e.PropertyName == "TradeType")
            {
                RaisePropertyChanged("TradeType");
            }
            else if (e.PropertyName == "OrderNumber")
            {
                RaisePropertyChanged("OrderNumber");
            }
            else if (e.PropertyName == "PriceType")
            {
                RaisePropertyChanged("OrderType");
            }
            else if (e.PropertyName == "IsCancelDateValid")
            {
                RaisePropertyChanged("IsCancelDateValid");
            }
        }
        #endregion

        #region Quote Related Accessors

        public string ISIN
        {
            get
            {
                var orderStatusData = _orderStatusData;
                var isin = InvalidText;

                // ISIN is shown only for international orders. The order security's ISIN wins, and
                // the quote's is used only when the order's is null or whitespace. Otherwise the
                // value is "--".
                if (!orderStatusData.IsInternational)
                {
                    return isin;
                }

                if (!string.IsNullOrWhiteSpace(orderStatusData.Security.ISIN))
                {
                    isin = orderStatusData.Security.ISIN;
                }
                else if (IsQuoteObjectValid)
                {
                    isin = QuoteData.Security.ISIN;
                }

                return isin;
            }
        }

        /// <summary>Gets the currency.</summary>
        public string Currency
        {
            get
            {
                var localQuote = QuoteData;
                var orderStatusData = _orderStatusData;
                var currencyCode = string.Empty;
                // Without a valid quote object, Currency is "--" even for international orders
                // whose code comes from the order itself.
                if (!IsQuoteObjectValid)
                {
                    return InvalidText;
                }

                // Precedence for international orders: a minor-currency order uses
                // PriceCurrencyCode, an auto-FX order with action code "S" uses
                // FromCurrencyCodeForAutoFX, and anything else uses FromCurrencyCode.
                if (orderStatusData.IsInternational)
                {
                    if (orderStatusData != null)
                    {
                        if (orderStatusData.IsMinorCurrency)
                        {
                            currencyCode = orderStatusData.PriceCurrencyCode;
                        }
                        else if (orderStatusData.HasAutoCurrencyExchange && "S".Equals(orderStatusData.ActionCode))
                        {
                            currencyCode = orderStatusData.FromCurrencyCodeForAutoFX;
                        }
                        else
                        {
                            currencyCode = orderStatusData.FromCurrencyCode;
                        }
                    }
                }
                else if (orderStatusData.IsCurrencyExchange)
                {
                    // Currency-exchange orders show an empty string, not "--".
                    currencyCode = string.Empty;
                }
                else if (localQuote != null)
                {
                    currencyCode = localQuote.Currency;
                }

                return currencyCode;
            }
        }


        /// <summary>Gets the symbol sorting field.</summary>
        public string SymbolSortingField
        {
            get
            {
                // Symbol is padded to 50 and account number to 10 so a plain string sort orders
                // rows by symbol, then account, then trade type. For example "AB" padded to 50
                // sorts before "ABC". PadRight never truncates, so a longer value shifts the later
                // fields. AccountData must be set, which the single-argument constructor does not
                // do.
                return string.Format("{0}{1}{2}", OrderStatusData.DisplaySymbol.PadRight(50), AccountData.Number.PadRight(10), OrderStatusData.TradeType);
            }
        }

        /// <summary>Gets a value indicating whether is quote object valid.</summary>
        public bool IsQuoteObjectValid
        {
            get
            {
                var localQuote = QuoteData;
                // A complex-option order never counts as having a valid quote object, so all quote
                // price fields, Currency and the quote-based ISIN fallback show "--" for it.
                return localQuote != null && localQuote.IsValidQuote && !OrderStatusData.IsComplexOption;
            }
        }

        /// <summary>Called when quote data property changed.</summary>
        private void OnQuoteDataPropertyChanged()
        {
            // Replacing the quote item changes every property that reads QuoteData, including
            // OrdersContext and ShouldShowContextMenu, so all of them are raised together.
            RaisePropertyChangedParams(
                IsQuoteObjectValidChangedEventArgs,
                QuoteDataChangedEventArgs,
                ISINChangedEventArgs,
                CurrencyChangedEventArgs,
                OrdersContextChangedEventArgs,
                ShouldShowContextMenuChangedEventArgs);
            // The per-field price notifications are raised only when a quote object is actually
            // present.
            if (_quoteItem != null && _quoteItem.Quote != null)
            {
                RaisePropertyChanged(QuotePropertyEventArgs);
            }
        }

        /// <summary>Called when quote data property changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnQuoteDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A single quote field changing raises only its matching formatted property. Changes
            // to quote properties not listed here raise nothing.
            switch (e.PropertyName)
            {
                case "LastPrice":
                    RaisePropertyChanged(LastPricePropertyEventArgs);
                    break;
                case "BidPrice":
                    RaisePropertyChanged(BidPricePropertyEventArgs);
                    break;
                case "AskPrice":
                    RaisePropertyChanged(AskPricePropertyEventArgs);
                    break;
                case "Tick":
                    RaisePropertyChanged(TickPropertyEventArgs);
                    break;
            }
        }
        #endregion

        #region Dispose Methods & Finalize
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The finalizer runs the same cleanup with dispose set to false.
        /// </summary>
        ~OrderStatusItemData()
        {
            Dispose(false);
        }

        private void Dispose(bool dispose)
        {
            // Both the explicit and the finalizer path stop streaming and detach from the order
            // status.
            StopStreaming();

            if (_orderStatusData != null)
            {
                // Removes the handler attached in InitializeOrderStatus, which would otherwise
                // keep this row referenced by the order status object.
                _orderStatusData.PropertyChanged -= OnOrderStatusDataPropertyChanged;
            }

            if (dispose)
            {
                // After an explicit Dispose the finalizer is suppressed, so the cleanup runs only
                // once on that path.
                GC.SuppressFinalize(this);
            }
        }
        #endregion Dispose Methods & Finalize
        #region Streaming Stuff
        #region Initialization/Subscription Stuff

        private void InitializeStreaming()
        {
            StartStreaming();
        }

        /// <summary>Gets the symbol.</summary>
        /// <returns>The symbol.</returns>
        public string GetSymbol()
        {
            return _orderStatusData.Symbol;
        }

        /// <summary>Gets the quote data.</summary>
        public Quote QuoteData
        {
            get
            {
                var quote = _quoteItem;
                if (quote != null && quote.Quote != null)
                {
                    return quote.Quote;
                }

                // QuoteData never returns null. Without a quote item it returns a new empty Quote
                // on every call, so callers must test IsValidQuote, not null.
                return new Quote();
            }
        }
        #endregion

        #region Streaming related Methods and Variables
        /// <summary>Gets the quote service.</summary>
        private IQuoteService _quoteService;

        /// <summary>Gets the quote item.</summary>
        private QuoteItem _quoteItem;

        /// <summary>Gets or sets a value indicating whether must unsubscribe.</summary>
        private bool _mustUnsubscribe;

        /// <summary>The req.</summary>
        private Request<QuoteRequest, List<QuoteItem>> req;

        /// <summary>Initializes the quote service.</summary>
        private void InitializeQuoteService()
        {
            if (_quoteService == null)
            {
                _quoteService = ClassFactory.CreateInstance<IQuoteService>();
            }
        }

        /// <summary>Starts the streaming.</summary>
        public void StartStreaming()
        {
            InitializeQuoteService();
            var symbol = GetSymbol();
            // A null, empty or whitespace symbol means no subscription is made. IsStreaming stays
            // false and QuoteData stays an empty Quote.
            if (!string.IsNullOrWhiteSpace(symbol))
            {
                var baseRequest = new QuoteRequest
                                      {
                                          SymbolList = new List<string> { symbol },
                                          Conflation = ConflationLevel.Quote,
                                          IsStreaming = true,
                                      };
                
                // The callback handles every QuoteItem in each pushed result. UpdateQuote ignores
                // an item that is the same reference as the current one, so repeated pushes of the
                // same object do not rebind handlers.
                req = new Request<QuoteRequest, List<QuoteItem>>(baseRequest, result => result.Result.ForEach(sec => UpdateQuote(sec)));
                // _mustUnsubscribe is set only after Subscribe returns. If Subscribe throws,
                // StopStreaming will not try to unsubscribe req.
                _quoteService.Subscribe(req);
                _mustUnsubscribe = true;
            }
        }

        /// <summary>Stops the streaming.</summary>
        public void StopStreaming()
        {
            // The flag makes StopStreaming idempotent. A Dispose after an explicit stop
            // unsubscribes only once.
            if (_mustUnsubscribe)
            {
                _quoteService.Unsubscribe(req);
                // Handlers are detached before the reference is cleared. Otherwise the quote
                // item's PropertyChanged list would keep this row reachable.
                UnregisterQuote(_quoteItem);
                req = null;
                _mustUnsubscribe = false;
                _quoteItem = null;
            }
        }

        /// <summary>Gets a value indicating whether is streaming.</summary>
        public bool IsStreaming
        {
            // True only between a completed Subscribe and the next StopStreaming.
            get
            {
                return _mustUnsubscribe;
            }
        }
        #endregion

        #region Streaming - Quote Data Properties
        /// <summary>Gets the quote last price.</summary>
        public string QuoteLastPrice
        {
            get
            {
                if (!IsQuoteObjectValid)
                {
                    return InvalidText;
                }

                // The currency symbol is left off for minor-currency orders.
                var currencySymbol = _orderStatusData != null && !_orderStatusData.IsMinorCurrency ? QuoteData.CurrencySymbol : string.Empty;
                // The price is multiplied by CurrencyDivisor before formatting with "#,0.00##".
                // For example, 1234.5 times 1 gives "1,234.50" and 12.34567 times 1 gives
                // "12.3457".
                return string.Format("{0}{1}", currencySymbol, (QuoteData.LastPrice * QuoteData.CurrencyDivisor).ToString(NUMFORM_CS_2_4DP));
            }
        }

        /// <summary>Gets the quote bid price.</summary>
        public string QuoteBidPrice
        {
            get
            {
                if (!IsQuoteObjectValid)
                {
                    return InvalidText;
                }

                // "#,0.00" always gives two decimals. For example, 0.5 gives "0.50" and 1234.567
                // gives "1,234.57".
                return (QuoteData.BidPrice * QuoteData.CurrencyDivisor).ToString(NUMFORM_CS_2DP);
            }
        }

        /// <summary>Gets the quote ask price.</summary>
        public string QuoteAskPrice
        {
            get
            {
                if (!IsQuoteObjectValid)
                {
                    return InvalidText;
                }

                // Uses the same divisor and two-decimal format as the bid price, so bid and ask
                // line up.
                return (QuoteData.AskPrice * QuoteData.CurrencyDivisor).ToString(NUMFORM_CS_2DP);
            }
        }

        /// <summary>Gets the quote tick.</summary>
        public string QuoteTick
        {
            get
            {
                if (!IsQuoteObjectValid)
                {
                    return InvalidText;
                }

                return QuoteData.Tick;
            }
        }

        /// <summary>Updates the quote.</summary>
        /// <param name="newQuoteItem">The new quote item.</param>
        private void UpdateQuote(QuoteItem newQuoteItem)
        {
            var oldQuoteItem = _quoteItem;

            // No change don't do anything else
            if (newQuoteItem == _quoteItem)
            {
                return;
            }

            // Remove notifying from old quote and register new quote
            if (oldQuoteItem != null)
            {
                // Handlers come off the old item before the field is replaced, because afterwards
                // there is no reference left to detach them from.
                UnregisterQuote(oldQuoteItem);
            }

            // The field is assigned before RegisterQuote and OnQuoteDataPropertyChanged so that
            // every property raised here already reads the new item.
            _quoteItem = newQuoteItem;
            RegisterQuote(newQuoteItem);
            OnQuoteDataPropertyChanged();
        }

        /// <summary>Unregister quote.</summary>
        /// <param name="quoteItem">The quote item.</param>
        private void UnregisterQuote(QuoteItem quoteItem)
        {
            if (quoteItem != null)
            {
                quoteItem.PropertyChanged -= QuoteItemPropertyChanged;
                var quote = quoteItem.Quote;
                if (quote == null)
                {
                    return;
                }

                quote.PropertyChanged -= OnQuoteDataPropertyChanged;
            }
        }

        /// <summary>Registers the quote.</summary>
        /// <param name="quoteItem">The quote item.</param>
        private void RegisterQuote(QuoteItem quoteItem)
        {
            if (quoteItem != null)
            {
                quoteItem.PropertyChanged += QuoteItemPropertyChanged;
                var quote = quoteItem.Quote;
                if (quote == null)
                {
                    return;
                }

                quote.PropertyChanged += OnQuoteDataPropertyChanged;
            }
        }

        /// <summary>Quotes the item property changed.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void QuoteItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change on the quote item re-raises every quote-dependent property, not only the
            // one that changed.
            OnQuoteDataPropertyChanged();

            if (e.PropertyName == "Quote" && _quoteItem != null)
            {
                var quote = _quoteItem.Quote;
                if (quote != null)
                {
                    RaisePropertyChanged(DisplaySymbolPropertyEventArgs);
                    RaisePropertyChanged(QuotePropertyEventArgs);
                    // When the item swaps its Quote, the price-field handler is attached to the
                    // new quote so bid, ask, last and tick changes keep reaching this row.
                    quote.PropertyChanged += OnQuoteDataPropertyChanged;
                }
            }
        }
        #endregion

        #endregion

        #region Trail Tool Tip Property
        /// <summary>
        ///   Gets Tooltip header text based on the Trail PriceTypeCode
        /// </summary>
        public string TrailToolTipHeader
        {
            get
            {
                var toolTipText = string.Empty;
                // The header is empty for any price type other than "TL" or "TS".
                if ("TL".Equals(OrderStatusData.PriceTypeCode))
                {
                    toolTipText = "Trailing Stop Limit" + " at:";
                }
                else if ("TS".Equals(OrderStatusData.PriceTypeCode))
                {
                    toolTipText = "Trailing Stop Loss" + " at:";
                }

                return toolTipText;
            }
        }

        /// <summary>
        /// Gets or sets the trail price.
        /// </summary>
        public string TrailToolTipText
        {
            get
            {
                return _trailToolTipText;
            }

            set
            {
                // Raises on every assignment, even of the same value, unlike IsItemHighlighted.
                _trailToolTipText = value;
                RaisePropertyChanged(TrailToolTipTextChangedEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the trail effective time.
        /// </summary>
        public string TrailToolTipTime
        {
            get
            {
                return _trailToolTipTime;
            }

            set
            {
                _trailToolTipTime = value;
                RaisePropertyChanged(TrailToolTipTimeChangedEventArgs);
            }
        }

        public bool IsBusyLoadingOrderDetails
        {
            get
            {
                return _busyLoadingOrderDetails;
            }
            set
            {
                // Raises on every assignment. The two other busy flags below follow the same rule.
                _busyLoadingOrderDetails = value;
                RaisePropertyChanged("IsBusyLoadingOrderDetails");
            }
        }

        public bool IsBusyLoadingTaxLots
        {
            get
            {
                return _busyLoadingTaxLots;
            }
            set
            {
                _busyLoadingTaxLots = value;
                RaisePropertyChanged("IsBusyLoadingTaxLots");
            }
        }
        
        public bool IsBusyLoadingCurrencyExchange
        {
            get
            {
                return _busyLoadingCurrencyExchange;
            }
            set
            {
                _busyLoadingCurrencyExchange = value;
                RaisePropertyChanged("IsBusyLoadingCurrencyExchange");
            }
        }
        #endregion
        private static bool HasItems<T>(ICollection<T> collection)
        {
            // A null collection counts as empty.
            if (collection == null)
            {
                return false;
            }

            return collection.Count > 0;
        }

        /// <summary>Raises property changed params.</summary>
        /// <param name="eventArgsList">The event args list.</param>
        private void RaisePropertyChangedParams(params PropertyChangedEventArgs[] eventArgsList)
        {
            // With params, a caller passing null explicitly raises nothing. Omitting the arguments
            // passes an empty array.
            if (eventArgsList != null)
            {
                RaisePropertyChanged(eventArgsList);
            }
        }
        #region Property Changed Events

        /// <summary>
        /// The orders context changed event args.
        /// </summary>
        private static PropertyChangedEventArgs OrdersContextChangedEventArgs = new PropertyChangedEventArgs("OrdersContext");

        /// <summary>
        /// The are order details expanded changed event args.
        /// </summary>
        private static PropertyChangedEventArgs AreOrderDetailsExpandedChangedEventArgs = new PropertyChangedEventArgs("AreOrderDetailsExpanded");

        /// <summary>
        /// The is item highlighted changed event args.
        /// </summary>
        private static PropertyChangedEventArgs IsItemHighlightedChangedEventArgs = new PropertyChangedEventArgs("IsItemHighlighted");

        /// <summary>
        /// The should show context menu changed event args.
        /// </summary>
        private static PropertyChangedEventArgs ShouldShowContextMenuChangedEventArgs = new PropertyChangedEventArgs("ShouldShowContextMenu");

        private static readonly PropertyChangedEventArgs OrderCancelDatePropertyChangedEventArg = new PropertyChangedEventArgs("OrderCancelDate");

        /// <summary>The isin changed event args.</summary>
        private static PropertyChangedEventArgs ISINChangedEventArgs = new PropertyChangedEventArgs("ISIN");

        /// <summary>The currency changed event args.</summary>
        private static PropertyChangedEventArgs CurrencyChangedEventArgs = new PropertyChangedEventArgs("Currency");

        /// <summary>The last price property event args.</summary>
        private static PropertyChangedEventArgs LastPricePropertyEventArgs = new PropertyChangedEventArgs("QuoteLastPrice");

        /// <summary>The bid price property event args.</summary>
        private static PropertyChangedEventArgs BidPricePropertyEventArgs = new PropertyChangedEventArgs("QuoteBidPrice");

        /// <summary>The ask price property event args.</summary>
        private static PropertyChangedEventArgs AskPricePropertyEventArgs = new PropertyChangedEventArgs("QuoteAskPrice");

        /// <summary>The tick property event args.</summary>
        private static PropertyChangedEventArgs TickPropertyEventArgs = new PropertyChangedEventArgs("QuoteTick");

        /// <summary>The display symbol property event args.</summary>
        private static PropertyChangedEventArgs DisplaySymbolPropertyEventArgs = new PropertyChangedEventArgs("DisplaySymbolDescription");

        /// <summary>
        /// The quote property event args.
        /// </summary>
        private static PropertyChangedEventArgs[] QuotePropertyEventArgs = new[] { LastPricePropertyEventArgs, BidPricePropertyEventArgs, AskPricePropertyEventArgs, TickPropertyEventArgs };

        /// <summary>
        /// The is quote object valid changed event args.
        /// </summary>
        private static PropertyChangedEventArgs IsQuoteObjectValidChangedEventArgs = new PropertyChangedEventArgs("IsQuoteObjectValid");

        /// <summary>
        /// The quote data changed event args.
        /// </summary>
        private static PropertyChangedEventArgs QuoteDataChangedEventArgs = new PropertyChangedEventArgs("QuoteData");

        /// <summary>
        ///  The Tooltip text changed event args
        /// </summary>
        private static PropertyChangedEventArgs TrailToolTipTextChangedEventArgs = new PropertyChangedEventArgs("TrailToolTipText");

        /// <summary>
        ///  The Tooltip time changed event args
        /// </summary>
        private static PropertyChangedEventArgs TrailToolTipTimeChangedEventArgs = new PropertyChangedEventArgs("TrailToolTipTime");

        #endregion

        /// <summary>
        ///  The formatting for numbers with cents 2 dp 
        /// </summary>
        protected const string NUMFORM_CS_2DP = "#,0.00";

        /// <summary>
        ///  The formatting for numbers with cents 2-4 dp 
        /// </summary>
        protected const string NUMFORM_CS_2_4DP = "#,0.00##";

        /// <summary>
        /// Default value for trailPrice.
        /// </summary>
        private string _trailToolTipText;

        /// <summary>
        /// Default value for trailEffectiveTime.
        /// </summary>
        private string _trailToolTipTime;

        private bool _busyLoadingOrderDetails;
        private bool _busyLoadingTaxLots;
        private bool _busyLoadingCurrencyExchange;
    }
}
