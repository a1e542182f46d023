/*
 * Defines the enums for an order's category, operation state, action, order type, time in force,
 * condition, price basis, quantity, trade type, account type and ticket. It also defines small
 * item classes that pair an enum key with a service code and display text. A static constructor
 * fills one shared list per choice from TradeConstants, once, before the type is first used, and
 * every ticket reads those same list objects. Several enums give one value more than one name, so
 * two names can compare equal. Some lists reuse a code, so a lookup by code returns the first
 * match in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// One order of a trade ticket: security, action, quantity, order type, prices, time in force and
    /// conditions, with the lists the tickets offer (codes from TradeConstants) and the state of its
    /// verify, preview and confirm. The instance members are in Trade.2.cs.
    /// </summary>
    public partial class Trade : ValidatingObservableObject
    {
        #region Enums

        /// <summary>
        /// Values run from 0 to 5 with no aliases, so Equity (0) is what an unset
        /// TradeCategoryTypes field holds.
        /// </summary>
        public enum TradeCategoryTypes
        {
            Equity,
            EquityOptionETF,
            MutualFund,
            DirectedEquity,
            DirectedOption,
            MultiLegOption
        }

        /// <summary>
        /// The states of an order on its way through the ticket (Edit, Verify, Confirm…) and the
        /// server's operation codes of a cancel (RFEJ, IPRV, WPRV, SDLD).
        /// </summary>
        public enum TradeOperationType
        {
            None,
            New,
            Edit,
            Verify,
            Confirm,
            RequestInFlight,
            PreTrade,
            Trade,
            TradeNew,
            TradeOpen,
            TradeCancel,
            Operation,
            Buy,
            Sell,
            RFEJ,
            IPRV,
            // The names the tickets and Trade Armor use for the states above: a previewed order
            // waits for its confirm, a changed one goes back to edit, a sent one is in flight.
            Default = Verify,
            Preview = Verify,
            ReplacedRequest = Verify,
            VerifyOperation = Verify,
            Reset = Edit,
            Modify = Edit,
            EditOperation = Edit,
            Submit = Confirm,
            ConfirmOperation = Confirm,
            Send = RequestInFlight,
            /// <summary>
            /// Counting from None as 0, Buy is 12 and Sell is 13. WPRV therefore equals Buy and
            /// SDLD equals Sell, so a test for Buy is also true for WPRV, and the two cannot be
            /// told apart by value.
            /// </summary>
            WPRV = Buy, // a cancel's confirm, as the order service reads it
            SDLD = Sell // a cancel's preview
        }

        /// <summary>
        /// Only Buy through ExchangeShares have entries in AllActionList. None, NoneSelected,
        /// Undefined, Unknown and ExchangeSharesUnique have no item there, so a lookup for them
        /// finds nothing.
        /// </summary>
        public enum Actions
        {
            None,
            NoneSelected,
            Undefined,
            Unknown,
            Buy,
            Sell,
            SellShort,
            BuyToCover,
            BuyToOpen,
            SellToClose,
            BuyToClose,
            SellToOpen,
            SellAllShares,
            MFBuy,
            MFSellDollars,
            MFSellShares,
            ExchangeDollars,
            ExchangeShares,
            ExchangeSharesUnique,
            /// <summary>
            /// These aliases share the value of the member on the right, so BuyCover == BuyToCover
            /// is true, and ToString may return either name.
            /// </summary>
            BuyCover = BuyToCover,
            BuyMutualFund = MFBuy,
            SellByDollars = MFSellDollars,
            SellByShares = MFSellShares,
            ExchangeByDollars = ExchangeDollars,
            ExchangeByShares = ExchangeShares
        }

        public enum OrderTypes
        {
            None,
            /// <summary>
            /// NoneSelected takes None's value 0, and implicit members count on from there, so
            /// Unknown is 1, Market is 4 and StopOnly is 24. StopOnly is therefore a different
            /// value from Stop and StopMarket, which alias StopLoss (6).
            /// </summary>
            NoneSelected = None,
            Unknown,
            Default,
            SelectOne,
            Market,
            Limit,
            StopLoss,
            StopLimit,
            TrailingStopDollar,
            TrailingStopPercent,
            TrailingStopLimitDollar,
            TrailingStopLimitPercent,
            TrailingStopBID,
            TrailingStopASK,
            TrailingStopLimitBID,
            TrailingStopLimitASK,
            TrailingStopLimitPercentageUpward,
            LimitOnClose,
            NetDebit,
            NetCredit,
            Even,
            Reserve,
            Discretionary,
            DiscretionaryReserve,
            StopOnly,
            Stop = StopLoss,
            StopMarket = StopLoss,
            /// <summary>
            /// Each trailing alias maps to a dollar or percent member, so TrailingStopLimit means
            /// the dollar form. Code that reads the unit must go by the value, not by which alias
            /// was written.
            /// </summary>
            TrailingStopLoss = TrailingStopDollar,
            TrailingStopLossAmount = TrailingStopDollar,
            TrailingStopLossPercent = TrailingStopPercent,
            TrailingStopPercentage = TrailingStopPercent,
            TrailingStopLimit = TrailingStopLimitDollar,
            TrailingStopLimitAmount = TrailingStopLimitDollar,
            TrailingStopLimitPercentage = TrailingStopLimitPercent
        }

        /// <summary>
        /// DAY and the three GTC spellings are aliases. Only Day, GTC and Custom have items in
        /// AllTIFList, so the other members get no item there.
        /// </summary>
        public enum TIFs
        {
            None,
            NoneSelected,
            Default,
            UserDefault,
            Day,
            GTC,
            GTD,
            Custom,
            DayPlus,
            EXT,
            EC5,
            Month,
            DAY = Day,
            GoodTilCancelled = GTC,
            GoodTillCanceled = GTC,
            Good_til_Canceled = GTC
        }

        /// <summary>
        /// Last here is a separate value (4), not an alias. Neither it nor
        /// OneTriggersOtherAndItsProtective has an entry in AllConditionList.
        /// </summary>
        public enum Conditions
        {
            None,
            AllOrNone,
            DoNotReduce,
            AllorNoneAndDoNotReduce,
            Last,
            OneTriggersOtherAndItsProtective
        }

        /// <summary>
        /// Last is 0, so an unset BasedOnTypes field reads as Last.
        /// </summary>
        public enum BasedOnTypes
        {
            Last,
            Bid,
            Ask,
            BasedOnLast = Last,
            BasedOnBid = Bid,
            BasedOnAsk = Ask
        }

        /// <summary>
        /// Shares is 0, the value an unset field holds. AllSharesOrMax has its own value but is
        /// sent with the shares code (see AllQuantityTypeList).
        /// </summary>
        public enum QuantityTypes
        {
            Shares,
            Dollars,
            AllSharesOrMax
        }

        /// <summary>
        /// Cash is 0, so an unset TradeTypes field reads as Cash.
        /// </summary>
        public enum TradeTypes
        {
            Cash,
            Margin,
            Short
        }

        public enum BrokerageAccountTypes
        {
            OLTXAccountType0,
            OLTXAccountType5,
            OLTXAccountType6
        }

        /// <summary>
        /// Each member pairs with one item in TradeTicketTypeList, which keeps the enum in
        /// TicketType and the string code as its Key.
        /// </summary>
        public enum TradeTicketTypes
        {
            Standard,
            Directed,
            Multi
        }

        public enum BookActions
        {
            SellOrBuy,
            SellShortOrBuyToCover,
            SelltoCloseBuytoOpen,
            SelltoOpenBuytoClose,
            SelltoOpenBuytoOpen
        }

        public enum BookColorSchemes
        {
            Blue,
            Green,
            Gray
        }

        #endregion

        #region Item classes

        /// <summary>
        /// A choice of one of the enums above: the key, the code the services take and the text shown.
        /// </summary>
        public class ListItem<T>
        {
            public ListItem(T key, string code, string description)
            {
                Key = key;
                Code = code;
                Description = description;
            }

            public T Key { get; set; }

            public string Code { get; set; }

            public string Description { get; set; }

            /// <summary>
            /// Stays null until DTCode is set; while it is null, DTCode returns Code. Setting
            /// DTCode back to null restores that fallback, and only null falls back.
            /// </summary>
            private string _dtCode;

            /// <summary>The code the directed-trade request uses; the plain code unless the item sets its own.</summary>
            public string DTCode { get { return _dtCode ?? Code; } set { _dtCode = value; } }

            /// <summary>
            /// Returns Description, so a control that shows items by ToString displays the text,
            /// not the service code.
            /// </summary>
            public override string ToString()
            {
                return Description;
            }
        }

        public class TradeActionItem : ListItem<Actions>
        {
            public TradeActionItem(Actions key, string code, string description) : base(key, code, description) { }
        }

        public class OrderTypeItem : ListItem<OrderTypes>
        {
            /// <summary>
            /// dollarPercent stays null for non-trailing types. In AllOrderTypeList only the four
            /// trailing types pass TrailingDollar or TrailingPercent.
            /// </summary>
            public OrderTypeItem(OrderTypes key, string code, string description, string dollarPercent = null)
                : base(key, code, description)
            {
                DollarPercent = dollarPercent;
            }

            /// <summary>"D" or "P" for the trailing types, the unit of their trailing amount.</summary>
            public string DollarPercent { get; set; }
        }

        public class TIFItem : ListItem<TIFs>
        {
            public TIFItem(TIFs key, string code, string description, string abbreviation = null)
                : base(key, code, description)
            {
                // When no abbreviation is passed, the description stands in. For example, the Day
                // item's Abbreviation is TIFDayDesc, while GTC gets TIFGTCAbbr.
                Abbreviation = abbreviation ?? description;
            }

            public string Abbreviation { get; set; }

            /// <summary>The description a custom time in force shows instead ("Custom Day").</summary>
            public string CustomDescription { get; set; }

            /// <summary>The short form a custom time in force shows instead ("Custom GTC").</summary>
            public string CustomAbbreviation { get; set; }
        }

        public class ConditionItem : ListItem<Conditions>
        {
            /// <summary>
            /// Unlike TIFItem, the abbreviation has no fallback to the description, so a null
            /// passed here stays null.
            /// </summary>
            public ConditionItem(Conditions key, string code, string description, string abbreviation)
                : base(key, code, description)
            {
                Abbreviation = abbreviation;
            }

            public string Abbreviation { get; set; }
        }

        public class BasedOnItem : ListItem<BasedOnTypes>
        {
            public BasedOnItem(BasedOnTypes key, string code, string description) : base(key, code, description) { }
        }

        public class QuantityTypeItem : ListItem<QuantityTypes>
        {
            public QuantityTypeItem(QuantityTypes key, string code, string description) : base(key, code, description) { }
        }

        public class TradeTypeItem : ListItem<TradeTypes>
        {
            public TradeTypeItem(TradeTypes key, string code, string description) : base(key, code, description) { }
        }

        public class BrokerageAccountTypeItem : ListItem<BrokerageAccountTypes>
        {
            public BrokerageAccountTypeItem(BrokerageAccountTypes key, string code, string description) : base(key, code, description) { }
        }

        /// <summary>
        /// A default ticket of the trade settings; its Key is the code the preference stores and
        /// the context menu reads ("S", "D", "M").
        /// </summary>
        public class TradeTicketTypeItem : ListItem<string>
        {
            /// <summary>
            /// The string code is passed as both key and code, so Key and Code start out equal; the
            /// enum is kept separately in TicketType.
            /// </summary>
            public TradeTicketTypeItem(TradeTicketTypes ticketType, string code, string description) : base(code, code, description)
            {
                TicketType = ticketType;
            }

            /// <summary>
            /// TicketType is fixed at construction, while the inherited Key, Code and Description
            /// keep public setters.
            /// </summary>
            public TradeTicketTypes TicketType { get; private set; }
        }

        /// <summary>
        /// A preset limit price of the directed-trade ticket: where the limit goes relative to the bid or ask.
        /// </summary>
        public class PresetLimitItem
        {
            public PresetLimitItem(string code, string description)
            {
                Code = code;
                Description = description;
            }

            /// <summary>
            /// Key reads this property, so setting Code also changes Key.
            /// </summary>
            public string Code { get; set; }

            /// <summary>The preset's code, the name the preferences and the price rules know it by ("BuyATask").</summary>
            public string Key { get { return Code; } }

            public string Description { get; set; }

            public override string ToString()
            {
                return Description;
            }
        }

        /// <summary>
        /// How many days from today a custom time in force cancels the order.
        /// </summary>
        public class DefaultCancelDayItem
        {
            public DefaultCancelDayItem(double key, string description)
            {
                // Key is a double, so an item can hold a fractional number of days. Nothing here
                // ties Description to that number.
                Key = key;
                Description = description;
            }

            /// <summary>The number of days out.</summary>
            public double Key { get; set; }

            public string Description { get; set; }

            public override string ToString()
            {
                return Description;
            }
        }

        #endregion

        #region Lists

        /// <summary>
        /// Each list is built once by the static constructor and shared by every Trade. The setters
        /// are private, but the List objects are mutable, so an item added or removed by any caller
        /// is seen by all tickets.
        /// </summary>
        public static List<TradeActionItem> AllActionList { get; private set; }
        public static List<OrderTypeItem> AllOrderTypeList { get; private set; }
        public static List<TIFItem> AllTIFList { get; private set; }
        public static List<ConditionItem> AllConditionList { get; private set; }
        public static List<BasedOnItem> AllBasedOnList { get; private set; }
        public static List<QuantityTypeItem> AllQuantityTypeList { get; private set; }
        public static List<TradeTypeItem> AllTradeTypeList { get; private set; }
        public static List<BrokerageAccountTypeItem> AllBrokerageAccountTypeList { get; private set; }
        public static List<TradeTicketTypeItem> TradeTicketTypeList { get; private set; }
        public static List<PresetLimitItem> AllPresetBuyLimitList { get; private set; }
        public static List<PresetLimitItem> AllPresetSellLimitList { get; private set; }
        public static List<string> AllDisplayQuantityList { get; private set; }

        /// <summary>
        /// The runtime runs this once, before the first access to any static member or the first
        /// instance, so every list exists before a ticket reads it. An exception thrown here would
        /// leave the type unusable.
        /// </summary>
        static Trade()
        {
            // Each Actions value appears at most once here, so a lookup by Key returns a single
            // item. Mutual fund actions follow the equity and option actions in the same list.
            AllActionList = new List<TradeActionItem>
            {
                new TradeActionItem(Actions.Buy, TradeConstants.ActionBuyCode, TradeConstants.ActionBuyDesc),
                new TradeActionItem(Actions.Sell, TradeConstants.ActionSellCode, TradeConstants.ActionSellDesc),
                new TradeActionItem(Actions.SellAllShares, TradeConstants.ActionSellAllCode, TradeConstants.ActionSellAllDesc),
                new TradeActionItem(Actions.SellShort, TradeConstants.ActionSellShortCode, TradeConstants.ActionSellShortDesc),
                new TradeActionItem(Actions.BuyToCover, TradeConstants.ActionBuytoCoverCode, TradeConstants.ActionBuytoCoverDesc),
                new TradeActionItem(Actions.BuyToOpen, TradeConstants.ActionBuytoOpenCode, TradeConstants.ActionBuytoOpenDesc),
                new TradeActionItem(Actions.SellToClose, TradeConstants.ActionSelltoCloseCode, TradeConstants.ActionSelltoCloseDesc),
                new TradeActionItem(Actions.BuyToClose, TradeConstants.ActionBuytoCloseCode, TradeConstants.ActionBuytoCloseDesc),
                new TradeActionItem(Actions.SellToOpen, TradeConstants.ActionSelltoOpenCode, TradeConstants.ActionSelltoOpenDesc),
                new TradeActionItem(Actions.MFBuy, TradeConstants.MFActionBuyCode, TradeConstants.MFActionBuyDesc),
                new TradeActionItem(Actions.MFSellDollars, TradeConstants.MFActionSellDollarsCode, TradeConstants.MFActionSellDollarsDesc),
                new TradeActionItem(Actions.MFSellShares, TradeConstants.MFActionSellSharesCode, TradeConstants.MFActionSellSharesDesc),
                new TradeActionItem(Actions.ExchangeDollars, TradeConstants.MFActionExchangeDollarsCode, TradeConstants.MFActionExchangeDollarsDesc),
                new TradeActionItem(Actions.ExchangeShares, TradeConstants.MFActionExchangeSharesCode, TradeConstants.MFActionExchangeSharesDesc)
            };

            // Only eleven order types get items. The bid and ask trailing types, LimitOnClose,
            // Reserve, Discretionary, DiscretionaryReserve and StopOnly have none, so a lookup for
            // them returns no item.
            AllOrderTypeList = new List<OrderTypeItem>
            {
                new OrderTypeItem(OrderTypes.Market, TradeConstants.PriceTypeMarketCode, TradeConstants.PriceTypeMarketDesc),
                new OrderTypeItem(OrderTypes.Limit, TradeConstants.PriceTypeLimitCode, TradeConstants.PriceTypeLimitDesc),
                new OrderTypeItem(OrderTypes.StopLoss, TradeConstants.PriceTypeStopCode, TradeConstants.PriceTypeStopDesc),
                new OrderTypeItem(OrderTypes.StopLimit, TradeConstants.PriceTypeStopLimitCode, TradeConstants.PriceTypeStopLimitDesc),
                new OrderTypeItem(OrderTypes.TrailingStopDollar, TradeConstants.PriceTypeTrailingStopDollarCode, TradeConstants.PriceTypeTrailingStopDollarDesc, TradeConstants.TrailingDollar),
                new OrderTypeItem(OrderTypes.TrailingStopPercent, TradeConstants.PriceTypeTrailingStopPercentCode, TradeConstants.PriceTypeTrailingStopPercentDesc, TradeConstants.TrailingPercent),
                new OrderTypeItem(OrderTypes.TrailingStopLimitDollar, TradeConstants.PriceTypeTrailingStopLimitDollarCode, TradeConstants.PriceTypeTrailingStopLimitDollarDesc, TradeConstants.TrailingDollar),
                new OrderTypeItem(OrderTypes.TrailingStopLimitPercent, TradeConstants.PriceTypeTrailingStopLimitPercentCode, TradeConstants.PriceTypeTrailingStopLimitPercentDesc, TradeConstants.TrailingPercent),
                new OrderTypeItem(OrderTypes.NetDebit, TradeConstants.PriceTypeNetDebitCode, TradeConstants.PriceTypeNetDebitDesc),
                new OrderTypeItem(OrderTypes.NetCredit, TradeConstants.PriceTypeNetCreditCode, TradeConstants.PriceTypeNetCreditDesc),
                new OrderTypeItem(OrderTypes.Even, TradeConstants.PriceTypeEvenCode, TradeConstants.PriceTypeEvenDesc)
            };

            // Custom reuses TIFGTCCode, so a search by Code for that code finds the GTC item
            // first, and Custom is told apart only by its Key. Its description is the literal
            // "Custom", and with no abbreviation passed, that is also its Abbreviation.
            AllTIFList = new List<TIFItem>
            {
                new TIFItem(TIFs.Day, TradeConstants.TIFDayCode, TradeConstants.TIFDayDesc),
                new TIFItem(TIFs.GTC, TradeConstants.TIFGTCCode, TradeConstants.TIFGTCDesc, TradeConstants.TIFGTCAbbr),
                new TIFItem(TIFs.Custom, TradeConstants.TIFGTCCode, "Custom")
            };

            // None is the first item and has its own code, so choosing no condition selects an
            // item like any other.
            AllConditionList = new List<ConditionItem>
            {
                new ConditionItem(Conditions.None, TradeConstants.ConditionNoneCode, TradeConstants.ConditionNoneDesc, TradeConstants.ConditionNoneAbbr),
                new ConditionItem(Conditions.AllOrNone, TradeConstants.ConditionAONCode, TradeConstants.ConditionAONDesc, TradeConstants.ConditionAONAbbr),
                new ConditionItem(Conditions.DoNotReduce, TradeConstants.ConditionDoNotReduceCode, TradeConstants.ConditionDoNotReduceDesc, TradeConstants.ConditionDoNotReduceAbbr),
                new ConditionItem(Conditions.AllorNoneAndDoNotReduce, TradeConstants.ConditionAllDoNotReduceCode, TradeConstants.ConditionAllDoNotReduceDesc, TradeConstants.ConditionAllDoNotReduceAbbr)
            };

            AllBasedOnList = new List<BasedOnItem>
            {
                new BasedOnItem(BasedOnTypes.Last, TradeConstants.BasedOnLastCode, TradeConstants.BasedOnLastDesc),
                new BasedOnItem(BasedOnTypes.Bid, TradeConstants.BasedOnBidCode, TradeConstants.BasedOnBidDesc),
                new BasedOnItem(BasedOnTypes.Ask, TradeConstants.BasedOnAskCode, TradeConstants.BasedOnAskDesc)
            };

            // AllSharesOrMax is sent with the same QuantityTypeShares code as Shares. Only its Key
            // and the text "All Shares" tell the two apart, and a lookup by code returns Shares.
            AllQuantityTypeList = new List<QuantityTypeItem>
            {
                new QuantityTypeItem(QuantityTypes.Shares, TradeConstants.QuantityTypeShares, "Shares"),
                new QuantityTypeItem(QuantityTypes.Dollars, TradeConstants.QuantityTypeDollars, "Dollars"),
                new QuantityTypeItem(QuantityTypes.AllSharesOrMax, TradeConstants.QuantityTypeShares, "All Shares")
            };

            AllTradeTypeList = new List<TradeTypeItem>
            {
                new TradeTypeItem(TradeTypes.Cash, TradeConstants.TradeTypeCashCode, TradeConstants.TradeTypeCashDesc),
                new TradeTypeItem(TradeTypes.Margin, TradeConstants.TradeTypeMarginCode, TradeConstants.TradeTypeMarginDesc),
                new TradeTypeItem(TradeTypes.Short, TradeConstants.TradeTypeShortCode, TradeConstants.TradeTypeShortDesc)
            };

            // Each account type uses one TradeConstants value as both its code and its
            // description, so the text shown is the code itself.
            AllBrokerageAccountTypeList = new List<BrokerageAccountTypeItem>
            {
                new BrokerageAccountTypeItem(BrokerageAccountTypes.OLTXAccountType0, TradeConstants.OLTXAccountType0, TradeConstants.OLTXAccountType0),
                new BrokerageAccountTypeItem(BrokerageAccountTypes.OLTXAccountType5, TradeConstants.OLTXAccountType5, TradeConstants.OLTXAccountType5),
                new BrokerageAccountTypeItem(BrokerageAccountTypes.OLTXAccountType6, TradeConstants.OLTXAccountType6, TradeConstants.OLTXAccountType6)
            };

            TradeTicketTypeList = new List<TradeTicketTypeItem>
            {
                new TradeTicketTypeItem(TradeTicketTypes.Standard, TradeConstants.TradeTicketTypeStandardCode, TradeConstants.TradeTicketTypeStandardDesc),
                new TradeTicketTypeItem(TradeTicketTypes.Directed, TradeConstants.TradeTicketTypeDirectedCode, TradeConstants.TradeTicketTypeDirectedDesc),
                new TradeTicketTypeItem(TradeTicketTypes.Multi, TradeConstants.TradeTicketTypeMultiCode, TradeConstants.TradeTicketTypeMultiDesc)
            };

            // The sell presets are the "Sell..." codes and the buy presets the "Buy..." codes that the
            // ticket prices its sell and buy orders by; the empty key is no preset.
            AllPresetSellLimitList = new List<PresetLimitItem>
            {
                new PresetLimitItem(string.Empty, TradeConstants.NONE),
                new PresetLimitItem(TradeConstants.PresentBuyLimitSellaboveAskCode, TradeConstants.PresentBuyLimitSellaboveAskDesc),
                new PresetLimitItem(TradeConstants.PresentBuyLimitSellATAskCode, TradeConstants.PresentBuyLimitSellATAskDesc),
                new PresetLimitItem(TradeConstants.PresentBuyLimitSellBelowAskCode, TradeConstants.PresentBuyLimitSellBelowAskDesc),
                new PresetLimitItem(TradeConstants.PresentBuyLimitSellaboveBidCode, TradeConstants.PresentBuyLimitSellaboveBidDesc),
                new PresetLimitItem(TradeConstants.PresentBuyLimitSellATBidCode, TradeConstants.PresentBuyLimitSellATBidDesc),
                new PresetLimitItem(TradeConstants.PresentBuyLimitSellBelowBidCode, TradeConstants.PresentBuyLimitSellBelowBidDesc)
            };

            // As in the sell list, index 0 is the NONE entry, so the first item of either list
            // means no preset.
            AllPresetBuyLimitList = new List<PresetLimitItem>
            {
                new PresetLimitItem(string.Empty, TradeConstants.NONE),
                new PresetLimitItem(TradeConstants.PresentSellLimitBuyaboveAskCode, TradeConstants.PresentSellLimitBuyaboveAskDesc),
                new PresetLimitItem(TradeConstants.PresentSellLimitBuyAtAskCode, TradeConstants.PresentSellLimitBuyAtAskDesc),
                new PresetLimitItem(TradeConstants.PresentSellLimitBuyBelowAskCode, TradeConstants.PresentSellLimitBuyBelowAskDesc),
                new PresetLimitItem(TradeConstants.PresentSellLimitBuyAboveBidCode, TradeConstants.PresentSellLimitBuyAboveBidDesc),
                new PresetLimitItem(TradeConstants.PresentSellLimitBuyAtBidCode, TradeConstants.PresentSellLimitBuyAtBidDesc),
                new PresetLimitItem(TradeConstants.PresentSellLimitBuyBelowBidCode, TradeConstants.PresentSellLimitBuyBelowBidDesc)
            };

            // The entries are strings. "All" is not a number, so code that parses a chosen entry
            // as a quantity must handle it before parsing the others (100 to 1000).
            AllDisplayQuantityList = new List<string> { "All", "100", "200", "500", "1000" };
        }

        #endregion
    }
}
