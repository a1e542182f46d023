using System;

namespace Tellevex.WealthLab.Models
{
    /// <summary>
    /// One streamed or conflated price bar. The constructor takes the close before the high and
    /// low, as the streaming conflation passes them (first tick, last tick, max, min).
    /// </summary>
    public class Bar
    {
        public Bar(DateTime timeStamp, double open, double close, double high, double low, double volume)
        {
            this.TimeStamp = timeStamp;
            this.Open = open;
            this.Close = close;
            this.High = high;
            this.Low = low;
            this.Volume = volume;
        }

        public DateTime TimeStamp { get; private set; }

        public double Open { get; private set; }

        public double High { get; private set; }

        public double Low { get; private set; }

        public double Close { get; private set; }

        public double Volume { get; private set; }
    }
}
