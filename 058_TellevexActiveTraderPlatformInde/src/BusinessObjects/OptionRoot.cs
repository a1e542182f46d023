namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The terms of an option root from the option chain reply: contract size and type, exercise
    /// style, cash terms and, for an adjusted root, its deliverables.
    /// </summary>
    public class OptionRoot
    {
        public long SharesPerContract { get; set; }

        public long ContractType { get; set; }

        public double ContractMultiplier { get; set; }

        public double CashPerContract { get; set; }

        public string ExerciseStyle { get; set; }

        public string CashInLieuOf { get; set; }

        public string UnderlyingSymbol { get; set; }

        public bool HasDeliverables { get; set; }

        public long DeliverableSharesPerContract { get; set; }

        public string DeliverableSymbol { get; set; }

        /// <summary>
        /// The deliverables of an adjusted root as shares and symbol, for example "150 XYZ"; empty
        /// for a root without deliverables.
        /// </summary>
        public string DeliverablesText
        {
            get { return HasDeliverables ? string.Format("{0} {1}", DeliverableSharesPerContract, DeliverableSymbol) : string.Empty; }
        }
    }
}
