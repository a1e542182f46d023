namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.Common.Services;
    using Tellevex.Kali.Common.Util;
    using Tellevex.Kali.CommonUI.PAL;
    using Tellevex.Kali.CommonUI.Services;
    using Tellevex.Kali.CommonUI.Util;

    /// <summary>
    /// Represents the Filter Item View Model
    /// </summary>
    public class FiltersItemViewModel : ObservableObject, IFiltersItemViewModel, IActivate, IDisposable
    {
        #region Static Variables

        /// <summary>
        /// Property Changed Event Args for PrimaryFilter property
        /// </summary>
        private static PropertyChangedEventArgs PrimaryFiltersPropertyChangedEventArgs = new PropertyChangedEventArgs("PrimaryFilters");

        /// <summary>
        /// Property Changed Event Args for SecondaryFilters property
        /// </summary>
        private static PropertyChangedEventArgs SecondaryFiltersPropertyChangedEventArgs = new PropertyChangedEventArgs("SecondaryFilters");

        /// <summary>
        /// Property Changed Event Args for PrimaryFilter property
        /// </summary>
        private static PropertyChangedEventArgs SelectedPrimaryFilterPropertyChangedEventArgs = new PropertyChangedEventArgs("SelectedPrimaryFilter");

        /// <summary>
        /// Property Changed Event Args for SecondaryFilters property
        /// </summary>
        private static PropertyChangedEventArgs SelectedSeconaryFilterPropertyChangedEventArgs = new PropertyChangedEventArgs("SelectedSecondaryFilter");

        /// <summary>
        /// Property Changed Event Args for Quotes property
        /// </summary>
        private static PropertyChangedEventArgs QuotesPropertyChangedEventArgs = new PropertyChangedEventArgs("Quotes");

        /// <summary>
        /// Property Changed Event Args for Header property
        /// </summary>
        private static PropertyChangedEventArgs HeaderPropertyChangedEventArgs = new PropertyChangedEventArgs("Header");

        /// <summary>
        /// Property Changed Event Args for SelectedQuote property
        /// </summary>
        private static PropertyChangedEventArgs SelectedQuotePropertyChangedEventArgs = new PropertyChangedEventArgs("SelectedQuote");

        /// <summary>
        /// Property Changed Event Args for IsFilterDataAvailable property
        /// </summary>
        private static PropertyChangedEventArgs IsFilterDataAvailablePropertyChangedEventArgs = new PropertyChangedEventArgs("IsFilterDataAvailable");

        /// <summary>
        /// Property Changed Event Args for IsDocked property
        /// </summary>
        private static PropertyChangedEventArgs IsDockedPropertyChangedEventArgs = new PropertyChangedEventArgs("IsDocked");

        /// <summary>
        /// Property Changed Event Args for HasSecondaryFilters property
        /// </summary>
        private static PropertyChangedEventArgs HasSecondaryFiltersPropertyChangedEventArgs = new PropertyChangedEventArgs("HasSecondaryFilters");

        /// <summary>
        /// Property Changed Event Args for IsSortFieldVisible property
        /// </summary>
        private static PropertyChangedEventArgs IsSortFieldVisiblePropertyChangedEventArgs = new PropertyChangedEventArgs("IsSortFieldVisible");

        /// <summary>
        /// Property Changed Event Args for SortFieldHeaderText property
        /// </summary>
        private static PropertyChangedEventArgs SortFieldHeaderTextPropertyChangedEventArgs = new PropertyChangedEventArgs("SortFieldHeaderText");

        /// <summary>
        /// Property Changed Event Args for ToolLayoutProperties property
        /// </summary>
        private static PropertyChangedEventArgs ToolLayoutPropertyChangedEventArgs = new PropertyChangedEventArgs("ToolLayoutProperties");

        /// <summary>
        /// Property Changed Event Args for SelectedFilterItems property
        /// </summary>
        private static PropertyChangedEventArgs SelectedFilterItemsPropertyChangedEventArgs = new PropertyChangedEventArgs("SelectedFilterItems");

        #region Constants

        /// <summary>
        /// Market Scanner URL
        /// </summary>
        private const string MarketScannerUrl = "https://marketscanner.example/goto/marketScanner";

        /// <summary>
        /// The custom filter name
        /// </summary>
        private const string CustomFilterName = "Custom";

        /// <summary>
        /// The manage scans filter value
        /// </summary>
        private const string ManageScansFilterValue = "ManageScans";

        /// <summary>
        /// The refresh filter value
        /// </summary>
        private const string RefreshListFilterValue = "RefreshList";
        #endregion
        #endregion

        #region Member Variables

        /// <summary>
        /// Represents the menu items for primary filters drop down
        /// </summary>
        private ReadOnlyCollection<FiltersMenuItem> primaryFilters;

        /// <summary>
        /// Secondary Filters
        /// </summary>
        private ReadOnlyCollection<FiltersMenuItem> secondaryFilters;

        /// <summary>
        /// Quotes from filter web service
        /// </summary>
        private ReadOnlyObservableCollection<FilterQuoteItem> quotes;

        /// <summary>
        /// Holds the SelectedPrimaryFilters value
        /// </summary>
        private FiltersMenuItem selectedPrimaryFilter;

        /// <summary>
        /// Holds SelectedSecondaryFilters value
        /// </summary>
        private FiltersMenuItem selectedSecondaryFilter;

        /// <summary>
        /// Indicator if control is on a dock
        /// </summary>
        private bool isDocked;

        /// <summary>
        /// Export command
        /// </summary>
        private ICommand exportCommand;

        /// <summary>
        /// View Action for export
        /// </summary>
        private ViewAction needViewAction;

        /// <summary>
        /// Selected Quotes
        /// </summary>
        private FilterQuoteItem selectedQuote;

        /// <summary>
        /// Header text for sort field
        /// </summary>
        private string sortFieldHeaderText;

        /// <summary>
        /// Indicates if filter quotes data can be obtained
        /// </summary>
        private bool isFilterDataAvailable;

        /// <summary>
        /// The symbol or scan name used to request filter data
        /// </summary>
        private string filterSymbol;

        /// <summary>
        /// Indicates whether the current quotes were subscribed for the options scans category
        /// </summary>
        private bool isOptionsScanSubscribed;

        /// <summary>
        /// Represents the service used to get Quotes
        /// </summary>
        private IQuoteService quoteService;

        /// <summary>
        /// Provides Filter Menu Items
        /// </summary>
        private IFiltersBuilder builder;

        /// <summary>
        /// Represents the header for the view
        /// </summary>
        private string header;

        /// <summary>
        /// Responsible for providing filters and filters data
        /// </summary>
        private IFilterItemsProvider filterProvider;

        /// <summary>
        /// Holds a value indicating the tool layout properties and workflow info
        /// </summary>
        private ToolProperties toolLayoutProperties;

        /// <summary>
        /// Returns true if the orchestra is down
        /// </summary>
        private bool isActivDown;

        /// <summary>
        /// Holds the connection state subscription object
        /// </summary>
        private IDisposable connectionStateSubscription;

        /// <summary>
        /// Holds the Selected Filter Items
        /// </summary>
        private ObservableCollection<object> selectedFilterItems;

        /// <summary>
        /// Holds the value indicating if multiple rows are selected
        /// </summary>
        private bool areMultipleRowsSelected;

        /// <summary>
        /// Holds the focused contract
        /// </summary>
        private Context globalContext;

        /// <summary>
        /// Indicates whether the primary dropdown opens or not
        /// </summary>
        private bool isPrimaryFiltersDropDownOpen;

        /// <summary>
        /// Holds the BidClick Command
        /// </summary>
        private ICommand bidClickCommand;

        /// <summary>
        /// Holds the AskClick Command
        /// </summary>
        private ICommand askClickCommand;

        /// <summary>
        /// Holds the SetLinkedSymbol Command
        /// </summary>
        private ICommand setLinkedSymbolCommand;

        /// <summary>
        /// Holds the Launch Market Scanner With Args Command
        /// </summary>
        private ICommand launchBrowserWithArgsCommand;

        /// <summary>
        /// Holds the modal window for the dialog
        /// </summary>
        private ATModalWindow customScansDialog;

        /// <summary>
        /// Represents the list of custom scans
        /// </summary>
        private List<CustomScan> customScans;

        /// <summary>
        /// Keeps track of the previous primary filter
        /// </summary>
        private FiltersMenuItem previousSelectedPrimaryFilter;

        /// <summary>
        /// The Context View Model - necessary for node specific commands
        /// </summary>
        private IContextViewModel contextViewModel;

        /// <summary>
        /// The Right Click Context View Model - necessary for top options 
        /// </summary>
        private IContextViewModel rightClickContextViewModel;

        /// <summary>
        /// Load On Loaded Command
        /// </summary>
        private ICommand onLoadedCommand;

        /// <summary>
        /// Save Preferences Command
        /// </summary>
        private ICommand savePreferencesCommand;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the FiltersItemViewModel class.
        /// </summary>
        /// <param name="builder">The filters implementation</param>
        /// <param name="filtersProvider">the filter data provider</param>
        /// <param name="header">the header used in this view</param>   
        public FiltersItemViewModel(IFiltersBuilder builder, IFilterItemsProvider filtersProvider, string header)
        {
            this.builder = builder;
            this.header = header;
            this.filterProvider = filtersProvider;
            this.quoteService = ClassFactory.CreateInstance<IQuoteService>();
            this.SessionModelData = ClassFactory.CreateInstance<SessionModel>();

            globalContext = ClassFactory.CreateInstance<Context>();
            AttributedModelServices.SatisfyImportsOnce(ClassFactory.Container, this);
            if ("Options".Equals(header))
            {
                LaunchBrowser = ClassFactory.CreateInstance<IOpenBrowserCommand>();
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the edb service
        /// </summary>
        [Import]
        public Lazy<IEdbService> EdbService { get; set; }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        [Import]
        public Lazy<ILog> Logger { get; set; }

        /// <summary>
        /// Gets the read only collection of PrimaryFilters menu Items
        /// </summary>
        public ReadOnlyCollection<FiltersMenuItem> PrimaryFilters
        {
            get
            {
                return this.primaryFilters;
            }

            private set
            {
                this.primaryFilters = value;
                RaisePropertyChanged(PrimaryFiltersPropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// Gets the read only collection of SecondaryFilters menu items
        /// </summary>
        public ReadOnlyCollection<FiltersMenuItem> SecondaryFilters
        {
            get
            {
                return this.secondaryFilters;
            }

            private set
            {
                this.secondaryFilters = value;
                RaisePropertyChanged(SecondaryFiltersPropertyChangedEventArgs);
                RaisePropertyChanged(HasSecondaryFiltersPropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// Gets the launch market scanner  when clicked with border args like <c>MarketScanner</c> as a single command
        /// </summary>
        public ICommand LaunchBrowserWithArgs
        {
            get
            {
                return this.launchBrowserWithArgsCommand ?? (this.launchBrowserWithArgsCommand = new RelayCommand<string>((string configName) =>
                {
                    Context context = new Context();
                    context["endpoint"] = configName;
                    LaunchBrowser.Execute(context);
                }));
            }
        }

        /// <summary>
        /// Gets command which launches the browser.
        /// </summary>
        /// <value>The command which launches the browser.</value>
        public ICommand LaunchBrowser { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the PrimaryFiltersDropDown is open or not
        /// </summary>
        public bool IsPrimaryFiltersDropDownOpen
        {
            get
            {
                return this.isPrimaryFiltersDropDownOpen;
            }

            set
            {
                this.isPrimaryFiltersDropDownOpen = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs("IsPrimaryFiltersDropDownOpen"));
            }
        }

        /// <summary>
        /// Sets and gets the selected PrimaryFilters menu item and returns the SecondaryFilters menu items associated
        /// </summary>
        public FiltersMenuItem SelectedPrimaryFilter
        {
            get
            {
                return this.selectedPrimaryFilter;
            }

            set
            {
                // Only a filter with a non-empty FilterValue is remembered, so falling back from
                // Custom never returns to an entry without a value; this is the filter restored
                // when no custom scans exist.
                if (this.selectedPrimaryFilter != null && !string.IsNullOrEmpty(this.selectedPrimaryFilter.FilterValue))
                {
                    this.previousSelectedPrimaryFilter = this.selectedPrimaryFilter;
                }

                this.selectedPrimaryFilter = value;

                if (this.selectedPrimaryFilter != null)
                {
                    // The chosen category is written to the tool context before the secondary list
                    // is built, so the layout can restore the same category later.
                    ToolLayoutProperties.ToolContext["PrimaryFilterContext"] = this.selectedPrimaryFilter.FilterValue;
                    // Custom scans come from the EDB service asynchronously, so the secondary list
                    // for Custom is filled in OnCustomScansDataReceived instead of from the
                    // builder.
                    if (CustomFilterName.Equals(this.selectedPrimaryFilter.FilterName))
                    {
                        this.GetCustomScans();
                    }
                    else
                    {
                        // Clearing the custom scan keeps GetQuotes from sending a stale custom
                        // scan with a built-in filter symbol.
                        this.SelectedCustomScan = null;
                        this.SecondaryFilters = new ReadOnlyCollection<FiltersMenuItem>(this.builder.GetSecondaryFilters(this.selectedPrimaryFilter));
                        this.SetSelectedSecondaryFilterFromContext();
                    }

                    // An empty or null sort name hides the sort column through IsSortFieldVisible.
                    this.SortFieldHeaderText = FilterHelper.GetSortFieldName(this.selectedPrimaryFilter.FilterValue);
                }

                RaisePropertyChanged(SelectedPrimaryFilterPropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// Sets selected filter context from tool layout if available
        /// </summary>
        private void SetSelectedSecondaryFilterFromContext()
        {
            if (this.SecondaryFilters != null)
            {
                FiltersMenuItem secondaryFilter = null;
                // A saved secondary filter is reused only when the context was saved for this same
                // pane (the header matches CurrentFilterContext); otherwise the first entry is
                // chosen.
                if (ToolLayoutProperties.ToolContext["CurrentFilterContext"] != null && this.Header.Equals(ToolLayoutProperties.ToolContext["CurrentFilterContext"].ToString()) && ToolLayoutProperties.ToolContext["SecondaryFilterContext"] != null)
                {
                    secondaryFilter = this.SecondaryFilters.FirstOrDefault(f => f.FilterName == ToolLayoutProperties.ToolContext["SecondaryFilterContext"].ToString());
                }

                // If the saved name is missing from the new list, the first entry is used; an
                // empty list leaves the selection null.
                this.SelectedSecondaryFilter = secondaryFilter ?? this.SecondaryFilters.FirstOrDefault();
            }
        }

        /// <summary>
        /// Sets and gets the selected secondary filter menu items 
        /// </summary>
        public FiltersMenuItem SelectedSecondaryFilter
        {
            get
            {
                return this.selectedSecondaryFilter;
            }

            set
            {
                // Manage Scans and Refresh List are action entries, not scans: they run their
                // action and leave the current selection and its streams as they are.
                if (CustomFilterName.Equals(this.SelectedPrimaryFilter.FilterName) && value != null && ManageScansFilterValue.Equals(value.FilterValue))
                {
                    // The browser is opened by a posted callback, so it runs after this setter
                    // returns rather than while the combo box is still committing the value.
                    UISync.Post(() =>
                    {
                        this.LaunchBrowserWithArgs.Execute("MarketScanner");
                    });
                }
                else if (CustomFilterName.Equals(this.SelectedPrimaryFilter.FilterName) && value != null && RefreshListFilterValue.Equals(value.FilterValue))
                {
                    this.GetCustomScans();
                }
                else
                {
                    this.selectedSecondaryFilter = value;

                    if (this.selectedSecondaryFilter != null)
                    {
                        // Streams for the previous selection are released before the new context
                        // is stored and the new filter is requested.
                        this.UnsubscribeAll();
                        this.ToolLayoutProperties.ToolContext["SecondaryFilterContext"] = this.selectedSecondaryFilter.FilterName;

                        if (CustomFilterName.Equals(this.SelectedPrimaryFilter.FilterName))
                        {
                            // Custom scans have an empty FilterValue, so the scan name is what
                            // identifies the request for them.
                            this.filterSymbol = this.selectedSecondaryFilter.FilterName;

                            // required to set custom scan from context
                            if (this.customScans != null)
                            {
                                // customScans is null until the first EDB response, so a selection
                                // restored from context before then leaves SelectedCustomScan
                                // unset.
                                this.SelectedCustomScan = this.customScans.FirstOrDefault(i => i.Name == this.filterSymbol);
                            }
                        }
                        else
                        {
                            this.filterSymbol = this.selectedSecondaryFilter.FilterValue;
                        }

                        this.GetQuotes();
                    }

                    // Any change of selection, even to null, clears the selected rows so the
                    // context menus never point at rows from the previous result set.
                    this.SelectedFilterItems.Clear();
                }

                // The change is posted rather than raised at once, so a rejected action entry is
                // read back as the previous selection once the binding update is finished.
                UISync.Post(() => this.RaisePropertyChanged(SelectedSeconaryFilterPropertyChangedEventArgs));
            }
        }

        /// <summary>
        /// Gets the title of this control based on the type of data requested
        /// </summary>
        public string Header
        {
            get
            {
                return this.header;
            }
        }

        /// <summary>
        /// Gets command used to export the view data to either excel or a csv file
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                return this.exportCommand ?? (this.exportCommand = new RelayCommand<ViewAction>(action =>
                {
                    NeedViewAction = action;
                }));
            }
        }

        /// <summary>
        /// Gets or sets a value containing the ViewAction for Export
        /// </summary>
        public ViewAction NeedViewAction
        {
            get
            {
                return this.needViewAction;
            }

            set
            {
                this.needViewAction = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs("NeedViewAction"));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is docked or not.
        /// </summary>
        public bool IsDocked
        {
            get
            {
                return this.isDocked;
            }

            set
            {
                this.isDocked = value;
                RaisePropertyChanged(IsDockedPropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the secondary filter has items or not
        /// </summary>
        public bool HasSecondaryFilters
        {
            get
            {
                // One entry means there is nothing to choose between, so the secondary drop-down
                // counts as present only with two or more entries.
                return this.SecondaryFilters != null && this.SecondaryFilters.Count > 1;
            }
        }

        /// <summary>
        /// Gets a value indicating if the sort field is visible or not
        /// </summary>
        public bool IsSortFieldVisible
        {
            get
            {
                return !string.IsNullOrEmpty(this.SortFieldHeaderText);
            }
        }

        /// <summary>
        /// Gets and sets the header text for Sort Field
        /// </summary>
        public string SortFieldHeaderText
        {
            get
            {
                return this.sortFieldHeaderText;
            }

            set
            {
                if (this.sortFieldHeaderText != value)
                {
                    this.sortFieldHeaderText = value;
                    RaisePropertyChanged(SortFieldHeaderTextPropertyChangedEventArgs);
                    RaisePropertyChanged(IsSortFieldVisiblePropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets a read only observable collection of all filter data
        /// </summary>
        public ReadOnlyObservableCollection<FilterQuoteItem> Quotes
        {
            get
            {
                return this.quotes;
            }

            private set
            {
                if (this.quotes != value)
                {
                    this.quotes = value;
                    RaisePropertyChanged(QuotesPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if multiple rows are selected
        /// </summary>
        public bool AreMultipleRowsSelected
        {
            get
            {
                return this.areMultipleRowsSelected;
            }

            set
            {
                this.areMultipleRowsSelected = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs("AreMultipleRowsSelected"));
                // The Buy To Cover / Sell Short menu depends on this flag, so its visibility is
                // re-evaluated on every change.
                this.RaisePropertyChanged(new PropertyChangedEventArgs("IsBuyToCoverSellShortContextMenuVisible"));
            }
        }

        /// <summary>
        /// Gets the visibility of Buy To Cover Sell Short context menu
        /// </summary>
        public bool IsBuyToCoverSellShortContextMenuVisible
        {
            get
            {
                if (this.AreMultipleRowsSelected == false)
                {
                    // Even a single selected row shows this menu only when the context reports a
                    // margin account.
                    if (this.ContextViewModel.IsMarginAccountAvailable)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets Selected Filter Items
        /// </summary>
        public ObservableCollection<object> SelectedFilterItems
        {
            get
            {
                return this.selectedFilterItems;
            }

            set
            {
                if (this.selectedFilterItems != value)
                {
                    if (this.selectedFilterItems != null)
                    {
                        // The handler is removed before Clear so that emptying the old collection
                        // does not rebuild the context menus.
                        this.selectedFilterItems.CollectionChanged -= this.OnSelectedFilterItemsChanged;
                        this.selectedFilterItems.Clear();
                    }

                    this.selectedFilterItems = value;

                    if (this.selectedFilterItems != null)
                    {
                        this.selectedFilterItems.CollectionChanged += this.OnSelectedFilterItemsChanged;
                    }

                    this.RaisePropertyChanged(SelectedFilterItemsPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if filter quotes data can be obtained 
        /// </summary>
        public bool IsFilterDataAvailable
        {
            get
            {
                // Data is reported unavailable whenever the Orchestra connection is down, whatever
                // the last filter response said.
                return !this.isActivDown && this.isFilterDataAvailable;
            }

            set
            {
                this.isFilterDataAvailable = value;
                this.RaisePropertyChanged(IsFilterDataAvailablePropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the session data.
        /// </summary>
        public SessionModel SessionModelData { get; set; }

        /// <summary>
        /// Gets or sets the selected custom scan
        /// </summary>
        public CustomScan SelectedCustomScan { get; set; }

        /// <summary>
        /// Gets a value indicating the tool layout properties and workflow info
        /// </summary>
        public ToolProperties ToolLayoutProperties
        {
            get
            {
                return this.toolLayoutProperties;
            }

            set
            {
                this.toolLayoutProperties = value;
                this.RaisePropertyChanged(ToolLayoutPropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets the selected quote.
        /// </summary>
        /// <value>The selected quote item.</value>
        public FilterQuoteItem SelectedQuote
        {
            get
            {
                return this.selectedQuote;
            }

            set
            {
                if (this.selectedQuote != value)
                {
                    this.selectedQuote = value;
                    RaisePropertyChanged(SelectedQuotePropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets the Bid Click Command.
        /// </summary>
        public ICommand BidClickCommand
        {
            get
            {
                return this.bidClickCommand ?? (this.bidClickCommand = new RelayCommand<FilterQuoteItem>(filterQuoteItem =>
                {
                    this.OpenTrade(filterQuoteItem, true);
                }));
            }
        }

        /// <summary>
        /// Gets the Ask Click Command.
        /// </summary>
        public ICommand AskClickCommand
        {
            get
            {
                return this.askClickCommand ?? (this.askClickCommand = new RelayCommand<FilterQuoteItem>(filterQuoteItem =>
                {
                    this.OpenTrade(filterQuoteItem, false);
                }));
            }
        }

        /// <summary>
        /// Gets the On Loaded Command
        /// </summary>
        public ICommand OnLoadedCommand
        {
            get
            {
                return this.onLoadedCommand ?? (this.onLoadedCommand = ClassFactory.CreateInstance<ILoadFiltersColumnsCommand>());
            }
        }

        /// <summary>
        /// Gets the SavePreferencesCommand
        /// </summary>
        public ICommand SavePreferencesCommand
        {
            get
            {
                return this.savePreferencesCommand ?? (this.savePreferencesCommand = ClassFactory.CreateInstance<ISaveFiltersColumnsCommand>());
            }
        }

        /// <summary>
        /// Gets the Set Linked Symbol Command.
        /// </summary>
        public ICommand SetLinkedSymbol
        {
            get
            {
                return this.setLinkedSymbolCommand ?? (this.setLinkedSymbolCommand = new RelayCommand<FilterQuoteItem>(
                        filterItem =>
                        {
                            this.globalContext.Symbol = filterItem.QuoteSymbol;
                        }));
            }
        }

        /// <summary>
        /// Gets the Right Click Context View Model
        /// </summary>
        public IContextViewModel RightClickContextViewModel
        {
            get
            {
                return this.rightClickContextViewModel ?? (this.rightClickContextViewModel = ClassFactory.CreateInstance<IContextViewModel>());
            }
        }

        /// <summary>
        /// Gets the Context View Model
        /// </summary>
        public IContextViewModel ContextViewModel
        {
            get
            {
                return this.contextViewModel ?? (this.contextViewModel = ClassFactory.CreateInstance<IContextViewModel>());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the multi filters is selected or not
        /// </summary>
        public bool IsMultiFilterSelected
        {
            get
            {
                return this.SelectedFilterItems != null && this.SelectedFilterItems.Count > 1;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the local context.
        /// </summary>
        public List<Context> LocalContext { get; set; }

        #region Private Member Functions

        /// <summary>
        ///  Handles SelectedFilterItems collectionchanged events
        /// </summary>
        /// <param name="sender">The object the send the event</param>
        /// <param name="e">notify collection change event args</param>
        private void OnSelectedFilterItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged("IsMultiFilterSelected");
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    this.BuildMultipleContext(this.ContextViewModel, false);
                    // The right-click context holds option contracts only for Top Options Scans;
                    // in every other category it is built from the equity quotes, like the main
                    // context.
                    this.BuildMultipleContext(this.RightClickContextViewModel, this.SelectedPrimaryFilter.FilterName == "Top Options Scans");
                    break;
                default: break;
            }
        }

        /// <summary>
        ///  Opens trade from bid or ask price.
        /// </summary>
        /// <param name="filterItem">filter item</param>
        /// <param name="isBid">Indicates whether the price clicked from is bid or not.</param>
        private void OpenTrade(FilterQuoteItem filterItem, bool isBid)
        {
            // Bid opens a sell and ask opens a buy, at a limit price equal to the clicked price;
            // for options the option symbol and option quote are used, with open actions.
            if (this.SelectedPrimaryFilter.FilterName != "Top Options Scans")
            {
                this.ContextViewModel.BaseContext.Symbol = filterItem.QuoteSymbol;
                this.ContextViewModel.BaseContext.TradeAction = isBid ? "Sell" : "Buy";
                this.ContextViewModel.BaseContext.OrderType = "Limit";
                this.ContextViewModel.BaseContext["LimitPrice"] = isBid ? filterItem.QuoteData.Quote.BidPrice : filterItem.QuoteData.Quote.AskPrice;
                this.ContextViewModel.OpenDefaultTradeTool.Execute("Trade");
            }
            else
            {
                this.RightClickContextViewModel.BaseContext.Symbol = filterItem.OptionSymbol;
                this.RightClickContextViewModel.BaseContext.TradeAction = isBid ? "SellToOpen" : "BuyToOpen";
                this.RightClickContextViewModel.BaseContext.OrderType = "Limit";
                this.RightClickContextViewModel.BaseContext["LimitPrice"] = isBid ? filterItem.OptionQuoteData.Quote.BidPrice : filterItem.OptionQuoteData.Quote.AskPrice;
                this.RightClickContextViewModel.BaseContext["OptionType"] = filterItem.OptionQuoteData.Quote.OptionType;
                this.RightClickContextViewModel.OpenDefaultTradeTool.Execute("Trade");
            }
        }

        /// <summary>
        /// Builds quote context from filter items
        /// </summary>
        /// <param name="contextViewModel">the context view model who's context should be built</param>
        /// <param name="isRightContext">is this the context scan context view model</param>
        private void BuildMultipleContext(IContextViewModel contextViewModel, bool isRightContext)
        {
            // The first selected row fills the existing BaseContext, and each further row gets a
            // new Context added to the view model, so with three rows BaseContext holds the first
            // and AddContext is called twice.
            var isFirstContext = true;
            contextViewModel.ClearContext();
            contextViewModel.BaseContext["ContractName"] = this.ToolLayoutProperties.ContractName;
            var context = contextViewModel.BaseContext;
            // Defaults are set before the empty check, so with nothing selected the context still
            // carries a contract name, IsETF false and an option security type, but an empty
            // symbol.
            context["IsETF"] = false;
            context["SecurityType"] = SecurityType.MLOptionQuote;
            if (SelectedFilterItems == null || SelectedFilterItems.Count == 0)
            {
                context.Symbol = string.Empty;
                return;
            }

            // Each item is cast directly to FilterQuoteItem, so this collection must only ever
            // hold grid rows of that type.
            foreach (FilterQuoteItem contract in SelectedFilterItems)
            {
                if (!isFirstContext)
                {
                    context = new Context();
                }

                if (!isRightContext && contract.QuoteData != null && contract.QuoteData.Quote != null)
                {
                    context.Symbol = contract.QuoteData.Quote.Security.Symbol;
                    context["IsETF"] = contract.QuoteData.Quote.Security.IsETF;
                    context["SecurityType"] = contract.QuoteData.Quote.Security.Type;
                }
                else if (isRightContext && contract.OptionQuoteData != null && contract.OptionQuoteData.Quote != null)
                {
                    context["UnderlyingSymbol"] = contract.QuoteSymbol;
                    context.Symbol = contract.OptionQuoteData.Quote.Security.Symbol;
                    context["IsETF"] = contract.OptionQuoteData.Quote.Security.IsETF;
                    context["SecurityType"] = contract.OptionQuoteData.Quote.Security.Type;
                    context["CallPut"] = contract.OptionQuoteData.Quote.Security.CallPutIndicator;
                    context["MLOExpiration"] = contract.OptionQuoteData.Quote.Security.OptionExpirationDate;
                    context["MLOStrike"] = contract.OptionQuoteData.Quote.StrikePrice;
                }

                if (!isFirstContext)
                {
                    contextViewModel.AddContext(context);
                }

                isFirstContext = false;
            }
        }

        /// <summary>
        /// Initializes the primary filters if they are not loaded yet
        /// </summary>
        private void InitializeFilters()
        {
            // The primary list is built once and kept across activations, so selections stored in
            // it stay valid.
            if (this.PrimaryFilters == null)
            {
                this.PrimaryFilters = new ReadOnlyCollection<FiltersMenuItem>(this.builder.GetPrimaryFilters());
            }
        }

        /// <summary>
        /// Calls the FilterProvider to get SelectedFilters Quotes
        /// </summary>
        private void GetQuotes()
        {
            this.filterProvider.SubscribeFiltersData(this.filterSymbol, this.OnFiltersDataReceived, this.OnFiltersDataFailure, this.SelectedCustomScan);
        }

        /// <summary>
        /// Stores the response from the filters data service into the observable collection instance to
        /// start the UI update.
        /// </summary>
        /// <param name="response">The response from data service.</param>
        private void OnFiltersDataReceived(ReadOnlyObservableCollection<FilterQuoteItem> response)
        {
            // The previous result set is released before the new one is assigned; otherwise its
            // streams and handlers would stay attached to rows that are no longer shown.
            this.UnSubscribeAllQuotes();

            if (this.SelectedFilterItems != null)
            {
                this.SelectedFilterItems.Clear();
            }

            this.Quotes = response;
            if (this.Quotes != null)
            {
                // An empty response still counts as received data, but IsFilterDataAvailable turns
                // false so the view can show its no-data state.
                this.IsFilterDataAvailable = this.Quotes.Any();
                ((INotifyCollectionChanged)this.Quotes).CollectionChanged += this.OnQuotesCollectionChanged;
                // ToList takes a snapshot, so a row added while handlers are being attached cannot
                // break the enumeration; rows added later are handled by
                // OnQuotesCollectionChanged.
                foreach (var item in this.Quotes.ToList())
                {
                    item.PropertyChanged += this.OnFilterDataPropertyChanged;
                }

                this.SubscribeAllSymbols();
            }
            else
            {
                this.IsFilterDataAvailable = false;
            }
        }

        private void OnFiltersDataFailure()
        {
            this.IsFilterDataAvailable = false;
        }

        /// <summary>
        /// Handles quote collection updated events
        /// </summary>
        /// <param name="sender">The object the send the event</param>
        /// <param name="e">notify collection change event args</param>
        private void OnQuotesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var quotesToAdd = new List<string>();
                    var optionsToAdd = new List<string>();
                    // Count is read after the change, so removing the last row makes data
                    // unavailable and adding the first row makes it available again.
                    this.IsFilterDataAvailable = this.Quotes.Count > 0;
                    foreach (var item in e.NewItems)
                    {
                        var filterQuote = item as FilterQuoteItem;
                        if (filterQuote != null)
                        {
                            quotesToAdd.Add(filterQuote.QuoteSymbol);
                            optionsToAdd.Add(filterQuote.OptionSymbol);
                            filterQuote.PropertyChanged += this.OnFilterDataPropertyChanged;
                        }
                    }

                    if (this.isOptionsScanSubscribed)
                    {
                        this.SubscribeSymbolStreaming(quotesToAdd, false, false);
                        this.SubscribeSymbolStreaming(optionsToAdd, true, true);
                    }
                    else
                    {
                        this.SubscribeSymbolStreaming(quotesToAdd, true, false);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    var quotesToRemove = new List<string>();
                    this.IsFilterDataAvailable = this.Quotes.Count > 0;
                    foreach (var item in e.OldItems)
                    {
                        var filterQuote = item as FilterQuoteItem;
                        if (filterQuote != null)
                        {
                            quotesToRemove.Add(filterQuote.QuoteSymbol);
                            filterQuote.PropertyChanged -= this.OnFilterDataPropertyChanged;
                        }
                    }

                    this.UnsubscribeQuoteStreaming(quotesToRemove);
                    break;
            }
        }

        /// <summary>
        /// Handles property changed events for filter data changes. Specifically for quote symbol
        /// </summary>
        /// <param name="sender">The object the send the event</param>
        /// <param name="e">The parameters for this event</param>
        private void OnFilterDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of QuoteSymbol moves a row to a different stream; other property
            // changes on the row are ignored here.
            if ("QuoteSymbol".Equals(e.PropertyName))
            {
                if (sender is FilterQuoteItem item)
                {
                    // change the stream.
                    if (item.QuoteData != null && item.QuoteData.Symbol != null)
                    {
                        // The old stream is dropped and QuoteData cleared before the new
                        // subscription, so the row never shows the old symbol's prices under the
                        // new symbol.
                        this.UnsubscribeQuoteStreaming(new List<string>() { item.QuoteData.Symbol });
                        item.QuoteData = null;
                    }

                    if (item.QuoteSymbol != null)
                    {
                        this.SubscribeSymbolStreaming(new List<string>() { item.QuoteSymbol });
                    }
                }
            }
        }

        /// <summary>
        /// creates a list of all symbols for subscribing via streaming subscription service.
        /// </summary>
        private void SubscribeAllSymbols()
        {
            this.isOptionsScanSubscribed = "Top Options Scans".Equals(this.SelectedPrimaryFilter.FilterName);
            if (this.isOptionsScanSubscribed)
            {
                // The underlying quotes are requested once without streaming and the option quotes
                // stream, so the grid shows live option prices beside a static underlying quote.
                this.SubscribeSymbolStreaming(this.Quotes.Select(i => i.QuoteSymbol).ToList(), false, false);
                this.SubscribeSymbolStreaming(this.Quotes.Select(i => i.OptionSymbol).ToList(), true, true);
            }
            else
            {
                this.SubscribeSymbolStreaming(this.Quotes.Select(i => i.QuoteSymbol).ToList());
            }
        }

        /// <summary>
        /// Subscribes streaming service for quote items.
        /// </summary>
        /// <param name="symbols">Collection of symbols to subscribe.</param>
        /// <param name="isStreamingRequired"> Represents whether quote data streming is required or not</param>
        /// <param name="isOption">Represents whether symbol is streamed for Options or not</param>
        private void SubscribeSymbolStreaming(List<string> symbols, bool isStreamingRequired = true, bool isOption = false)
        {
            // Every request is sent at realtime conflation; isStreamingRequired false asks for a
            // one-off snapshot, which is how the underlying symbols of Top Options Scans are
            // fetched while only the option symbols stream.
            var request = new QuoteRequest() { Conflation = ConflationLevel.Realtime, IsStreaming = isStreamingRequired, SymbolList = symbols };
            var quoteRequest = new Request<QuoteRequest, List<QuoteItem>>(request, response =>
            {
                response.Result.ForEach(quoteItem =>
                {
                    if (this.Quotes == null)
                    {
                        return;
                    }

                    // Get every instance with symbols.
                    if (!isOption)
                    {
                        // Several rows can share one underlying symbol, so every matching row gets
                        // the same QuoteItem, whereas for options only the first row with that
                        // option symbol is updated.
                        var items = this.Quotes.Where(item => item.QuoteSymbol.Equals(quoteItem.Symbol));
                        foreach (var item in items)
                        {
                            item.QuoteData = quoteItem;
                            item.SubscribeToQuoteChanges(isOption);
                        }
                    }
                    else
                    {
                        // Rows whose OptionSymbol is null would throw here, so option streaming
                        // assumes every row in an options scan carries an option symbol.
                        var item = this.Quotes.FirstOrDefault(quote => quote.OptionSymbol.Equals(quoteItem.Symbol));
                        if (item != null)
                        {
                            item.OptionQuoteData = quoteItem;
                            item.SubscribeToQuoteChanges(isOption);
                        }
                    }
                });
            });
            this.quoteService.Subscribe(quoteRequest);
        }

        /// <summary>
        /// Unsubscribes all symbols from streaming (quote and filter)
        /// </summary>
        private void UnsubscribeAll()
        {
            this.UnSubscribeAllQuotes();
            // Availability is reset to true here so the next request starts from a neutral state;
            // the result or failure callback sets the real value.
            this.IsFilterDataAvailable = true;
            this.UnsubscribeFilter();
        }

        /// <summary>
        /// Unsubscribes all quotes from the stream
        /// </summary>
        private void UnSubscribeAllQuotes()
        {
            if (this.Quotes != null && this.Quotes.Count > 0)
            {
                ((INotifyCollectionChanged)this.Quotes).CollectionChanged -= this.OnQuotesCollectionChanged;
                var symbolsToRemove = new List<string>();
                foreach (var item in this.Quotes)
                {
                    // In Top Options Scans the underlying quotes were never streamed, so only
                    // option symbols are unsubscribed for results loaded in that category; any
                    // other category unsubscribes its quote symbols.
                    if (item.QuoteData != null && !this.isOptionsScanSubscribed)
                    {
                        symbolsToRemove.Add(item.QuoteData.Symbol);
                    }

                    if (item.OptionQuoteData != null)
                    {
                        symbolsToRemove.Add(item.OptionQuoteData.Symbol);
                    }

                    item.PropertyChanged -= this.OnFilterDataPropertyChanged;
                    item.UnSubscribeFromQuoteChanges();
                }

                this.UnsubscribeQuoteStreaming(symbolsToRemove);
                // Setting Quotes to null means a second call finds nothing and returns, so this
                // method can be called repeatedly without sending duplicate unsubscribes.
                this.Quotes = null;
            }
        }

        /// <summary>
        /// Unsubscribes the quote streaming.
        /// </summary>
        /// <param name="symbols">Collection of symbols to unsubscribe.</param>
        private void UnsubscribeQuoteStreaming(List<string> symbols)
        {
            var request = new QuoteRequest() { Conflation = ConflationLevel.Realtime, IsStreaming = true, SymbolList = symbols };
            var quoteRequest = new Request<QuoteRequest, List<QuoteItem>>(request, null);
            this.quoteService.Unsubscribe(quoteRequest);
        }

        /// <summary>
        /// Unsubscribes the response from the filters change.
        /// </summary>
        private void UnsubscribeFilter()
        {
            this.filterProvider.UnsubscribeFilterData();
        }

        /// <summary>
        /// Gets the custom scans.
        /// </summary>
        private void GetCustomScans()
        {
            var request = new Request<EdbPreferenceType, ResponseWrapper<List<CustomScan>>>(EdbPreferenceType.CustomStrategies, this.OnCustomScansDataReceived);
            request.Invoke(this.EdbService.Value);
        }

        /// <summary>
        /// Called when custom scans data has been received.
        /// </summary>
        /// <param name="response">The response.</param>
        private void OnCustomScansDataReceived(Response<EdbPreferenceType, ResponseWrapper<List<CustomScan>>> response)
        {
            // Any status other than Success is ignored, leaving the current secondary list and
            // selection as they are.
            if (response.Result.Status == ResponseStatusCode.Success)
            {
                List<FiltersMenuItem> customScansMenuItems = new List<FiltersMenuItem>();

                this.customScans = response.Result.Response;
                if (this.customScans != null)
                {
                    if (this.customScans.Count == 0)
                    {
                        // if no custom scans, check if there is a context with an empty secondary filter context
                        if (this.ToolLayoutProperties != null && this.ToolLayoutProperties.ToolContext.ContainsKey("SecondaryFilterContext")
                            && (this.ToolLayoutProperties.ToolContext["SecondaryFilterContext"] == null || string.IsNullOrEmpty(this.ToolLayoutProperties.ToolContext["SecondaryFilterContext"].ToString())))
                        {
                            // the context is available but no scans, show Custom Scan Unavailable view and switch to the previous selected primary filter
                            this.IsPrimaryFiltersDropDownOpen = false;
                            // Switching back runs the SelectedPrimaryFilter setter again, which
                            // rebuilds the secondary list and requests quotes for the previous
                            // category before the dialog is shown.
                            this.SelectedPrimaryFilter = this.previousSelectedPrimaryFilter;
                            this.customScansDialog = ClassFactory.CreateInstance<ATModalWindow>("CustomScansUnavailableView");

                            // The dialog binds to this view model, and ShowDialog blocks until it
                            // is closed.
                            this.customScansDialog.DataContext = this;
                            this.customScansDialog.ShowDialog();
                        }
                        else if (this.PrimaryFilters != null)
                        {
                            // no scans available, set initial view(s) to default filter
                            this.SelectedPrimaryFilter = this.PrimaryFilters.FirstOrDefault();
                        }
                    }
                    else
                    {
                        // Scan entries have an empty FilterValue, so the Manage Scans and Refresh
                        // List values can never be mistaken for a scan.
                        this.customScans.ForEach(x => customScansMenuItems.Add(new FiltersMenuItem() { FilterName = x.Name, FilterDescription = x.Description, FilterValue = string.Empty }));

                        // add manage scans
                        customScansMenuItems.Add(new FiltersMenuItem() { FilterName = "Manage Scans", FilterValue = ManageScansFilterValue });

                        // add refresh list
                        customScansMenuItems.Add(new FiltersMenuItem() { FilterName = "Refresh List", FilterValue = RefreshListFilterValue });

                        this.SecondaryFilters = new ReadOnlyCollection<FiltersMenuItem>(customScansMenuItems);
                    }

                    // Runs in every non-null branch, so a restored or first scan is selected, and
                    // quotes requested, once the list arrives.
                    this.SetSelectedSecondaryFilterFromContext();
                }
                else
                {
                    Logger.Value.Error(MethodBase.GetCurrentMethod() + "--> Response for Custom Scans request is null");
                }
            }
        }


        /// <summary>
        /// Implements the operations to be performed when a pane is refreshed/activated.
        /// </summary>
        /// <remarks>ActivatePane() is called only once when all the services/parent controls
        /// have been initialized on login.</remarks>
        public void ActivatePane()
        {
            // The initial state comes from the current connection, and later changes come from the
            // Orchestra connection messages.
            this.isActivDown = !this.quoteService.IsConnected;
            this.RaisePropertyChanged(IsFilterDataAvailablePropertyChangedEventArgs);

            this.connectionStateSubscription = MessagingService<ConnectionStateSubject>.Instance.Subscribe(subject =>
            {
                if (subject.Source == ConnectionSource.Orchestra)
                {
                    this.isActivDown = subject.State == ConnectionState.Disconnected;
                    this.RaisePropertyChanged(IsFilterDataAvailablePropertyChangedEventArgs);
                }
            });

            // The collection is created before any filter is selected, because the selection
            // setters call SelectedFilterItems.Clear.
            this.SelectedFilterItems = new ObservableCollection<object>();
            this.InitializeFilters();
            FiltersMenuItem filtersMenuItem = null;
            if (this.ToolLayoutProperties != null)
            {
                this.ToolLayoutProperties.PropertyChanged += this.OnToolLayoutPropertyChanged;
            }

            // if called with the following context, set initial screen to provided context
            if (ToolLayoutProperties.ToolContext["CurrentFilterContext"] != null && this.Header.Equals(ToolLayoutProperties.ToolContext["CurrentFilterContext"].ToString()) && ToolLayoutProperties.ToolContext["PrimaryFilterContext"] != null)
            {
                filtersMenuItem = this.PrimaryFilters.FirstOrDefault(f => f.FilterValue == ToolLayoutProperties.ToolContext["PrimaryFilterContext"].ToString());
            }

            // default PrimaryFilter to first selected one if not set
            this.SelectedPrimaryFilter = filtersMenuItem ?? this.PrimaryFilters.FirstOrDefault();
        }

        /// <summary>
        /// Implements the operations to be performed when a pane is closing.
        /// </summary>
        /// <remarks>Deactivate() is called only once when all the services/parent controls
        /// have been initialized on login.</remarks>
        public void Deactivate()
        {
            this.UnsubscribeAll();

            // this has to be after UnsubscribeAll() because UnsubscribeAll() uses Quotes as well
            this.Quotes = null;

            if (this.selectedFilterItems != null)
            {
                // Setting null goes through the setter, which detaches the handler and clears the
                // old collection.
                this.SelectedFilterItems = null;
            }

            if (this.connectionStateSubscription != null)
            {
                this.connectionStateSubscription.Dispose();
            }

            // These getters create a view model when none exists, so the null checks never skip
            // the call.
            if (this.ContextViewModel != null)
            {
                this.ContextViewModel.ClearContext();
            }

            if (this.RightClickContextViewModel != null)
            {
                this.RightClickContextViewModel.ClearContext();
            }

            if (this.onLoadedCommand != null)
            {
                if (this.onLoadedCommand is ILoadFiltersColumnsCommand cleanCommand)
                {
                    cleanCommand.CleanUp();
                }
                // Dropping the cached command means the next OnLoadedCommand read creates a new
                // one.
                this.onLoadedCommand = null;
            }

            if (this.ToolLayoutProperties != null)
            {
                this.ToolLayoutProperties.PropertyChanged -= this.OnToolLayoutPropertyChanged;
            }

            // this must be set to null for now because it used to send data back to the tool
            this.savePreferencesCommand = null;
        }

        /// <summary>
        /// Implements the operations to be performed on tool dispose.
        /// </summary>
        public void Dispose()
        {
            if (this.ContextViewModel != null)
            {
                this.ContextViewModel.Dispose();
            }

            if (this.RightClickContextViewModel != null)
            {
                this.RightClickContextViewModel.Dispose();
            }
        }

        /// <summary>
        /// Notifies when location property changes
        /// </summary>
        /// <param name="sender">Object which sends the event.</param>
        /// <param name="e">The parameters to the event.</param>
        private void OnToolLayoutPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("Location".Equals(e.PropertyName))
            {
                // Only top and bottom dock positions count as docked; every other location sets
                // IsDocked false.
                this.IsDocked = this.ToolLayoutProperties.Location == ToolPlacement.DockBottom || this.ToolLayoutProperties.Location == ToolPlacement.DockTop;
            }
        }
        #endregion
    }
}
