using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Represents the client balances
    /// </summary>
    public class Balances
    {
        /// <summary>
        /// Backing field for DayTradeBuyingPower. It stays null until a value is supplied, which
        /// the setter uses to set DayTradeIndicator.
        /// </summary>
        private decimal? _dayTradeBuyingPower = null;
        /// <summary>
        /// Backing field for DayTradeCallAmount. Null means no day-trade call amount was supplied,
        /// and the setter turns that into a false DayTradeIndicator.
        /// </summary>
        private decimal? _dayTradeCallAmount = null;

        /// <summary>
        /// Gets or sets the total account value.
        /// </summary>
        /// <value>The total account value.</value>
        public decimal TotalAccountValue { get; set; }
        /// <summary>
        /// Gets or sets the core money market.
        /// </summary>
        /// <value>The core money market.</value>
        public decimal CoreMoneyMarket { get; set; }
        /// <summary>
        /// Gets or sets the money market balance.
        /// </summary>
        /// <value>
        /// The money market balance.
        /// </value>
        public decimal MoneyMarketBalance { get; set; }
        /// <summary>
        /// Gets or sets the other money market.
        /// </summary>
        /// <value>The other money market.</value>
        public decimal OtherMoneyMarket { get; set; }
        /// <summary>
        /// Gets or sets the cash market value.
        /// </summary>
        /// <value>The cash market value.</value>
        public decimal CashMarketValue { get; set; }
        /// <summary>
        /// Gets or sets the held in margin.
        /// </summary>
        /// <value>The held in margin.</value>
        public decimal HeldInMargin { get; set; }
        /// <summary>
        /// Gets or sets the held short.
        /// </summary>
        /// <value>The held short.</value>
        public decimal HeldShort { get; set; }
        /// <summary>
        /// Gets or sets the cash covered put reserve.
        /// </summary>
        /// <value>The cash covered put reserve.</value>
        public decimal CashCoveredPutReserve { get; set; }
        /// <summary>
        /// Gets or sets the buying power used.
        /// </summary>
        /// <value>The buying power used.</value>
        public decimal BuyingPowerUsed { get; set; }
        /// <summary>
        /// Gets or sets the buying power todays executed transactions.
        /// </summary>
        /// <value>The buying power todays executed transactions.</value>
        public decimal BuyingPowerTodaysExecutedTransactions { get; set; }
        /// <summary>
        /// Gets or sets the buying power committed to open orders.
        /// </summary>
        /// <value>The buying power committed to open orders.</value>
        public decimal BuyingPowerCommittedToOpenOrders { get; set; }

        /// <summary>
        /// Gets or sets the purchasing power used.
        /// </summary>
        /// <value>The purchasing power used.</value>
        public decimal PurchasingPowerUsed { get; set; }
        /// <summary>
        /// Gets or sets the intra un collected balance.
        /// </summary>
        /// <value>The intra un collected balance.</value>
        public decimal IntraUnCollectedBalance { get; set; }
        /// <summary>
        /// Gets or sets the RCB retail.
        /// </summary>
        /// <value>The RCB retail.</value>
        public decimal RcbRetail { get; set; }

        /// <summary>
        /// Gets or sets the total cash and margin.
        /// </summary>
        /// <value>The total cash and margin.</value>
        public decimal TotalCashAndMargin { get; set; }
        /// <summary>
        /// Gets or sets for margin trades.
        /// </summary>
        /// <value>for margin trades.</value>
        public decimal ForMarginTrades { get; set; }
        /// <summary>
        /// Gets or sets for cash trades.
        /// </summary>
        /// <value>for cash trades.</value>
        public decimal ForCashTrades { get; set; }
        /// <summary>
        /// Gets or sets the purchasing power todays executed transactions.
        /// </summary>
        /// <value>The purchasing power todays executed transactions.</value>
        public decimal PurchasingPowerTodaysExecutedTransactions { get; set; }
        /// <summary>
        /// Gets or sets the purchasing power committed to open orders.
        /// </summary>
        /// <value>The purchasing power committed to open orders.</value>
        public decimal PurchasingPowerCommittedToOpenOrders { get; set; }
        /// <summary>
        /// Gets or sets for non margin securities.
        /// </summary>
        /// <value>for non margin securities.</value>
        public decimal ForNonMarginSecurities { get; set; }
        /// <summary>
        /// Gets or sets for corporate bonds.
        /// </summary>
        /// <value>for corporate bonds.</value>
        public decimal ForCorporateBonds { get; set; }
        /// <summary>
        /// Gets or sets for government bonds.
        /// </summary>
        /// <value>for government bonds.</value>
        public decimal ForGovernmentBonds { get; set; }
        /// <summary>
        /// Gets or sets the house call surplus.
        /// </summary>
        /// <value>The house call surplus.</value>
        public decimal HouseCallSurplus { get; set; }

        /// <summary>
        /// Gets or sets the exchange call surplus.
        /// </summary>
        /// <value>The exchange call surplus.</value>
        public decimal ExchangeCallSurplus { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the options in the money.
        /// </summary>
        /// <value>The options in the money.</value>
        public decimal OptionsInTheMoney { get; set; }

        /// <summary>
        /// Gets or sets the cash.
        /// </summary>
        /// <value>The cash.</value>
        public decimal Cash { get; set; }

        /// <summary>
        /// Gets or sets the borrowing on margin.
        /// </summary>
        /// <value>The borrowing on margin.</value>
        public decimal BorrowingOnMargin { get; set; }

        /// <summary>
        /// Gets or sets the available to withdraw.
        /// </summary>
        /// <value>The available to withdraw.</value>
        public decimal AvailableToWithdraw { get; set; }

        /// <summary>
        /// Gets or sets the market value of securities.
        /// </summary>
        /// <value>The market value of securities.</value>
        public decimal MarketValueOfSecurities { get; set; }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        public decimal Options { get; set; }

        /// <summary>
        /// Gets or sets the margin rate.
        /// </summary>
        /// <value>The margin rate.</value>
        public decimal MarginRate { get; set; }

        /// <summary>
        /// Gets or sets the cash spread reserve.
        /// </summary>
        /// <value>The cash spread reserve.</value>
        public decimal? CashSpreadReserve { get; set; }

        /// <summary>
        /// Gets or sets the intraday pending margin.
        /// </summary>
        /// <value>The intraday pending margin.</value>
        public decimal IntradayPendingMargin { get; set; }

        /// <summary>
        /// Gets or sets the intraday pending margin percentage.
        /// </summary>
        /// <value>The intraday pending margin percentage.</value>
        public decimal IntradayPendingMarginPercentage { get; set; }

        /// <summary>
        /// Gets or sets for munipal bonds.
        /// </summary>
        /// <value>for munipal bonds.</value>
        public decimal ForMunicipalBonds { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [day trade indicator].
        /// </summary>
        /// <value><c>true</c> if [day trade indicator]; otherwise, <c>false</c>.</value>
        public bool DayTradeIndicator { get; set; }
        /// <summary>
        /// Gets or sets the prec metal mkt value.
        /// </summary>
        /// <value>The prec metal mkt value.</value>
        public decimal? PrecMetalMktValue { get; set; }
        /// <summary>
        /// Gets or sets the money market fund balance.
        /// </summary>
        /// <value>The money market fund balance.</value>
        public decimal MoneyMarketFundBalance { get; set; }
        /// <summary>
        /// Gets or sets the core fund cusip.
        /// </summary>
        /// <value>The core fund cusip.</value>
        public string CoreFundCusip { get; set; }
        /// <summary>
        /// Net Liquidity Value
        /// </summary>
        /// <value>The margin equity.</value>
        public decimal MarginEquity { get; set; }
        /// <summary>
        /// Net Liquidity %
        /// </summary>
        /// <value>The margin equity percentage.</value>
        public decimal MarginEquityPercentage { get; set; }

        /// <summary>
        /// Gets or sets the settled cash.
        /// </summary>
        /// <value>The settled cash.</value>
        public decimal SettledCash { get; set; }

        /// <summary>
        /// Gets or sets the intraday buying power.
        /// </summary>
        /// <value>The intraday buying power.</value>
        public decimal IntradayBuyingPower { get; set; }

        /// <summary>
        /// Gets or sets the unsettled trades.
        /// </summary>
        /// <value>The unsettled trades.</value>
        public decimal UnsettledTrades { get; set; }

        /// <summary>
        /// Gets or sets the federal call.
        /// </summary>
        /// <value>The federal call.</value>
        public decimal FederalCall { get; set; }

        /// <summary>
        /// Gets or sets the margin balance.
        /// </summary>
        /// <value>The margin balance.</value>
        public decimal MarginBalance { get; set; }

        /// <summary>
        /// Gets or sets the short balance.
        /// </summary>
        /// <value>The short balance.</value>
        public decimal ShortBalance { get; set; }

        /// <summary>
        /// Gets or sets the market value.
        /// </summary>
        /// <value>The market value.</value>
        public decimal MarketValue { get; set; }

        /// <summary>
        /// Gets or sets the acct equity percent.
        /// </summary>
        /// <value>The acct equity percent.</value>
        public decimal AcctEquityPercent { get; set; }

        /// <summary>
        /// Gets or sets the avail no margin impact.
        /// </summary>
        /// <value>The avail no margin impact.</value>
        public decimal AvailNoMarginImpact { get; set; }

        /// <summary>
        /// Gets or sets the daily mark to market.
        /// </summary>
        /// <value>The daily mark to market.</value>
        public decimal DailyMarkToMarket { get; set; }

        /// <summary>
        /// Gets or sets the dividend.
        /// </summary>
        /// <value>The dividend.</value>
        public decimal Dividend { get; set; }

        /// <summary>
        /// Gets or sets the cash DVPRVP.
        /// </summary>
        /// <value>The cash DVPRVP.</value>
        public decimal CashDVPRVP { get; set; }
        /// <summary>
        /// Gets or sets the cash when issue.
        /// </summary>
        /// <value>The cash when issue.</value>
        public decimal CashWhenIssue { get; set; }

        /// <summary>
        /// Gets or sets the day trade buying power.
        /// </summary>
        /// <value>The day trade buying power.</value>
        public decimal? DayTradeBuyingPower
        {
            // Returns null when no day-trade buying power was supplied. Callers must not treat
            // null as zero.
            get { return _dayTradeBuyingPower; }
            set 
            { 
                // Lifted nullable comparison: null to null counts as equal, so assigning the same
                // value again, including null again, changes nothing. DayTradeIndicator is then
                // not recomputed either.
                if (_dayTradeBuyingPower != value)
                {
                    _dayTradeBuyingPower = value;
                    // DayTradeIndicator follows whichever of this property or DayTradeCallAmount
                    // last changed. For example, setting this to 500 and then DayTradeCallAmount
                    // to null leaves the indicator false, even though this property still holds
                    // 500.
                    DayTradeIndicator = _dayTradeBuyingPower.HasValue;
                }
            }
        }

        /// <summary>
        /// NASD Day Trade Buying and CAll Parameters
        /// which includes specific data for day-trade Buying Power and call calculations.This message
        /// is sent when a day-trade minimum is required.
        /// </summary>
        /// <value>The day trade call amount.</value>
        public decimal? DayTradeCallAmount
        {
            get { return _dayTradeCallAmount; }
            // Returns null when no day-trade call amount was supplied.
            set 
            {
                // An assignment equal to the stored value, including null to null, is ignored.
                // DayTradeIndicator is only touched when the amount actually changes.
                if (_dayTradeCallAmount != value)
                {
                    _dayTradeCallAmount = value;
                    // This overwrites any indicator value set through DayTradeBuyingPower or
                    // directly on DayTradeIndicator. Because the last changed setter decides, the
                    // order in which the two day-trade properties are filled matters.
                    DayTradeIndicator = _dayTradeCallAmount.HasValue;
                }
            }
        }


    }

    /// <summary>
    /// Gets a short summary showing all outstanding positions and related values.
    /// </summary>
    public class MarginCallSummary
    {
        /// <summary>
        /// Gets or sets the time stamp.
        /// </summary>
        /// <value>The time stamp.</value>
        public DateTime TimeStamp { get; set; }
        /// <summary>
        /// Gets or sets the cash core.
        /// </summary>
        /// <value>The cash core.</value>
        public decimal CashCore { get; set; }
        /// <summary>
        /// Gets or sets the margin calls today.
        /// </summary>
        /// <value>The margin calls today.</value>
        public decimal MarginCallsToday { get; set; }
        /// <summary>
        /// Gets or sets the day trade calls today.
        /// </summary>
        /// <value>The day trade calls today.</value>
        public decimal DayTradeCallsToday { get; set; }
        /// <summary>
        /// Gets or sets the current house calls.
        /// </summary>
        /// <value>The current house calls.</value>
        public decimal CurrentHouseCalls { get; set; }
        /// <summary>
        /// Gets or sets the current fed calls.
        /// </summary>
        /// <value>The current fed calls.</value>
        public decimal CurrentFedCalls { get; set; }
        /// <summary>
        /// Gets or sets the current exchange calls.
        /// </summary>
        /// <value>The current exchange calls.</value>
        public decimal CurrentExchangeCalls { get; set; }
        /// <summary>
        /// Gets or sets the prior house calls.
        /// </summary>
        /// <value>The prior house calls.</value>
        public decimal PriorHouseCalls { get; set; }
        /// <summary>
        /// Gets or sets the prior fed calls.
        /// </summary>
        /// <value>The prior fed calls.</value>
        public decimal PriorFedCalls { get; set; }
        /// <summary>
        /// Gets or sets the prior exchange calls.
        /// </summary>
        /// <value>The prior exchange calls.</value>
        public decimal PriorExchangeCalls { get; set; }
        /// <summary>
        /// Gets or sets the day trade call.
        /// </summary>
        /// <value>The day trade call.</value>
        public decimal DayTradeCall { get; set; }
        /// <summary>
        /// Gets or sets the day trade min equity call.
        /// </summary>
        /// <value>The day trade min equity call.</value>
        public decimal DayTradeMinEquityCall { get; set; }
        /// <summary>
        /// Gets the total calls today.
        /// </summary>
        /// <value>The total calls today.</value>
        public decimal TotalCallsToday
        {
            // Computed on every read and never stored, so it always reflects the two counts as
            // they stand. For example, 2 margin calls and 1 day-trade call give 3. The current and
            // prior house, fed and exchange call figures are not part of this sum.
            get { return this.MarginCallsToday + this.DayTradeCallsToday; }
        }
    }

    ///<summary>
    /// Gets a detailed report of the margin calls, if any.
    ///</summary>
    public class MarginCallDetail
    {

        /// <summary>
        /// Gets or sets the due date.
        /// </summary>
        /// <value>The due date.</value>
        public DateTime DueDate { get; set; }
        /// <summary>
        /// Gets or sets the call amount due.
        /// </summary>
        /// <value>The call amount due.</value>
        public decimal CallAmountDue { get; set; }
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public string Status { get; set; }
        /// <summary>
        /// Gets or sets the type of call.
        /// </summary>
        /// <value>The type of call.</value>
        public string TypeOfCall { get; set; }
        /// <summary>
        /// Gets or sets the issued on.
        /// </summary>
        /// <value>The issued on.</value>
        public DateTime IssuedOn { get; set; }
        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>The current.</value>
        public decimal Current { get; set; }
        /// <summary>
        /// Gets or sets the original.
        /// </summary>
        /// <value>The original.</value>
        public decimal Original { get; set; }
    }

}
