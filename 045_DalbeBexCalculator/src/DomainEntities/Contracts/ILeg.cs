using System;

namespace DalbeBex.Calculator.DomainEntities.Contracts
{
    /// <summary>
    /// One leg of a charted position, as the calculator values it: its own volatility and rate
    /// (percent, 0 when the request gives none) and its profit or loss when the underlying trades
    /// at a price on a date.
    /// </summary>
    public interface ILeg
    {
        double Volatility { get; }
        double Rate { get; }
        DateTime Expiration { get; }
        bool IsExpired(DateTime date);
        double ProfitLoss(double price, DateTime date, double volatility, double rate);
    }
}
