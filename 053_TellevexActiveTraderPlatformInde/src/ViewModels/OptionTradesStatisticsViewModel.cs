using T1 = System.Timers;
using System.Windows.Threading;

using Tellevex.Kali.Common.Abstractions;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Keys for the trade statistics shown. The enum is internal, so only this assembly can use it.
    /// </summary>
    enum OptionTradeStatisticKeys
    {
        TotalVolume,
        NinetyDayAvgVolume,
        OpenInterest,
        AvgOpenInterest,
        SoldOnBid,
        SoldOnBidPercentTotal,
        SoldOnBidOTM,
        BoughtOnAsk,
        BoughtOnAskPercentTotal,
        BoughtOnAskOTM,
        NetDeltas,
        NetPremium
    }

    /// <summary>
    /// Sets how a statistic is formatted. Net and NetMoney may be negative, and PercentOfTotal,
    /// EdgeTrade and OutOfTheMoney are shares of the total.
    /// </summary>
    public enum OptionTradeStatisticType
    {
        Standard, // Generic displayable number
        EdgeTrade, // Edge trade contracts as a percentage of total
        PercentOfTotal, // Generic percentage of total
        OutOfTheMoney, // Percentage of total
        Net, // Positive or negative number
        NetMoney // Positive or negative number displayable as dollars
    }
}
