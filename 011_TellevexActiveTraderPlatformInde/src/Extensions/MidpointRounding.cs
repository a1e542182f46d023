using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    /// <summary>
    /// Used to specify which rounding algorithm Decimal.Round should use.
    /// </summary>
    public enum MidpointRounding
    {
        /// <summary>
        /// Round towards the nearest number when a number is halfway between two others. 
        /// </summary>
        ToEven,
        /// <summary>
        /// Round away from zero when a number is halfway between two others. 
        /// </summary>
        AwayFromZero,
    }
}
