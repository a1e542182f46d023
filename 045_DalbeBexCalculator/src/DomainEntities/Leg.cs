using DalbeBex.Calculator.DomainEntities.Contracts;
using DalbeBex.Calculator.Model;
using System;

namespace DalbeBex.Calculator.DomainEntities
{
    /// <summary>
    /// A leg built from a request's "symbol" element. An option leg is worth its Black-Scholes
    /// value (OptionCalculator), a stock or index leg the underlying price. The cost is the
    /// user's price when one was given, else the symbol's price. Quantity is signed (a short leg
    /// is negative) and Mult is the contract size, so one long call of 100 shares bought at 2
    /// and worth 5 gains 300.
    /// </summary>
    public class Leg : ILeg
    {
        private Symbol _symbol;

        public Leg(Symbol symbol)
        {
            _symbol = symbol;
        }
        public double Volatility { get { return _symbol.ImpliedVolatility; } }
        public double Rate { get { return _symbol.Rate; } }
        /// <summary>
        /// DateTime.MaxValue for a stock or index leg, which never expires.
        /// </summary>
        public DateTime Expiration
        {
            get { return _symbol.SymbolType == eSymbolType.Option ? _symbol.Expiration : DateTime.MaxValue; }
        }

        /// <summary>
        /// An option is expired only after its expiration day; on that day it is still valued,
        /// at its intrinsic value.
        /// </summary>
        public bool IsExpired(DateTime date)
        {
            return Expiration.Date < date.Date;
        }

        /// <summary>
        /// Volatility and rate are fractions (0.25 is 25%). Time to expiration is counted in
        /// whole days of a 365-day year, from the date to the expiration day.
        /// </summary>
        public double ProfitLoss(double price, DateTime date, double volatility, double rate)
        {
            double value = price;
            if (_symbol.SymbolType == eSymbolType.Option)
            {
                double years = (_symbol.Expiration.Date - date.Date).TotalDays / 365;
                value = OptionCalculator.GetValue(_symbol.ContractType, price, _symbol.Strike, years, volatility, rate);
            }
            double cost = _symbol.UserPrice ?? _symbol.Price;
            return _symbol.Quantity * _symbol.Mult * (value - cost);
        }
    }
}
