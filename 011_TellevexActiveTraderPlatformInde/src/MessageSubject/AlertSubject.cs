/*
 * Payload types for messages. Most derive from BaseAlertSubject and add nothing, so the class
 * itself tells alert kinds apart while State carries whatever data goes with them. Four classes do
 * not derive from it and carry their own fields or none.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject
{
    /// <summary>
    /// State is typed as object, so receivers must cast it to whatever the sender stored; nothing
    /// here fixes its type.
    /// </summary>
    public class BaseAlertSubject
    {
        public object State { get; set; }
    }

    public class AccountAlertSubject : BaseAlertSubject
    {
    }

    public class AlertSubject : BaseAlertSubject
    {
    }

    public class BalancesAlertSubject : BaseAlertSubject
    {
    }

    public class CalendarStateSubject : BaseAlertSubject
    {
    }

    public class ConflationRateSubject
    {
        /// <summary>
        /// Three separate rates, one each for trade, depth-of-book and option-chain updates. Their
        /// units are not set here.
        /// </summary>
        public int TradeConflationRate { get; set; }
        public int DepthOfBookConflationRate { get; set; }
        public int OptionChainConflationRate { get; set; }
    }

    public class ConnectionStateSubject
    {
        public ConnectionSource Source { get; set; }
        public Tellevex.Kali.Common.Abstractions.ConnectionState State { get; set; }
    }

    public class EducationAlertSubject : BaseAlertSubject
    {
    }

    public class HistoryAlertSubject : BaseAlertSubject
    {
    }

    public class InternalTradeAlertSubject : BaseAlertSubject
    {
    }

    public class NewsAlertSubject : BaseAlertSubject
    {
    }

    public class OmnitureSubject
    {
        public string SourceViewname { get; set;}

        public string TargetAction { get; set; }

        public OmnitureSource Source { get; set; }

        public OmnitureEvent Event { get; set; }

        public string Bricklet { get; set; }
    }

    public class OrderAlertSubject : BaseAlertSubject
    {
    }

    public class PositionAlertSubject : BaseAlertSubject
    {
    }

    public class PriceAlertSubject : BaseAlertSubject
    {
    }

    public class SystemAlertSubject : BaseAlertSubject
    {
    }

    /// <summary>
    /// Has no members, so the only information it carries is the message type itself.
    /// </summary>
    public class ThemeChangedSubject
    {
    }

    public class TradeAlertSubject : BaseAlertSubject
    {
    }

    public class UnknownAlertSubject : BaseAlertSubject
    {
    }

    public class UpgradeAlertSubject : BaseAlertSubject
    {
        /// <summary>
        /// The only BaseAlertSubject subclass that adds a member beyond State.
        /// </summary>
        public System.DateTime AlertTriggerDateTime { get; set; }
    }
}
