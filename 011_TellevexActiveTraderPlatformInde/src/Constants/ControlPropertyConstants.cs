namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Constants
{
    /// <summary>
    /// Contains Constants for Control Resizing properties
    /// </summary>
    public sealed class ControlPropertyConstants
    {
        // setalert
        public const int SetAlertCollapsedHeight = 202;
        public const bool SetAlertCanCollapse = true;

        // trade ticket view
        public const int TradeViewCollapsedHeight = 339;
        public const bool TradeViewCanCollapse = true;

        // conditional ticket
        public const int ConditionalTradeViewCollapsedHeight = 372;

        // quote view
        public const int QuoteViewCollapsedHeight = 194;
        public const bool QuoteViewCanCollapse = true;

        // MLO ticket view
        public const int MLOTradeViewCollapsedHeight = 367;
        public const bool MLOTradeViewCanCollapse = true;
    }
}
