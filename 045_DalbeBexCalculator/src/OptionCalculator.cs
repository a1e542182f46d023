using DalbeBex.Calculator.Model;
using System;

namespace DalbeBex.Calculator
{
    /// <summary>
    /// Black-Scholes values of European options and the lognormal chance of the underlying
    /// ending above a price. Volatility and rate are fractions a year (0.25 is 25%), times are in
    /// years. No dividends are taken, since the request carries none.
    /// </summary>
    public static class OptionCalculator
    {
        /// <summary>
        /// Value of one option (per share). With no time or no volatility left the value is the
        /// intrinsic value against the discounted strike, so at expiration a call is worth
        /// max(0, price - strike) and a put max(0, strike - price).
        /// </summary>
        public static double GetValue(eContractType contractType, double price, double strike, double years, double volatility, double rate)
        {
            if (contractType == eContractType.Unknown)
                throw new ArgumentException("contractType");
            years = Math.Max(years, 0);
            double discountedStrike = strike * Math.Exp(-rate * years);
            if (years == 0 || volatility <= 0 || price <= 0 || strike <= 0)
            {
                return contractType == eContractType.Call ? Math.Max(0, price - discountedStrike) : Math.Max(0, discountedStrike - price);
            }
            double deviation = volatility * Math.Sqrt(years);
            double d1 = (Math.Log(price / strike) + (rate + volatility * volatility / 2) * years) / deviation;
            double d2 = d1 - deviation;
            if (contractType == eContractType.Call)
                return price * CumulativeNormal(d1) - discountedStrike * CumulativeNormal(d2);
            return discountedStrike * CumulativeNormal(-d2) - price * CumulativeNormal(-d1);
        }

        /// <summary>
        /// Chance (0 to 1) that a price that follows a lognormal walk with drift rate and the
        /// given volatility ends above target after the given years: N(d2). With no time or no
        /// volatility left it is 1 when the forward price is above target and 0 otherwise.
        /// </summary>
        public static double GetChanceAbove(double price, double target, double years, double volatility, double rate)
        {
            years = Math.Max(years, 0);
            if (target <= 0)
                return 1;
            if (years == 0 || volatility <= 0 || price <= 0)
                return price * Math.Exp(rate * years) > target ? 1 : 0;
            double deviation = volatility * Math.Sqrt(years);
            double d2 = (Math.Log(price / target) + (rate - volatility * volatility / 2) * years) / deviation;
            return CumulativeNormal(d2);
        }

        /// <summary>
        /// Standard normal distribution function, Hart's double precision rational approximation
        /// (as given by West, "Better approximations to cumulative normal functions").
        /// </summary>
        internal static double CumulativeNormal(double x)
        {
            double xAbs = Math.Abs(x);
            double tail = 0;
            if (xAbs <= 37)
            {
                double density = Math.Exp(-xAbs * xAbs / 2);
                if (xAbs < 7.07106781186547)
                {
                    double numerator = ((((((0.0352624965998911 * xAbs + 0.700383064443688) * xAbs + 6.37396220353165) * xAbs
                        + 33.912866078383) * xAbs + 112.079291497871) * xAbs + 221.213596169931) * xAbs + 220.206867912376);
                    double denominator = (((((((0.0883883476483184 * xAbs + 1.75566716318264) * xAbs + 16.064177579207) * xAbs
                        + 86.7807322029461) * xAbs + 296.564248779674) * xAbs + 637.333633378831) * xAbs + 793.826512519948) * xAbs
                        + 440.413735824752);
                    tail = density * numerator / denominator;
                }
                else
                {
                    double fraction = xAbs + 1 / (xAbs + 2 / (xAbs + 3 / (xAbs + 4 / (xAbs + 0.65))));
                    tail = density / fraction / 2.506628274631;
                }
            }
            return x > 0 ? 1 - tail : tail;
        }
    }
}
