using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The market bar's stored settings (MarketBarPreference): the custom symbol list, which list
    /// the bar shows, and the market breadth figures turned on per exchange.
    /// </summary>
    public interface IMarketBarPreference : INotifyPropertyChanged
    {
        bool IsCustomSelected { get; }
        bool IsAccountSelected { get; }
        bool IsWatchListSelected { get; }
        bool IsAllAccountsSelected { get; }
        bool IsMarketBarEnabled { get; set; }
        ObservableCollection<string> MarketBarCustomLists { get; set; }
        string SelectedMarketBarId { get; set; }
        MarketBarMenuItemType SelectedMarketBarType { get; set; }
        bool IsAmexAdvanceIssues { get; set; }
        bool IsAmexNewHighIssues { get; set; }
        bool IsAmexVolumeAdvance { get; set; }
        bool IsNasdaqAdvanceIssues { get; set; }
        bool IsNasdaqNewHighIssues { get; set; }
        bool IsNasdaqVolumeAdvance { get; set; }
        bool IsNyseAdvanceIssues { get; set; }
        bool IsNyseNewHighIssues { get; set; }
        bool IsNyseVolumeAdvance { get; set; }
    }
}
