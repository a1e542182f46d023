namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// Bid and ask of one symbol of a position.
    /// </summary>
    public class Quote
    {
        public string Symbol { get; set; }

        public double Bid { get; set; }

        public double Ask { get; set; }
    }
}
