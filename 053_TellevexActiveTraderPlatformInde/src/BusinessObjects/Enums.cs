
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Enumerates preset ranges for the historical volatility historgram
    /// </summary>
    public enum VolatilityPeriodKeys
    {
        /// <summary>
        /// 30 Day
        /// </summary>
        HV30Day,
        /// <summary>
        /// 60 Day
        /// </summary>
        HV60Day,
        /// <summary>
        /// 90 Day
        /// </summary>
        HV90Day,
        /// <summary>
        /// 180 Day
        /// </summary>
        HV180Day,
        /// <summary>
        /// Custom
        /// </summary>
        Custom
    }

    /// <summary>
    /// Selects whether implied volatility is shown as a value or as a percent change.
    /// </summary>
    public enum IVKeys
    {
        IVValue,
        IVPercentChange,
        // The names callers use for the members above.
        IV = IVValue,
        ImpliedVolatility = IVValue
    }
}
