namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// One strike of the option chain: the call and the put with their market.
    /// </summary>
    public class OpChainRow
    {
        public double Strike { get; set; }

        public string CallSymbol { get; set; }

        public double CallBid { get; set; }

        public double CallAsk { get; set; }

        public double CallLast { get; set; }

        public int CallVolume { get; set; }

        public string PutSymbol { get; set; }

        public double PutBid { get; set; }

        public double PutAsk { get; set; }

        public double PutLast { get; set; }

        public int PutVolume { get; set; }
    }
}
