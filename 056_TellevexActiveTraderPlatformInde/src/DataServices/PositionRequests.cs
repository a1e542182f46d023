namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// One position of an account, found by CUSIP (or SEDOL) and account type.
    /// </summary>
    public class PositionRequest
    {
        public string AccountNumber { get; set; }

        public string Cusip { get; set; }

        public string Sedol { get; set; }

        public string AccountType { get; set; }
    }

    /// <summary>
    /// The tracking call that reports a cost-basis poll: the time it took and the alert that was
    /// missing.
    /// </summary>
    public class CostBasisPolledRequest
    {
        public string RequestTimeSpan { get; set; }

        public string MissingAlert { get; set; }
    }

    /// <summary>
    /// The option strategies of one account on one underlying symbol.
    /// </summary>
    public class OptionSummaryRequest
    {
        public string AccountNumber { get; set; }

        public string Symbol { get; set; }
    }

    /// <summary>
    /// The hard-to-borrow positions of one account (the CUSIP may be empty).
    /// </summary>
    public class HardToBorrowPositionRequest
    {
        public HardToBorrowPositionRequest(string accountNumber, string cusip)
        {
            AccountNumber = accountNumber;
            Cusip = cusip;
        }

        public string AccountNumber { get; set; }

        public string Cusip { get; set; }
    }

    /// <summary>
    /// One hard-to-borrow position line: the security, its quantity and close, and the interest
    /// it accrues.
    /// </summary>
    public class HardToBorrowPositionResponse
    {
        public string Symbol { get; set; }

        public string Name { get; set; }

        public double Quantity { get; set; }

        public double ClosePrice { get; set; }

        public double CloseValue { get; set; }

        public double ShortInterestRate { get; set; }

        public double DailyAccrudeInterest { get; set; }

        public double MonthlyAccrudeInterest { get; set; }
    }
}
