namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    using System;

    public static class MathExtensions
    {
        /// <summary>
        /// Rounds to the given number of fractional digits; AwayFromZero rounds a midpoint away
        /// from zero, ToEven to the even neighbour.
        /// </summary>
        public static double Round(this double value, int digits, MidpointRounding mode)
        {
            return Math.Round(value, digits, mode == MidpointRounding.AwayFromZero ? System.MidpointRounding.AwayFromZero : System.MidpointRounding.ToEven);
        }

        public static decimal Round(this decimal value, int digits, MidpointRounding mode)
        {
            return Math.Round(value, digits, mode == MidpointRounding.AwayFromZero ? System.MidpointRounding.AwayFromZero : System.MidpointRounding.ToEven);
        }

        /// <summary>
        /// The value limited to the range [min, max].
        /// </summary>
        public static double Clamp(this double value, double min, double max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }
    }
}
