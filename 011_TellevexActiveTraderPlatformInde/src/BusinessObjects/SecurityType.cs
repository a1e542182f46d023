namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The kind of security a context row or an alert is about (the context's "SecurityType"
    /// value, an alert's SecType). None means the row named none.
    /// </summary>
    public enum SecurityType
    {
        None = 0,
        Unknown,
        Eqty,
        OptionLeg,
        IntlEqty,
        Mutual,
        MutualMoney,
        Mutualfund,
        Etf,
        Index,
        Bond,
        Futures,
        TREASURY_ISSUE,
        Cash,
        CashAlternative,
        ClosedEndFund,
        CollectiveInvestment,
        EquityOptionETF,
        FixedProductEquityOption,
        FlexibleCurrency,
        ForeignCurrency,
        Note,
        OpenEndFund,
        Warrant,
        CDIndexFutureDartIndex,
        Other,
        MunicipalBond,
        FutureOption,
        BondOrder,
        BrokerageAccount,
        CoinTermDeposit,
        // The names callers use for the members above.
        Equity = Eqty,
        Stock = Eqty,
        Option = OptionLeg,
        MLOptionQuote = OptionLeg,
        International = IntlEqty,
        InternationalEquity = IntlEqty,
        MutualFund = Mutualfund,
        MutulalFund = Mutualfund,
        Fund = Mutualfund,
        MutualFundCash = MutualMoney,
        ETF = Etf,
        ExchangeTradedFund = Etf,
        ClosedEnd = ClosedEndFund,
        ForeignExchange = ForeignCurrency,
        Treasury = TREASURY_ISSUE,
        FixedIncome = Bond,
        Future = Futures
    }
}
