namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The numeric values may be stored, so existing members must keep their numbers.
    /// </summary>
    public enum EdbPreferenceType
    {
        CustomScan = 0,
        // The name callers use for the member above.
        CustomStrategies = CustomScan,
    }
}
