/*
 * Holds bookkeeping for a shown desktop alert: the base keeps the symbol, tool name and popup
 * window info, and the popup variant adds message identity, account, sequence, tab, story and
 * deletion state.
 */
using Infragistics.Win.Misc;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class AlertTrackerBase
    {
        public string Symbol { get; set; }
        public string OpenToolName { get; set; }
        public UltraDesktopAlertWindowInfo PopupHandle { get; set; }
    }

    public class PopupAlertTracker : AlertTrackerBase
    {
        public bool IsDeleted { get; set; }
        public string MessageID { get; set; }
        public string MessageType { get; set; }
        /// <summary>
        /// The timestamp is kept as text, not as a parsed date.
        /// </summary>
        public string DateAndTime { get; set; }
        public string AccountNumber { get; set; }
        public int ExecutionSequenceNumber { get; set; }
        public int SelectedTabId { get; set; }
        public string StoryId { get; set; }
    }
}
