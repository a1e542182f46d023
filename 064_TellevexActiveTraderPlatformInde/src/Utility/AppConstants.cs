namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities
{
    /// <summary>
    /// Numeric constants the price slider's layout arithmetic names (half a control's size).
    /// </summary>
    public static class AppConstants
    {
        public const int IntTwo = 2;
    }
}
