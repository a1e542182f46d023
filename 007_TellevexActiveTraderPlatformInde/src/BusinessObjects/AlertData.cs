/*
 * Models one pushed alert as an observable object and defines the string codes, settings and
 * destinations that go with it. Assigning Alert.MessageType runs a switch over the AlertMsgType
 * codes that sets AlertType and DisplayCategory, and for most account codes also AlertTitle. An
 * alert's order, position, balance and cost-basis details live in four nested data objects that
 * the constructor always creates. AlertAction and AlertAccountDetails are computed on each read
 * from those objects and from PublisherTimeStamp. AlertSettings and AlertDestination are small
 * observable holders for notification choices and delivery targets.
 */
using System;
using Tellevex.Kali.Common.PAL;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Alert identity is its MessageId, while its classification is derived from MessageType. Set
    /// MessageType after construction; until then AlertType and DisplayCategory hold the default
    /// values of their enum types.
    /// </summary>
    public class Alert : ObservableObject
    {
        /// <summary>
        /// These are plain int values, and DisplayAlertUIAndData (3) equals DisplayAlertUIOnly (1)
        /// OR-ed with DisplayAlertDataOnly (2).
        /// </summary>
        public static int DisplayAlertUIOnly = 1;
        public static int DisplayAlertDataOnly = 2;
        public static int DisplayAlertUIAndData = 3;

        /// <summary>
        /// Section titles that SetAlertTitle copies into AlertTitle, one per group of account alert
        /// codes; the margin title covers both option assignment and margin call codes.
        /// </summary>
        private const string AccountMarginTitle = "Margin/Call/Option Assignments";
        private const string AccountActivityTitle = "Account Activity";
        private const string AccountCorporateActionTitle = "Corporate Actions";
        private const string AccountMETitle = "Material Events";
        private const string AccountNewIssuesTitle = "New Issue Offerings / IPOs";
        private const string AccountCashManagementTitle = "Cash Management";
        private const string AccountFixedIncomeTitle = "Fixed Income";

        private string _messageType;
        private string _alertTitle;
        /// <summary>
        /// Starting both symbol fields at empty means the change checks in Symbol and QuoteSymbol
        /// compare against "" rather than null on first use.
        /// </summary>
        private string _symbol = string.Empty;
        private string _quoteSymbol = string.Empty;
        public bool IsDiscrete { get; set; }
        public bool IsHistorical { get; set; }
        public bool IsNew { get; set; }

        /// <summary>
        /// Computed on every read and never cached, so it follows later changes to
        /// OrderAlertData.OrderStatus and MessageType. It returns an empty string when neither
        /// switch matches.
        /// </summary>
        public string AlertAction
        {
            get
            {
                string alertAction = string.Empty;
                // The order status is tested first, so an alert whose status is Filled reads
                // "FILL" even when MessageType is TrailingStop. Both cancel statuses collapse to
                // "CANCEL", and both partially filled cancel statuses to "CANCEL - PARTIAL FILL".
                switch (OrderAlertData.OrderStatus)
                {
                    case AlertOrderStatus.Filled:
                        alertAction = "FILL";
                        break;
                    case AlertOrderStatus.PartiallyFilled:
                        alertAction = "PARTIAL FILL";
                        break;
                    case AlertOrderStatus.Cancelled:
                    case AlertOrderStatus.CancelVerified:
                        alertAction = "CANCEL";
                        break;
                    case AlertOrderStatus.PartiallyFilledCancelVerified:
                    case AlertOrderStatus.PartiallyFilledCancelPending:
                        alertAction = "CANCEL - PARTIAL FILL";
                        break;
                    case AlertOrderStatus.CancelledNothingDone: 
                        alertAction = "CANCEL - NOTHING DONE";
                        break;
                    case AlertOrderStatus.OrderHasExpired:
                        alertAction = "ORDER HAS EXPIRED";
                        break;
                    case AlertOrderStatus.OrderNearingExpiration:
                        alertAction = "ORDER NEARING EXPIRATION";
                        break;
                }

                // The message type is used only as a fallback. For example, an order status
                // outside the list above combined with MessageType ConditionalTriggered yields
                // "CONTINGENT", and with TrailingStop yields "TRIGGERED"; any other type leaves
                // the result empty.
                if (string.IsNullOrEmpty(alertAction))
                {
                    switch (MessageType)
                    {
                        case AlertMsgType.ConditionalTriggered:
                            alertAction = "CONTINGENT";
                            break;
                        case AlertMsgType.TrailingStop:
                            alertAction = "TRIGGERED";
                            break;
                    }
                }

                return alertAction;
            }
        }

        /// <summary>
        /// Drives both Equals and GetHashCode, so it should be set before the alert is compared or
        /// placed in a hashed collection.
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// The setter stores the raw code without a change check or notification and then
        /// reclassifies the alert at once. Reassigning the same code repeats the classification,
        /// which has no further effect.
        /// </summary>
        public string MessageType
        {
            get { return _messageType; }

            set
            {
                // The field must be written before SetAlertTypeAndDisplayCategory runs, because
                // that method and SetAlertTitle switch on the MessageType property, not on the
                // incoming value.
                _messageType = value;
                SetAlertTypeAndDisplayCategory();
            }
        }

        /// <summary>
        /// Private setters mean these two values change only by assigning MessageType.
        /// </summary>
        public AlertTypes AlertType { get; private set; }

        public AlertDisplayCategories DisplayCategory { get; private set; }

        /// <summary>
        /// DateTime.MinValue, which the constructor sets, marks the time as absent, and
        /// AlertAccountDetails then leaves the time out.
        /// </summary>
        public DateTime PublisherTimeStamp { get; set; }

        public DateTime FBSICycleLastDate { get; set; }

        public DateTime FBSICycleLastTime { get; set; }

        public string DisplayData { get; set; }

        /// <summary>
        /// The setter also overwrites QuoteSymbol with the same value, so set QuoteSymbol after
        /// Symbol if the two should differ.
        /// </summary>
        public string Symbol
        {
            get
            {
                return _symbol;
            }

            set
            {
                // The value is compared with the stored symbol, not the quote symbol, so a new
                // Symbol equal to the old one leaves an earlier separate QuoteSymbol untouched.
                if (value != _symbol)
                {
                    _symbol = value;
                    // Only "Symbol" is raised here; the copied QuoteSymbol value raises no change
                    // event of its own.
                    _quoteSymbol = value;
                    RaisePropertyChanged("Symbol");
                }
            }
        }

        public SecurityType SecType { get; set; }

        /// <summary>
        /// The setter updates the field only when the value differs and raises no property-changed
        /// notification, so bound views do not see changes made through it.
        /// </summary>
        public string QuoteSymbol
        {
            get
            {
                return this._quoteSymbol;
            }

            set
            {
                if (value != this._quoteSymbol)
                {
                    this._quoteSymbol = value;
                }
            }
        }

        /// <summary>
        /// It is never null after construction, but Nickname and Number inside it may still be
        /// null, which AlertAccountDetails allows for.
        /// </summary>
        public Account AccountItem { get; set; }

        public string AccountNumber { get; set; }

        public int SystemFlag { get; set; }

        public DateTime DisplayedDateTime { get; set; }

        public string RptAction { get; set; }

        public string DisplayType { get; set; }

        public PositionsAlert PositionAlertData { get; set; }

        public BalancesAlert BalancesAlertData { get; set; }

        public CostBasisAlert CostBasisAlertData { get; set; }

        public OrdersAlert OrderAlertData { get; set; }

        /// <summary>
        /// The string is rebuilt on each read from AccountItem and PublisherTimeStamp. With
        /// nickname "IRA", number "X1" and a stamp of 14:05:09 it yields "Acct:  IRA (X1) 02:05:09
        /// PM ET", including two spaces after the colon. With no account object it gives only the
        /// time, and with no time and no account it gives "".
        /// </summary>
        public string AlertAccountDetails
        {
            get
            {
                string accountNickname = string.Empty;
                string accountNumber = string.Empty;
                DateTime displayDateTime = DateTime.MinValue;
                string alertAccountDetails = string.Empty;

                var detailsBuilder = new System.Text.StringBuilder();

                // The whole "Acct:" prefix depends on the account object itself being present, not
                // on it having a nickname or number.
                if (null != AccountItem)
                {
                    if (null != AccountItem.Nickname)
                    {
                        accountNickname = AccountItem.Nickname;
                    }

                    if (null != AccountItem.Number)
                    {
                        accountNumber = AccountItem.Number;
                    }

                    // This label already ends with a space and the nickname branch adds another,
                    // which produces the double space. With both nickname and number empty the
                    // prefix is "Acct:  " followed by the time.
                    detailsBuilder.Append("Acct: ");
                    
                    if (!string.IsNullOrEmpty(accountNickname))
                    {
                        detailsBuilder.Append(" ");
                        detailsBuilder.Append(accountNickname);
                    }

                    if (!string.IsNullOrEmpty(accountNumber))
                    {
                        detailsBuilder.Append(" (");
                        detailsBuilder.Append(accountNumber);
                        detailsBuilder.Append(")");
                    }

                    // The trailing space separates the account part from the time. It stays at the
                    // end of the string when no time follows.
                    detailsBuilder.Append(" ");
                }

                displayDateTime = PublisherTimeStamp;
                // The time is appended whether or not an account prefix was written.
                if (displayDateTime != DateTime.MinValue)
                {
                    // The format uses a 12-hour clock and an AM/PM designator. "ET" is copied as
                    // literal text and the timestamp is not converted to any time zone here.
                    detailsBuilder.Append(displayDateTime.ToString("hh:mm:ss tt ET"));
                }

                alertAccountDetails = detailsBuilder.ToString();
                return alertAccountDetails;
            }
        }

        /// <summary>
        /// The setter assigns and notifies only when the text actually changes. SetAlertTitle
        /// writes it only for account codes, so after MessageType changes to a non-account code any
        /// earlier title stays in place.
        /// </summary>
        public string AlertTitle
        {
            get { return _alertTitle; }

            set
            {
                if (_alertTitle != value)
                {
                    _alertTitle = value;
                    RaisePropertyChanged("AlertTitle");
                }
            }
        }

        /// <summary>
        /// The constructor creates all four nested data objects so that getters such as AlertAction
        /// can read OrderAlertData.OrderStatus without a null check. It also creates an empty
        /// Account, which makes AlertAccountDetails always emit the "Acct:" prefix unless
        /// AccountItem is later set to null.
        /// </summary>
        public Alert()
        {
            IsDiscrete = false;
            IsHistorical = false;
            IsNew = true;
            // This sets the same MinValue sentinel that AlertAccountDetails tests to decide
            // whether to print a time.
            PublisherTimeStamp = DateTime.MinValue;
            // Local clock time at construction, not the publisher's time; callers that want a
            // different displayed time must overwrite it.
            DisplayedDateTime = DateTime.Now;
            AccountItem = new Account();
            BalancesAlertData = new BalancesAlert();
            CostBasisAlertData = new CostBasisAlert();
            OrderAlertData = new OrdersAlert();
            PositionAlertData = new PositionsAlert();
        }

        /// <summary>
        /// Two alerts with the same MessageId are equal even when every other property differs. Any
        /// other object falls through to the base implementation.
        /// </summary>
        public override bool Equals(object obj)
        {
            var alert = obj as Alert;
            if (alert != null)
            {
                return MessageId.Equals(alert.MessageId);
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// This hashes the same key that Equals compares, so hashed collections treat alerts with
        /// equal MessageIds as one entry.
        /// </summary>
        public override int GetHashCode()
        {
            return MessageId.GetHashCode();
        }

        /// <summary>
        /// Maps each known code to a type and display category. Position, balance, open-order and
        /// the two history codes get a real AlertType but the Unknown display category. Only the
        /// account branch goes on to set a title.
        /// </summary>
        private void SetAlertTypeAndDisplayCategory()
        {
            switch (MessageType)
            {
                case AlertMsgType.PriceTriggerAbove:
                case AlertMsgType.PriceTriggerBelow:
                case AlertMsgType.PriceTriggerPercentTriggerAbove:
                case AlertMsgType.PriceTriggerPercentTriggerBelow:
                case AlertMsgType.PriceTriggerMovingAverageAbove20Day:
                case AlertMsgType.PriceTriggerMovingAverageBelow20Day:
                case AlertMsgType.PriceTriggerMovingAverageAbove50Day:
                case AlertMsgType.PriceTriggerMovingAverageBelow50Day:
                case AlertMsgType.PriceTriggerMovingAverageAbove200Day:
                case AlertMsgType.PriceTriggerMovingAverageBelow200Day:
                case AlertMsgType.PriceTrigger52WeekHigh:
                case AlertMsgType.PriceTrigger52WeekLow:
                case AlertMsgType.PercentVolIncrease:
                    AlertType = AlertTypes.PRICE_ALERT;
                    DisplayCategory = AlertDisplayCategories.Price;
                    break;
                // FixedIncomeAlert is classed as a trade alert here, unlike the FixedIncomeAction
                // codes, which fall in the account branch.
                case AlertMsgType.TradingHalted:
                case AlertMsgType.TradingResumptionPending:
                case AlertMsgType.TradingResumes:
                case AlertMsgType.ExecutionAlert:
                case AlertMsgType.OrderCancel:
                case AlertMsgType.ConditionalTriggered:
                case AlertMsgType.FixedIncomeAlert:
                case AlertMsgType.TrailingStop:
                case AlertMsgType.GTCNearingExpirationAlert:
                case AlertMsgType.GTCExpiredAlert:
                    AlertType = AlertTypes.TRADE_ALERT;
                    DisplayCategory = AlertDisplayCategories.Trade;
                    break;
                case AlertMsgType.PositionAlert:
                case AlertMsgType.MCPositionAlert:
                case AlertMsgType.CostBasisAlert:
                    AlertType = AlertTypes.POSITION_ALERT;
                    DisplayCategory = AlertDisplayCategories.Unknown;
                    break;
                case AlertMsgType.BalanceAlert:
                case AlertMsgType.BalanceDetailAlert:
                case AlertMsgType.OpenOrderBalanceAlert:
                    AlertType = AlertTypes.BALANCE_ALERT;
                    DisplayCategory = AlertDisplayCategories.Unknown;
                    break;
                case AlertMsgType.OpenOrderAlert:
                    AlertType = AlertTypes.OPEN_ORDER_ALERT;
                    DisplayCategory = AlertDisplayCategories.Unknown;
                    break;
                // Each code in this group also appears in SetAlertTitle, so every alert classified
                // here receives a title.
                case AlertMsgType.OptionAssignment:
                case AlertMsgType.MarginCall:
                case AlertMsgType.MaterialEvent:
                case AlertMsgType.CorporateAction1:
                case AlertMsgType.CorporateAction2:
                case AlertMsgType.CorporateAction3:
                case AlertMsgType.CorporateAction4:
                case AlertMsgType.CorporateAction5:
                case AlertMsgType.CorporateAction6:
                case AlertMsgType.CorporateAction7:
                case AlertMsgType.CorporateAction8:
                case AlertMsgType.NewIssueCode1:
                case AlertMsgType.NewIssueCode2:
                case AlertMsgType.NewIssueCode3:
                case AlertMsgType.NewIssueCode4:
                case AlertMsgType.NewIssueCode5:
                case AlertMsgType.NewIssueCode6:
                case AlertMsgType.NewIssueCode7:
                case AlertMsgType.FixedIncomeAction1:
                case AlertMsgType.FixedIncomeAction2:
                case AlertMsgType.FixedIncomeAction3:
                case AlertMsgType.FixedIncomeAction4:
                case AlertMsgType.FixedIncomeAction5:
                case AlertMsgType.FixedIncomeAction6:
                case AlertMsgType.FICADeposit:
                case AlertMsgType.PensionDeposit:
                case AlertMsgType.AnnuityDeposit:
                case AlertMsgType.DepositReceived:
                case AlertMsgType.CheckPaid:
                case AlertMsgType.CheckDistribution:
                case AlertMsgType.ReturnedCheckNotification:
                case AlertMsgType.EFTFailure1:
                case AlertMsgType.EFTFailure2:
                case AlertMsgType.EFTFailure3:
                case AlertMsgType.SmartCashMinBalance:
                case AlertMsgType.SmartCashMaxBalance:
                case AlertMsgType.SmartCashOverdraft:
                    AlertType = AlertTypes.ACCOUNT_ALERT;
                    DisplayCategory = AlertDisplayCategories.Account;
                    // The title is set after AlertType and DisplayCategory, and its setter raises
                    // AlertTitle change notification when the text differs.
                    SetAlertTitle();
                    break;
                // These history codes count as account alerts but get no display category or
                // title, which sets them apart from the group above.
                case AlertMsgType.ShadowPostHistory:
                case AlertMsgType.MultiCurrencyHistory:
                    AlertType = AlertTypes.ACCOUNT_ALERT;
                    DisplayCategory = AlertDisplayCategories.Unknown;
                    break;
                case AlertMsgType.ProductInformationDT:
                case AlertMsgType.WealthBasketUpdate:
                case AlertMsgType.LegalMessage:
                case AlertMsgType.ProductInformation:
                    AlertType = AlertTypes.EDUCATION_ALERT;
                    DisplayCategory = AlertDisplayCategories.Education;
                    break;
                // These literals are the same strings as SystemECAMessage, UpgradeMessage and
                // ATPInternalSystemAlert. C# string switches compare exactly and with case, so
                // "system" would not match.
                case "SYSTEM":
                case "UPGRADE":
                case "INTERNAL":
                    AlertType = AlertTypes.SYSTEM_ALERT;
                    DisplayCategory = AlertDisplayCategories.System;
                    break;
                // Any code not listed, including null, an empty string and FBSICycleCompletion,
                // becomes UNKNOWN_ALERT with the Unknown category.
                default:
                    AlertType = AlertTypes.UNKNOWN_ALERT;
                    DisplayCategory = AlertDisplayCategories.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Called only from the account branch above, so its cases mirror that branch. A code
        /// missing here would leave AlertTitle at its previous value.
        /// </summary>
        private void SetAlertTitle()
        {
            switch (MessageType)
            {
                case AlertMsgType.OptionAssignment:
                case AlertMsgType.MarginCall:
                    AlertTitle = AccountMarginTitle;
                    break;
                case AlertMsgType.MaterialEvent:
                    AlertTitle = AccountMETitle;
                    break;
                case AlertMsgType.CorporateAction1:
                case AlertMsgType.CorporateAction2:
                case AlertMsgType.CorporateAction3:
                case AlertMsgType.CorporateAction4:
                case AlertMsgType.CorporateAction5:
                case AlertMsgType.CorporateAction6:
                case AlertMsgType.CorporateAction7:
                case AlertMsgType.CorporateAction8:
                    AlertTitle = AccountCorporateActionTitle;
                    break;
                case AlertMsgType.NewIssueCode1:
                case AlertMsgType.NewIssueCode2:
                case AlertMsgType.NewIssueCode3:
                case AlertMsgType.NewIssueCode4:
                case AlertMsgType.NewIssueCode5:
                case AlertMsgType.NewIssueCode6:
                case AlertMsgType.NewIssueCode7:
                    AlertTitle = AccountNewIssuesTitle;
                    break;
                case AlertMsgType.FixedIncomeAction1:
                case AlertMsgType.FixedIncomeAction2:
                case AlertMsgType.FixedIncomeAction3:
                case AlertMsgType.FixedIncomeAction4:
                case AlertMsgType.FixedIncomeAction5:
                case AlertMsgType.FixedIncomeAction6:
                    AlertTitle = AccountFixedIncomeTitle;
                    break;
                // These three deposit codes use the general activity title, while the deposit,
                // check, transfer-failure and balance codes below share the cash management title.
                case AlertMsgType.FICADeposit:
                case AlertMsgType.PensionDeposit:
                case AlertMsgType.AnnuityDeposit:
                    AlertTitle = AccountActivityTitle;
                    break;
                case AlertMsgType.DepositReceived:
                case AlertMsgType.CheckPaid:
                case AlertMsgType.CheckDistribution:
                case AlertMsgType.ReturnedCheckNotification:
                case AlertMsgType.EFTFailure1:
                case AlertMsgType.EFTFailure2:
                case AlertMsgType.EFTFailure3:
                case AlertMsgType.SmartCashMinBalance:
                case AlertMsgType.SmartCashMaxBalance:
                case AlertMsgType.SmartCashOverdraft:
                    AlertTitle = AccountCashManagementTitle;
                    break;
            }
        }
    }

    /// <summary>
    /// These are tone names held as string constants. Nothing in this file reads them.
    /// </summary>
    public class AlertSoundMode
    {
        public const string Ding = "Ding";
        public const string Buzzer = "Buzzer";
        public const string Chime = "Chime";
        public const string Gong = "Gong";
        public const string Whistle = "Whistle";
    }

    /// <summary>
    /// The class is sealed and its constructor is private, so it only carries compile-time
    /// constants. They must stay const because Alert uses them as switch case labels.
    /// </summary>
    public sealed class AlertMsgType
    {
        public const string PriceTriggerAbove = "TRPA";
        public const string PriceTriggerBelow = "TRPB";
        public const string PriceTriggerPercentTriggerAbove = "TRRA";
        public const string PriceTriggerPercentTriggerBelow = "TRRB";

        public const string PriceTriggerMovingAverageAbove20Day = "TRMA20";
        public const string PriceTriggerMovingAverageBelow20Day = "TRMB20";
        public const string PriceTriggerMovingAverageAbove50Day = "TRMA50";
        public const string PriceTriggerMovingAverageBelow50Day = "TRMB50";
        public const string PriceTriggerMovingAverageAbove200Day = "TRMA200";
        public const string PriceTriggerMovingAverageBelow200Day = "TRMB200";

        public const string PriceTrigger52WeekHigh = "TR52WH";
        public const string PriceTrigger52WeekLow = "TR52WL";

        public const string PercentVolIncrease = "TRVOL";

        public const string TradingHalted = "TRTHLT";
        public const string TradingResumptionPending = "TRRSMP";
        public const string TradingResumes = "TRRSMS";
        public const string ExecutionAlert = "MFCEX";
        public const string OrderCancel = "CXL01";
        public const string ConditionalTriggered = "VCO";
        public const string FixedIncomeAlert = "EXFI";
        public const string TrailingStop = "VTS";
        public const string GTCNearingExpirationAlert = "ORNXP";
        public const string GTCExpiredAlert = "OREXP";

        public const string OptionAssignment = "MFCOP";
        public const string MarginCall = "MFCMC";
        public const string MaterialEvent = "ME";

        public const string CorporateAction1 = "CAMAT";
        public const string CorporateAction2 = "CAFCL";
        public const string CorporateAction3 = "CAPCL";
        public const string CorporateAction4 = "CARSC";
        public const string CorporateAction5 = "CAINL";
        public const string CorporateAction6 = "CAREM";
        public const string CorporateAction7 = "CASHL";
        public const string CorporateAction8 = "REONT";

        public const string NewIssueCode1 = "MFCNI";
        public const string NewIssueCode2 = "IPOPAT";
        public const string NewIssueCode3 = "IPOPAE";
        public const string NewIssueCode4 = "IPOPAN";
        public const string NewIssueCode5 = "IPODUT";
        public const string NewIssueCode6 = "IPODUE";
        public const string NewIssueCode7 = "IPODUN";

        public const string FixedIncomeAction1 = "REOAD";
        public const string FixedIncomeAction2 = "REOFC";
        public const string FixedIncomeAction3 = "REOPC";
        public const string FixedIncomeAction4 = "REOPY";
        public const string FixedIncomeAction5 = "REOMT";
        public const string FixedIncomeAction6 = "REOMP";

        public const string FICADeposit = "LS";
        public const string PensionDeposit = "LP";
        public const string AnnuityDeposit = "LA";
        public const string DepositReceived = "AADPR";
        public const string CheckPaid = "AACKP";
        public const string CheckDistribution = "MFCASCA";
        public const string ReturnedCheckNotification = "MFCHKRD";
        public const string EFTFailure1 = "MFCASES";
        public const string EFTFailure2 = "MFCASRR";
        public const string EFTFailure3 = "MFCASRD";
        public const string SmartCashMinBalance = "MFCOPFL";
        public const string SmartCashMaxBalance = "MFCOPCL";
        public const string SmartCashOverdraft = "MFCOPOV";

        public const string PositionAlert = "SPPOS";
        public const string MCPositionAlert = "MCPOS";

        public const string BalanceAlert = "SPBSM";
        public const string OpenOrderBalanceAlert = "OOBAL";
        public const string BalanceDetailAlert = "SPBDT";
        
        public const string ShadowPostHistory = "SPHIS";
        
        public const string MultiCurrencyHistory = "MCHIS";
        
        public const string FBSICycleCompletion = "CYCDT";

        public const string ProductInformationDT = "PIDT";
        public const string WealthBasketUpdate = "WB";
        public const string LegalMessage = "LEGAL";
        public const string ProductInformation = "MKTG";

        public const string SystemECAMessage = "SYSTEM";
        public const string UpgradeMessage = "UPGRADE";
        public const string ATPInternalSystemAlert = "INTERNAL";

        public const string CostBasisAlert = "CBUPD";
        public const string OpenOrderAlert = "ORDUP";

        /// <summary>
        /// The private constructor keeps the class from being instantiated or used as a base type.
        /// </summary>
        private AlertMsgType()
        {
        }
    }

    /// <summary>
    /// Holds pop-up, sound and tone choices. Only IsSoundSelected and SelectedTone raise change
    /// notifications, and each does so only when its value changes.
    /// </summary>
    public class AlertSettings : ObservableObject
    {
        private bool _isSoundSelected; 
        private string _selectedTone;

        public AlertSettings ()
        {
        }

	    /// <summary>
	    /// Copies three fields from the preference data, which must not be null because its members
	    /// are read directly.
	    /// </summary>
	    public AlertSettings(AlertNotificationPreferenceData settingsData)
        {
            IsPopUpSelected = settingsData.IsPopUpSelected;
            IsSoundSelected = settingsData.IsSoundSelected;
            SelectedTone = settingsData.SelectedTone;
        }

        /// <summary>
        /// This auto-property raises no change notification, unlike the two properties below it.
        /// </summary>
        public bool IsPopUpSelected { get; set; }

        public bool IsSoundSelected
        {
            get { return _isSoundSelected; }

            set
            {
                if (_isSoundSelected != value)
                {
                    _isSoundSelected = value;
                    RaisePropertyChanged("IsSoundSelected");
                }
            }
        }

        public string SelectedTone
        {
            get { return _selectedTone; }

            set
            {
                if (_selectedTone != value)
                {
                    _selectedTone = value;
                    RaisePropertyChanged("SelectedTone");
                }
            }
        }
    }

    /// <summary>
    /// A plain data holder for one position update, with no notification and no validation.
    /// </summary>
    public class PositionsAlert
    {
        public string Cusip { get; set; }

        public string Sedol { get; set; }

        public int AccountType { get; set; }

        public double Quantity { get; set; }

        public bool IsCurrencyPositionAlert { get; set; }

        public string CurrencySymbol { get; set; }

        public DateTime UpdateTimestamp { get; set; }
    }

    /// <summary>
    /// A plain holder of balance figures. Most are decimal amounts, but several indicators and
    /// UpdateTimeStamp are kept as unparsed strings.
    /// </summary>
    public class BalancesAlert
    {
        public decimal InstructAmt { get; set; }

        public string Networth { get; set; }

        public string OptionMoneyAmount { get; set; }

        public decimal MarginEquityAmount { get; set; }

        public decimal MarginEquityPercent { get; set; }

        public decimal OptionMarketValue { get; set; }

        public string CashAccounttRequired { get; set; }

        public string OptionRequired { get; set; }

        public decimal Sma { get; set; }

        public decimal CashBuyingPower { get; set; }

        public decimal MarginBuyingPower { get; set; }

        public decimal CashMarginBuyPower { get; set; }

        public decimal NonMarginBuyPower { get; set; }

        public decimal CorporateBondBuyPower { get; set; }

        public decimal MuniBondBuyingPower { get; set; }

        public decimal GovtBondBuyingPower { get; set; }

        public decimal IntraDayBuyingPower { get; set; }

        public string UnPriceInd { get; set; }

        public string DayTradeCallInd { get; set; }

        public string DayTradeRc81Ind { get; set; }

        public string DayTradeRc82Ind { get; set; }

        /// <summary>
        /// Stored as a string, unlike the DateTime timestamps in the other alert data classes.
        /// </summary>
        public string UpdateTimeStamp { get; set; }

        public decimal CashAvailWithdraw { get; set; }

        public decimal RunCollectedBalance { get; set; }

        public decimal PurchasePowerUsed { get; set; }

        public decimal PurchasePowerImpactActivity { get; set; }

        public decimal PurchasePowerCommitOpenOrd { get; set; }

        public decimal BuyingPowerUsed { get; set; }

        public decimal BuyingPowerImpactActivity { get; set; }

        public decimal BuyingPowerCommitOpenOrd { get; set; }

        public string UnpricedOrder { get; set; }

        public decimal UnsettledTrades { get; set; }

        public decimal SettledCash { get; set; }

        public decimal ForCashTrades { get; set; }

        public decimal TotalCashAndMargin { get; set; }

        public decimal ForNonMarginSecurities { get; set; }

        public decimal TotalAccountValue { get; set; }

        public decimal IntradayBuyingPower { get; set; }

        public decimal Options { get; set; }

        public decimal OptionsInTheMoney { get; set; }

        public decimal HeldShort { get; set; }

        public decimal HouseCallSurplus { get; set; }

        public decimal CashCoveredPutReserve { get; set; }

        public decimal CashSpreadReserve { get; set; }

        public decimal MarginEquity { get; set; }

        public decimal MarginEquityPercentage { get; set; }

        public decimal ForMarginTrades { get; set; }

        public decimal AvailableToWithdraw { get; set; }

        public decimal Cash { get; set; }

        public decimal MarginBalance { get; set; }

        public decimal ShortBalance { get; set; }

        public decimal ForCorporateBonds { get; set; }

        public decimal ForMunicipalBonds { get; set; }

        public decimal ForGovernmentBonds { get; set; }

        public decimal FederalCall { get; set; }

        public decimal BuyingPowerTodaysExecutedTransactions { get; set; }

        public decimal BuyingPowerCommittedToOpenOrders { get; set; }

        public decimal PurchasingPowerUsed { get; set; }

        public decimal PurchasingPowerTodaysExecutedTransactions { get; set; }

        public decimal PurchasingPowerCommittedToOpenOrders { get; set; }

        public decimal PrecMetalMktValue { get; set; }

        public decimal IntraUnCollectedBalance { get; set; }

        public decimal RcbRetail { get; set; }

        public decimal HeldInMargin { get; set; }

        public decimal AccountEquityPercent { get; set; }

        public decimal AvlNoMrgnImAmt { get; set; }

        public decimal Dividend { get; set; }

        public decimal CashDVPRVP { get; set; }

        public decimal CashWhenIssue { get; set; }
    }

    /// <summary>
    /// A plain holder for a cost-basis update with its recalculation status and several timestamps.
    /// </summary>
    public class CostBasisAlert
    {
        public double Quantity { get; set; }

        public int AccountType { get; set; }

        public string Cusip { get; set; }

        public CostBasisRecalcStatusCode RecalcStatCode { get; set; }

        public double CostBasis { get; set; }

        public double CostBasisPerShare { get; set; }

        public DateTime UpdateTimestamp { get; set; }

        public DateTime InpiUpdateTimestamp { get; set; }

        public DateTime LastRecalcTimeStamp { get; set; }

        public string AssetId { get; set; }
    }

    /// <summary>
    /// Order details for an alert. Its OrderStatus feeds both PartialIndicator here and
    /// Alert.AlertAction.
    /// </summary>
    public class OrdersAlert : ObservableObject
    {
        private AlertOrderStatus _orderStatus;

        public string OrderNumber { get; set; }

        public string FBSIOrderNumber { get; set; }

        /// <summary>
        /// Raises "OrderStatus" only when the value changes. Nothing notifies PartialIndicator,
        /// even though it depends on this value.
        /// </summary>
        public AlertOrderStatus OrderStatus
        {
            get { return _orderStatus; }

            set
            {
                if (value != _orderStatus)
                {
                    _orderStatus = value;
                    RaisePropertyChanged("OrderStatus");
                }
            }
        }

        /// <summary>
        /// Kept next to the typed OrderStatus; this file does not convert between the two.
        /// </summary>
        public string OrderStatusRaw { get; set; }

        public string OrderAction { get; set; }

        public decimal OriginalQuantity { get; set; }

        public decimal ExecutedQuantity { get; set; }

        public decimal ExecutedShares { get; set; }

        public decimal Total { get; set; }

        public decimal ExchangeRate { get; set; }

        public decimal FromQuantity { get; set; }

        public decimal ToQuantity { get; set; }

        public bool IsFullRequestRequired { get; set; }

        /// <summary>
        /// True for the three partially filled statuses. Alert.AlertAction reports PartiallyFilled
        /// as "PARTIAL FILL" and the other two as "CANCEL - PARTIAL FILL", while this flag treats
        /// all three alike.
        /// </summary>
        public bool PartialIndicator
        {
            get
            {
                var returnValue = false;

                switch (OrderStatus)
                {
                    case AlertOrderStatus.PartiallyFilled:
                    case AlertOrderStatus.PartiallyFilledCancelVerified:
                    case AlertOrderStatus.PartiallyFilledCancelPending:
                        returnValue = true;
                        break;
                }

                return returnValue;
            }
        }

        public DateTime ExecutionTime { get; set; }

        public int ExecutionSequenceNumber { get; set; }

        public decimal RemainingQuantity { get; set; }

        public decimal ExecutionPrice { get; set; }

        public decimal AveragePrice { get; set; }

        public bool IsCurrencyExchange { get; set; }

        public string ToCurrency { get; set; }

        public string FromCurrency { get; set; }

        public DateTime CancelDate { get; set; }
    }

    /// <summary>
    /// A delivery target for alerts. Unlike Alert, its setters raise change notification on every
    /// assignment, even when the value is unchanged.
    /// </summary>
    public class AlertDestination : ObservableObject
    {
        private string _name;
        private string _address;
        private string _destinationType;
        private string _format;
        private bool _isSelected;

        public AlertDestination()
        {
        }

        /// <summary>
        /// Copies all five properties from the source, which must not be null, so the copy can be
        /// edited without touching the original.
        /// </summary>
        public AlertDestination(AlertDestination destination)
        {
            Name = destination.Name;
            Address = destination.Address;
            DestinationType = destination.DestinationType;
            Format = destination.Format;
            IsSelected = destination.IsSelected;
        }

        /// <summary>
        /// IsSelected is not a parameter, so it keeps its default of false.
        /// </summary>
        public AlertDestination(string name, string address, string destinationType, string format)
        {
            Name = name;
            Address = address;
            DestinationType = destinationType;
            Format = format;
        }

        /// <summary>
        /// Each assignment made by the constructors also raises a notification, though nothing can
        /// be subscribed yet at that point.
        /// </summary>
        public string Name
        {
            get { return _name; }

            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Address
        {
            get { return _address; }

            set
            {
                _address = value;
                RaisePropertyChanged("Address");
            }
        }

        public string DestinationType
        {
            get { return _destinationType; }

            set
            {
                _destinationType = value;
                RaisePropertyChanged("DestinationType");
            }
        }

        public string Format
        {
            get { return _format; }

            set
            {
                _format = value;
                RaisePropertyChanged("Format");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }

            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
    }
}
