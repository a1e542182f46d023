using System;

namespace Tellevex.WealthLab.Models
{
    /// <summary>
    /// One streamed price update for a symbol.
    /// </summary>
    public class Tick
    {
        public string Symbol { get; set; }

        public DateTime TimeStamp { get; set; }

        public double TickValue { get; set; }

        public double Volume { get; set; }
    }
}
