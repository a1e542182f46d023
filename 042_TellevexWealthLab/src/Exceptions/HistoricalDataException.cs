using System;

namespace Tellevex.WealthLab.Exceptions
{
    /// <summary>
    /// Reports a failed historical data request for one symbol to the requester's error callback.
    /// </summary>
    public class HistoricalDataException : Exception
    {
        public HistoricalDataException(string symbol, string message, Exception innerException)
            : base(message, innerException)
        {
            this.Symbol = symbol;
        }

        public string Symbol { get; private set; }
    }
}
