namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// The analytics of one contract (or the totals of an account): Greeks, probability of
    /// profit in percent, theoretical profit at the two target prices and the implied volatility.
    /// Symbol, Quantity and Invested are the texts the request sent, by which a leg finds its row.
    /// </summary>
    public class AnalyticData
    {
        public string Symbol { get; set; }

        public string Quantity { get; set; }

        public string Invested { get; set; }

        public double Delta { get; set; }

        public double Gamma { get; set; }

        public double Theta { get; set; }

        public double Vega { get; set; }

        public double Rho { get; set; }

        public double ProbabilityOfProfit { get; set; }

        public double TheoreticalPnlAtVal1 { get; set; }

        public double TheoreticalPnlAtVal2 { get; set; }

        public double Iv { get; set; }
    }
}
