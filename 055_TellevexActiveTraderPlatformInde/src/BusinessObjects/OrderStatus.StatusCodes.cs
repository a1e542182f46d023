namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public partial class OrderStatus
    {
        /// <summary>The revision of the order (a replaced order keeps its number under a new revision).</summary>
        public string RevisionNumber { get; set; }

        /// <summary>
        /// The order status codes the order-status service sends in Status (Trade Armor draws the
        /// orders whose status is one of these).
        /// </summary>
        public static class KaliOrderStatus
        {
            public const string New = "0";
            public const string Replaced = "2";
            public const string PartiallyFilled = "3";
            public const string Filled = "4";
            public const string Accepted = "6";
            public const string Canceled = "84";
        }
    }
}
