namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System.ComponentModel;

    /// <summary>
    /// Whether the code runs inside a designer (sample data is used there instead of services).
    /// </summary>
    public static class DesignTimeHelper
    {
        public static bool IsInDesignTime
        {
            get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }
    }
}
