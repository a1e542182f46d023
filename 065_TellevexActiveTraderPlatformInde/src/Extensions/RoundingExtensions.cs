namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    using System;

    /// <summary>
    /// Rounding of a quantity to a whole number with the given midpoint rule (the tickets' owned
    /// shares and position quantities).
    /// </summary>
    public static class RoundingExtensions
    {
        public static decimal Round(this decimal value, MidpointRounding mode)
        {
            return value.Round(0, mode);
        }
    }
}
