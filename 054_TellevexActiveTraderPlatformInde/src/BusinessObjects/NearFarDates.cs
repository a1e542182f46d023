namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// This struct ais used to hold the dates returned from the dll when
    /// asked to calculate nearDates and FarDates.
    /// </summary>
    public struct NearFarDates
    {
        /// <summary>
        /// Both fields are struct members that default to null until filled.
        /// </summary>
        public ExpirationData nearDate;
        public ExpirationData farDate;

    } // END STRUCT DEFINITION NearFarDates
} // END NAMESPACE Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
