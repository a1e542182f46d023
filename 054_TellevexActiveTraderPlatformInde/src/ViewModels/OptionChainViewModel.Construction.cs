using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// How the option chain view model starts: its collections, commands and filter menus (built
    /// from the stored option chain preferences), and the state and limits of the chunked option
    /// quote subscription (SubscribeSelectedSymbols).
    /// </summary>
    public partial class OptionChainViewModel
    {
        /// <summary>Set to stop requesting the remaining symbol chunks of the chain.</summary>
        private bool _cancelMultileg;

        [ImportingConstructor]
        public OptionChainViewModel(ILog logger, IOptionChainPreferences optionChainPreferences, IExportManager exportManager)
        {
            Logger = logger;
            ExportManager = exportManager;
            ToolsInUseName = "Option Chain";
            _optionChainPreferences = optionChainPreferences;
            _optionChainDisplay = new ObservableCollection<BaseOptionChainItemData>();
            _itemsByDate = new Dictionary<DateTime, List<BaseOptionChainItemData>>();
            _streamingSymbolList = new List<string>();
            _standardOptionTypeList = new List<OptionTypes> { OptionTypes.Standard };
            _datesToFilterBy = new List<DateTime>();
            _expirationDates = new ObservableCollection<ExpirationData>();
            _initGrid = true;
            PutCallRatio = new PutCallRatio();

            InitializeCommands();
            InitializeMenus();
            // The chain is requested when the quote of the entered symbol arrives.
            PropertyChanged += OnOptionChainViewModelPropertyChanged;
            _optionChainPreferences.PropertyChanged += OnOptionChainPreferencesChanged;
        }

        private static class Constants
        {
            /// <summary>Option symbols asked in one quote request (the quote service's own option request limit).</summary>
            public const int ADDITIONAL_QUOTE_REQUEST_COUNT = 500;

            /// <summary>How near (in sequence numbers) to either end of a batch a quote gets the LEC ledger.</summary>
            public const int FEED_LIMIT = 5;
        }
    }
}
