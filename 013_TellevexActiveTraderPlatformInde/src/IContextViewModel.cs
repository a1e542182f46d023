/*
 * Declares the contract a context view model offers to views: read-only account and position
 * collections, many capability flags, bindable command properties, and methods that change the
 * held context or open related views. Because it extends INotifyPropertyChanged, implementers can
 * raise PropertyChanged so that bound flags and collections refresh. No behavior lives here, and
 * every result comes from the implementing class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.Services;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public interface IContextViewModel : INotifyPropertyChanged
    {
        bool CanFloat { get; }

        bool HasAccounts { get; }

        bool HasPositions { get; }

        /// <summary>
        /// ReadOnlyObservableCollection lets bindings observe additions and removals, while callers
        /// using this interface cannot add or remove items themselves.
        /// </summary>
        ReadOnlyObservableCollection<Account> Accounts { get; }

        /// <summary>
        /// Keyed by string and wrapping each value as a read-only observable collection, unlike the
        /// next dictionary.
        /// </summary>
        IDictionary<String, ReadOnlyObservableCollection<Position>> Positions { get; }

        /// <summary>
        /// These values are plain mutable List instances, which raise no change notifications, so
        /// views bound to them will not see later edits.
        /// </summary>
        IDictionary<String, List<Position>> PositionsCollectionBySymbol { get; }

        Context BaseContext { get; }

        ICommand OpenTool { get; }

        ICommand OpenToolWithoutContext { get; }

        ICommand OpenOrReuseTool { get; }

        ICommand OpenOrReuseToolWithoutContext { get; }

        ICommand OpenDefaultTradeTool { get; }

        ICommand OpenDefaultTradeToolWithoutContext { get; }

        ICommand OpenOrReuseDefaultTradeTool { get; }

        ICommand OpenOrReuseDefaultTradeToolWithoutContext { get; }

        ICommand OpenSettings { get; }

        void AddContext(Context context);

        void ClearContext();

        ICommand LaunchInternationlTradeTicket { get; }
        ICommand LaunchResearchLink { get; }
        ICommand LaunchResearchLinkFromActionMenu { get; }
        ICommand LaunchBrowserCommand { get; }
        ICommand LaunchBrowserWithContext { get; }

        bool IsMarginAccountAvailable { get; }

        /// <summary>
        /// Lazy defers creating each IControlProperties until its Value is first read.
        /// </summary>
        IEnumerable<Lazy<IControlProperties>> ControlProperties { get; set; }

        bool IsFindPosInAccountValid { get; }

        bool IsSellEnabledInActionMenu { get; }

        bool IsBuyEnabledInActionMenu { get; }

        bool IsBuyToCoverSellShortEnabledInActionMenu { get; }

        bool IsOptionChainEnable { get; }

        bool IsMutualFundOrMoneyMarketOnly { get; }

        bool IsDirectedTradeEnabled { get; }

        bool IsEquityOnly { get; }

        bool IsMutualFundOnly { get; }

        bool IsOptionOrEquityOnly { get; }

        bool IsOptionOrEquityOrInternationalOnly { get; }

        bool IsOptionOnly { get; }

        bool IsNotIndexType { get; }

        /// <summary>
        /// The default of false is compiled into each call site, so changing it requires
        /// recompiling callers.
        /// </summary>
        List<OptionStrategy> GetStrategiesBasedOnOptionLevel(string optionLevel, bool spreadEnabled, bool isContextMenuList = false);

        SecurityType Type { get; }
        bool IsInternational { get; }

        bool IsBuyEnabled { get; }

        bool IsBuyToCoverSellShortEnabledInContextMenu { get; }

        List<OptionStrategy> OptionStrategiesAvailable { get; }
        
        bool IsTradeStrategyEnabled { get; }

        bool IsSellToOpenBuyToCloseEnabled { get; }

        bool IsBuyToOpenSellToCloseEnabled { get; }

        bool IsResearchAvailableInContextMenu { get; }

        bool IsWatchListAvailable { get; }

        bool AreToolsEnabled { get; }

        List<string> ResearchLinks { get; }

        ChartMenuItems ChartMenu { get; set; }

        void SetTradeActionsAndQuantity(string scCode, bool isBid, double quantity, string accountType);

        /// <summary>
        /// Dispose is declared here rather than inherited from IDisposable, so a using statement on
        /// this interface type will not compile and callers must call Dispose explicitly.
        /// </summary>
        void Dispose();

        void OpenOptionAgreementView();

        void OpenOptionLevelRequestView(bool forSingleAccount = false);

        /// <summary>
        /// contextItem defaults to null, so callers may omit it.
        /// </summary>
        void SetMLOAction(SecurityType secType, long quantity, bool isClosingTrade, Context contextItem = null);

        ICommand LaunchOptionAnalyticsCommand { get; }

        void Initialize();
    }
}
