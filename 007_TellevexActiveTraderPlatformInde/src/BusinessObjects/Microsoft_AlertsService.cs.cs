/*
 * Declares enums for alert display categories, order states, alert kinds and price trigger
 * operators, plus the contract for a streaming service that works on an alert collection and an
 * account collection. Members take implicit values counting up from zero, and the alias members
 * reuse earlier values instead of adding new ones.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects {
    public enum AlertDisplayCategories {
        Trade,
        Price,
        Account,
        Education,
        System,
        Unknown,
        // Advice shares the message center's education tab; no alert is sorted into it.
        Advice
    }

    /// <summary>
    /// Unknown is zero, so a default or unset status reads as Unknown.
    /// </summary>
    public enum AlertOrderStatus {
        Unknown,
        Error,
        Open,
        Filled,
        PartiallyFilled,
        Cancelled,
        CancelVerified,
        CancelledNothingDone,
        PartiallyFilledCancelVerified,
        PartiallyFilledCancelPending,
        SettlementPending,
        ExecutionPending,
        OrderHasExpired,
        OrderNearingExpiration,
        // The name callers use for the member above.
        Pending = ExecutionPending
    }

    public enum AlertTypes {
        TRADE_ALERT,
        PRICE_ALERT,
        POSITION_ALERT,
        BALANCE_ALERT,
        OPEN_ORDER_ALERT,
        ACCOUNT_ALERT,
        EDUCATION_ALERT,
        SYSTEM_ALERT,
        UNKNOWN_ALERT,
        // The names callers use for the members above.
        Trade = TRADE_ALERT,
        /// <summary>
        /// PresentOrder and OPEN_ORDER_ALERT both equal 4, and Trade and TRADE_ALERT both equal 0.
        /// </summary>
        PresentOrder = OPEN_ORDER_ALERT
    }

    public enum PriceTriggerOperators {
        LessThan,
        GreaterThan,
        LessThanPercent,
        GreaterThanPercent,
        FiftyTwoWeekHighLow,
        TwentyDayMovingAverage,
        FiftyDayMovingAverage,
        TwoHundredDayMovingAverage,
        BuyPriceTrigger,
        SellPriceTrigger,
        // The names callers use for the members above: the price rises above or falls below.
        GreaterThanOrEqualTo = GreaterThan,
        /// <summary>
        /// The aliases are equal to the strict operators, so a test for LessThanOrEqualTo also
        /// matches LessThan.
        /// </summary>
        LessThanOrEqualTo = LessThan
    }
}

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces {
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

    public interface ITibcoStreamer {
        /// <summary>
        /// Only the alert collection is passed in a form the service can change; accounts arrive
        /// read-only.
        /// </summary>
        void Initialize(ObservableCollection<Alert> collection, ReadOnlyObservableCollection<Account> accountCollection);
        void FinalizeService();
        ReturnStatus Connect(ConnectionCredential credential);
        ReturnStatus Disconnect();
        ReturnStatus Reconnect();
        DataServices.StreamingState StreamingConnectionState { get; }
        bool IsConnected();
    }

    /// <summary>
    /// Fail is zero, so default(ReturnStatus) reads as a failure.
    /// </summary>
    public enum ReturnStatus {
        Fail,
        Success,
        Queued
    }

    /// <summary>
    /// NotInitialized is zero and is the default state.
    /// </summary>
    public enum StreamingState {
        NotInitialized,
        Connecting,
        Connected,
        Disconnected
    }
}
