/*
 * Hold the input and output of a hard-to-borrow lookup: the request is fixed at construction, and
 * the response keeps its symbol and indicator fixed while quantity and rate stay settable.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class HardToBorrowRequest
    {
        public HardToBorrowRequest(string accountNumber, string symbol)
        {
            this.AccountNumber = accountNumber;
            this.Symbol = symbol;
        }

        public string AccountNumber { get; private set; }
        public string Symbol { get; private set; }
    }

    public class HardToBorrowResponse
    {
        public HardToBorrowResponse(string symbol, int? quantityAvailable, double? interestRate, string htbIndicator)
        {
            this.Symbol = symbol;
            this.QuantityAvailable = quantityAvailable;
            this.InterestRate = interestRate;
            this.HTBIndicator = htbIndicator;
        }

        /// <summary>
        /// Null when the reply lacks the value or leaves it empty.
        /// </summary>
        public int? QuantityAvailable { get; set; }
        public double? InterestRate { get; set; }
        public string HTBIndicator { get; private set; }
        public string Symbol { get; private set; }
    }
}
