using System;

namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// The probabilities of one date of the probability table: above the upper target, below the
    /// lower target and between the two, in percent.
    /// </summary>
    public class Probability
    {
        public DateTime ExpirationDate { get; set; }

        /// <summary>Gets or sets whether the date is an option expiration.</summary>
        public bool IsExpiration { get; set; }

        /// <summary>Gets or sets whether the row is that of the evaluation date.</summary>
        public bool IsTargetDate { get; set; }

        public double UpperTargetPrice { get; set; }

        public double LowerTargetPrice { get; set; }

        public double ProbAboveUpperTargetPrice { get; set; }

        public double ProbBelowLowerTargetPrice { get; set; }

        public double ProbBetweenTargetPrices { get; set; }
    }
}
