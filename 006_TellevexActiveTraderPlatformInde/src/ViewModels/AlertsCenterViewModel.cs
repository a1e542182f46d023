/*
 * Backs the five-tab alerts center (trade, price, account, education and system alerts) with
 * filtered, sorted views over one alert collection that the constructor requests from the alert
 * service. When that request completes, OnAlertRequestComplete gathers quote symbols for trade and
 * price alerts and builds one CollectionViewSource per tab over the shared collection, each with
 * its own filter. The filters also set a per-tab "received" flag for new alerts on tabs that are
 * not selected. Selecting a tab clears that flag, marks the tab's alerts as no longer new and
 * rewrites the symbol and security type in ContextViewModel.BaseContext. Commands and
 * selected-alert setters write account, symbol and option details into that context, then open
 * other tools or a browser endpoint. The trade and price sort choices are read from alert
 * preferences and written back when the user changes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// MEF export: NonShared gives every import of IAlertsCenterViewModel its own instance, so
    /// filters, flags and selection are never shared between two alerts centers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared), Export(typeof(IAlertsCenterViewModel))]
    public class AlertsCenterViewModel : BaseQuoteViewModel, IAlertsCenterViewModel
    {
        private const string FiltersButtonText = "Filters: ";
        private const string FiltersButtonOff = "OFF";
        private const string FiltersButtonOn = "ON";
        private const string IPOAlertEndpoint = "IPO";
        private const string FixedIncomeAlertEndpoint = "FixedIncomeAlert";
        private const string CorporateActionAlertEndpoint = "CorpActionAlert";
        /// <summary>
        /// These ids are the SelectedTabIndex values for the five tabs. ActivatePane treats
        /// anything from TradeTabId through SystemTabId as valid, so the ids must stay contiguous
        /// and in this order.
        /// </summary>
        private const int TradeTabId = 0;
        private const int PriceTabId = 1;
        private const int AccountTabId = 2;
        private const int EducationTabId = 3;
        private const int SystemTabId = 4;

        /// <summary>
        /// Null until OnAlertRequestComplete receives a Success or WarningFromDatasource response.
        /// All five CollectionViewSources use this one collection as their Source, so an IsNew
        /// change on one alert is seen by every tab.
        /// </summary>
        private ReadOnlyObservableCollection<Alert> _alertsCollection;
        private IAlertService _alertService;
        private ICommand _priceAlertClickActionCommand;
        private ICommand _accountAlertClickActionCommand;
        private ICommand _sortTradeBySymbolCommand;
        private ICommand _sortPriceBySymbolCommand;
        private ICommand _selectAlertCommand;
        private IAlertPreferences _alertPreferences;
        private CollectionViewSource _tradeAlerts;
        private CollectionViewSource _priceAlerts;
        private CollectionViewSource _accountAlerts;
        private CollectionViewSource _educationAlerts;
        private CollectionViewSource _systemAlerts;
        /// <summary>
        /// Mirror the alert preferences. The sort methods set them, and they are passed back to
        /// those methods as "True" or "False" strings when the views are built.
        /// </summary>
        private bool _isTradeSortBySymbol;
        private bool _isPriceSortBySymbol;
        /// <summary>
        /// Starts outside the range 0 to 4 so that the first assignment of any real tab, including
        /// TradeTabId from Deactivate or ActivatePane, passes the change check and runs the tab's
        /// side effects.
        /// </summary>
        private int _selectedTabIndex = -1;
        /// <summary>
        /// Tab badges. A filter sets one to true when it accepts a new alert while a different tab
        /// is selected, and the SelectedTabIndex setter sets it back to false when its tab is
        /// opened.
        /// </summary>
        private bool _tradeAlertReceived;
        private bool _priceAlertReceived;
        private bool _accountAlertReceived;
        private bool _educationAlertReceived;
        private bool _systemAlertReceived;
        private string orderUrl = string.Empty;
        private ICommand _launchBrowserCommand;
        /// <summary>
        /// Backing fields for the selections on the trade and price tabs. Each setter copies the
        /// selected alert's details into the shared context.
        /// </summary>
        private Alert _selectedTradeAlert;
        private Alert _selectedPriceAlert;

        /// <summary>
        /// MEF calls this constructor with the imported services. Sorting preferences are read
        /// before the alert request is sent, so OnAlertRequestComplete can apply the saved sort
        /// order when it builds the trade and price views.
        /// </summary>
        [ImportingConstructor]
        public AlertsCenterViewModel(UserConfigurationModel userConfigModel, IAlertPreferences alertPreferences, IAlertService alertService,
            SessionModel sessionModelData, ILog logger, IConfiguration configuration, IPreferenceService preferenceService, IOpenBrowserCommand launchBrowser)
        {
            IsReuseable = true;
            SessionModelData = sessionModelData;
            Logger = logger;
            Configuration = configuration;
            PreferenceService = preferenceService;
            LaunchBrowser = launchBrowser;
            IsStreaming = false;

            // Bound commands: a price-alert click opens the set-alert tool, an account-alert click
            // opens a browser endpoint or the account browser, and the sort commands take a
            // "True"/"False" string.
            _priceAlertClickActionCommand = new RelayCommand<object>(LaunchSetAlert);
            _accountAlertClickActionCommand = new RelayCommand<object>(LaunchAccountAlertTool);
            _sortTradeBySymbolCommand = new RelayCommand<string>((param) => this.SortTradeAlertCollection(param));
            _sortPriceBySymbolCommand = new RelayCommand<string>((param) => this.SortPriceAlertCollection(param));

            _alertPreferences = alertPreferences;
            _alertService = alertService;

            //Initialize sorting preferences.
            IsTradeSortBySymbol = this._alertPreferences.IsTradeSortBySymbolSelected;
            IsPriceSortBySymbol = this._alertPreferences.IsPriceSortBySymbolSelected;

            //Initialize alert tab manager.
            TradeAlertReceived = false;
            PriceAlertReceived = false;
            EducationAlertReceived = false;

            // Without an alert service nothing is requested, so _alertsCollection and all five
            // views stay null. UpdateAlertCollection handles that null case.
            if (alertService != null)
            {
                // Sends a request with a null input and registers OnAlertRequestComplete as the
                // callback. That callback is the only place where the alert collection and its
                // views are created.
                new Request<object, ResponseWrapper<ReadOnlyObservableCollection<Alert>>>(null, this.OnAlertRequestComplete).Invoke(alertService);
            }

            this.ToolsInUseName = "Message Center";
        }

        public ICommand LaunchBrowserCommand
        {
            get
            {
                // Created the first time it is read and then cached, so every binding gets the
                // same command instance. The bound string becomes the "endpoint" entry of a new
                // Context passed to LaunchBrowser.
                return _launchBrowserCommand ?? (_launchBrowserCommand = new RelayCommand<string>((endPoint) =>
                {
                    Context eventContext = new Context();
                    eventContext["endpoint"] = endPoint;
                    this.LaunchBrowser.Execute(eventContext);
                }));
            }
        }
        public ICommand PriceAlertClickActionCommand
        {
            get { return this._priceAlertClickActionCommand; }
        }
        public ICommand AccountAlertClickActionCommand
        {
            get { return this._accountAlertClickActionCommand; }
        }
        public ICommand SortTradeBySymbolCommand
        {
            get { return this._sortTradeBySymbolCommand; }
        }
        public ICommand SortPriceBySymbolCommand
        {
            get { return this._sortPriceBySymbolCommand; }
        }
        /// <summary>
        /// Handles a click on a price alert. If the alert's symbol has a loaded quote, the symbol
        /// and a readable alert-type description are put into the shared context before
        /// SetAlertView opens. Without a quote the tool still opens, but Symbol and ContextAction
        /// keep their earlier values.
        /// </summary>
        private void LaunchSetAlert(object param)
        {
            if (param != null)
            {
                Alert alert = param as Alert;
                // QuoteItemList is filled through RequestQuote from _symbolList.
                // OnAlertRequestComplete adds trade and price symbols to that list, so a quote
                // exists only after that request has returned data.
                QuoteItem quote = this.QuoteItemList.FirstOrDefault((item) => item.Symbol.Equals(alert.QuoteSymbol));
                if (quote != null)
                {
                    base.ContextViewModel.BaseContext.Symbol = quote.Symbol;
                    // Example: message type "TRRB" stores "% Change Since Close" under
                    // ContextAction. Any type not listed in GetPriceAlertTypeDescription stores an
                    // empty string.
                    base.ContextViewModel.BaseContext["ContextAction"] = GetPriceAlertTypeDescription(alert.MessageType);
                }

                base.ContextViewModel.OpenTool.Execute("SetAlertView");
            }
        }
        /// <summary>
        /// Rebuilds the trade view's sort order from a string flag. When updatePreferences is true,
        /// the choice is also saved. OnAlertRequestComplete passes false because it is only
        /// applying the preference it already loaded.
        /// </summary>
        private void SortTradeAlertCollection(string param, bool updatePreferences = true)
        {
            this.TradeAlerts.SortDescriptions.Clear();

            // The comparison is an exact, case-sensitive match against false.ToString(), which is
            // "False". Only that string gives time-only sorting, and any other string, such as
            // "True" or "false", sorts by symbol.
            if (param.Equals(false.ToString()))
            {
                this.TradeAlerts.SortDescriptions.Add(new SortDescription("PublisherTimeStamp", ListSortDirection.Descending));
                this.IsTradeSortBySymbol = false;
            }
            else
            {
                // Example: alerts for MSFT at 10:05, AAPL at 09:00 and AAPL at 11:00 are shown as
                // AAPL 11:00, AAPL 09:00, MSFT 10:05. Alerts are grouped by symbol A to Z, newest
                // first within each symbol.
                this.TradeAlerts.SortDescriptions.Add(new SortDescription("Symbol", ListSortDirection.Ascending));
                this.TradeAlerts.SortDescriptions.Add(new SortDescription("PublisherTimeStamp", ListSortDirection.Descending));
                this.IsTradeSortBySymbol = true;
            }

            // Refresh re-sorts the view and also runs OnTradeAlertsFilter again for every item, so
            // it can set TradeAlertReceived and update the context symbol.
            this.TradeAlerts.View.Refresh();

            if (updatePreferences)
            {
                // The preference object is updated first, and then an empty request is invoked on
                // PreferenceService to save it. This block must stay after the IsTradeSortBySymbol
                // assignment above, because that is the value it saves.
                this._alertPreferences.IsTradeSortBySymbolSelected = this.IsTradeSortBySymbol;
                Request<object, ResponseWrapper<bool>> request = new Request<object, ResponseWrapper<bool>>();
                request.Invoke(this.PreferenceService);
            }
        }
        /// <summary>
        /// Same steps as SortTradeAlertCollection, applied to the price view and the price sort
        /// preference. "False" means newest first, and anything else means symbol then newest
        /// first.
        /// </summary>
        private void SortPriceAlertCollection(string param, bool updatePreferences = true)
        {
            this.PriceAlerts.SortDescriptions.Clear();

            if (param.Equals(false.ToString()))
            {
                this.PriceAlerts.SortDescriptions.Add(new SortDescription("PublisherTimeStamp", ListSortDirection.Descending));
                this.IsPriceSortBySymbol = false;
            }
            else
            {
                this.PriceAlerts.SortDescriptions.Add(new SortDescription("Symbol", ListSortDirection.Ascending));
                this.PriceAlerts.SortDescriptions.Add(new SortDescription("PublisherTimeStamp", ListSortDirection.Descending));
                this.IsPriceSortBySymbol = true;
            }

            this.PriceAlerts.View.Refresh();

            if (updatePreferences)
            {
                this._alertPreferences.IsPriceSortBySymbolSelected = this.IsPriceSortBySymbol;
                Request<object, ResponseWrapper<bool>> request = new Request<object, ResponseWrapper<bool>>();
                request.Invoke(this.PreferenceService);
            }
        }
        /// <summary>
        /// Picks a destination from the account alert's event/product code. Three groups of codes
        /// each open a fixed browser endpoint, and every other code opens the Balances view of the
        /// account browser tool.
        /// </summary>
        private void LaunchAccountAlertTool(object param)
        {
            string eventProductType = param as string;
            Context context = new Context();

            // A parameter that is not a string becomes null here. A null switch value matches no
            // case label, so it goes to the default branch and opens the account browser.
            switch (eventProductType)
            {
                case "IPOPAT":
                case "IPOPAE":
                case "IPOPAN":
                case "IPODUT":
                case "IPODUE":
                case "IPODUN":
                case "MFCNI":
                    context["endpoint"] = IPOAlertEndpoint;
                    this.LaunchBrowser.Execute(context);
                    break;

                case "REOAD":
                case "REOFC":
                case "REOPC":
                case "REOPY":
                case "REOMT":
                case "REOMP":
                    context["endpoint"] = FixedIncomeAlertEndpoint;
                    this.LaunchBrowser.Execute(context);
                    break;
                case "CAMAT":
                case "CAFCL":
                case "CAPCL":
                case "CARSC":
                case "CAINL":
                case "CAREM":
                case "CASHL":
                case "REONT":
                case "ME":
                    context["endpoint"] = CorporateActionAlertEndpoint;
                    this.LaunchBrowser.Execute(context);
                    break;
                // Default route: the view name and contract name are placed in the shared context
                // before OpenTool runs, so the opened tool can read them.
                default:
                    base.ContextViewModel.BaseContext["ViewName"] = "Balances";
                    base.ContextViewModel.BaseContext["ContractName"] = "BalancesView";
                    base.ContextViewModel.OpenTool.Execute("AccountBrowserView");
                    break;
            }
        }
        /// <summary>
        /// Applies the chosen alert to the shared context only when its symbol has a loaded quote.
        /// The option fields and the security type are written only when that quote also carries
        /// Quote data. The command is created on first read and cached.
        /// </summary>
        public ICommand SelectAlertCommand
        {
            get
            {
                return _selectAlertCommand ?? (_selectAlertCommand = new RelayCommand<Alert>((alert) =>
                {
                    QuoteItem quote = this.QuoteItemList.FirstOrDefault((item) => item.Symbol.Equals(alert.QuoteSymbol));
                    if (quote != null)
                    {
                        base.ContextViewModel.BaseContext.AccountNumber = alert.AccountNumber;
                        base.ContextViewModel.BaseContext.Symbol = quote.Symbol;
                        if (quote.Quote != null)
                        {
                            // For options, the call/put, expiry, strike and option type are
                            // copied. On a non-option quote only CallPut is removed here, while
                            // SetSelectedAlertContext also removes MLOExpiration and MLOStrike.
                            if (quote.Quote.Security.Type == SecurityType.Option)
                            {
                                base.ContextViewModel.BaseContext["CallPut"] = quote.Quote.Security.CallPutIndicator;
                                base.ContextViewModel.BaseContext["MLOExpiration"] = quote.Quote.Security.OptionExpirationDate;
                                base.ContextViewModel.BaseContext["MLOStrike"] = quote.Quote.StrikePrice;
                                base.ContextViewModel.BaseContext["OptionType"] = quote.Quote.OptionType;
                            }
                            else if (base.ContextViewModel.BaseContext.ContainsKey("CallPut"))
                            {
                                base.ContextViewModel.BaseContext.Remove("CallPut");
                            }

                            // The quote reports Fund, but when the alert itself says Mutualfund
                            // the context gets Mutualfund. In every other case the quote's own
                            // security type is used.
                            if (SecurityType.Fund == quote.Quote.Security.Type && alert.SecType == SecurityType.Mutualfund)
                            {
                                base.ContextViewModel.BaseContext["SecurityType"] = SecurityType.Mutualfund;
                            }
                            else
                            {
                                base.ContextViewModel.BaseContext["SecurityType"] = quote.Quote.Security.Type;
                            }
                        }
                    }
                }));
            }
        }
        public SessionModel SessionModelData { get; set; }
        public ILog Logger { get; set; }
        public IConfiguration Configuration { get; set; }
        public IPreferenceService PreferenceService { get; set; }
        public IOpenBrowserCommand LaunchBrowser { get; set; }
        /// <summary>
        /// Change check by reference. A new selection pushes its account, symbol and option data
        /// into the context, and setting null changes the field but leaves the context as it was.
        /// </summary>
        public Alert SelectedTradeAlert
        {
            get { return this._selectedTradeAlert; }
            set
            {
                if (this._selectedTradeAlert != value)
                {
                    this._selectedTradeAlert = value;
                    this.SetSelectedAlertContext(this._selectedTradeAlert);
                }
            }
        }
        public Alert SelectedPriceAlert
        {
            get { return this._selectedPriceAlert; }
            set
            {
                if (this._selectedPriceAlert != value)
                {
                    this._selectedPriceAlert = value;
                    this.SetSelectedAlertContext(this._selectedPriceAlert);
                }
            }
        }
        /// <summary>
        /// Raises PropertyChanged only on a real change, so calling a sort method with the current
        /// value does not notify bindings again.
        /// </summary>
        public bool IsTradeSortBySymbol
        {
            get { return this._isTradeSortBySymbol; }
            set
            {
                if (this._isTradeSortBySymbol != value)
                {
                    this._isTradeSortBySymbol = value;
                    this.RaisePropertyChanged("IsTradeSortBySymbol");
                }
            }
        }
        public bool IsPriceSortBySymbol
        {
            get { return this._isPriceSortBySymbol; }
            set
            {
                if (this._isPriceSortBySymbol != value)
                {
                    this._isPriceSortBySymbol = value;
                    this.RaisePropertyChanged("IsPriceSortBySymbol");
                }
            }
        }
        /// <summary>
        /// These flags are set from inside the filter callbacks, so a notification can fire during
        /// any view Refresh and not only when an alert arrives.
        /// </summary>
        public bool TradeAlertReceived
        {
            get { return this._tradeAlertReceived; }
            set
            {
                if (this._tradeAlertReceived != value)
                {
                    this._tradeAlertReceived = value;
                    this.RaisePropertyChanged("TradeAlertReceived");
                }
            }
        }
        public bool PriceAlertReceived
        {
            get { return this._priceAlertReceived; }
            set
            {
                if (this._priceAlertReceived != value)
                {
                    this._priceAlertReceived = value;
                    this.RaisePropertyChanged("PriceAlertReceived");
                }
            }
        }
        public bool AccountAlertReceived
        {
            get { return this._accountAlertReceived; }
            set
            {
                if (this._accountAlertReceived != value)
                {
                    this._accountAlertReceived = value;
                    this.RaisePropertyChanged("AccountAlertReceived");
                }
            }
        }
        public bool EducationAlertReceived
        {
            get { return this._educationAlertReceived; }
            set
            {
                if (this._educationAlertReceived != value)
                {
                    this._educationAlertReceived = value;
                    this.RaisePropertyChanged("EducationAlertReceived");
                }
            }
        }
        public bool SystemAlertReceived
        {
            get { return this._systemAlertReceived; }
            set
            {
                if (this._systemAlertReceived != value)
                {
                    this._systemAlertReceived = value;
                    this.RaisePropertyChanged("SystemAlertReceived");
                }
            }
        }
        /// <summary>
        /// Assigned once per successful alert load. Bindings are notified here and again by the
        /// explicit RaisePropertyChanged that follows in OnAlertRequestComplete, after the source
        /// and filter are attached.
        /// </summary>
        public CollectionViewSource TradeAlerts
        {
            get { return this._tradeAlerts; }
            set
            {
                if (this._tradeAlerts != value)
                {
                    this._tradeAlerts = value;
                    this.RaisePropertyChanged("TradeAlerts");
                }
            }
        }
        public CollectionViewSource PriceAlerts
        {
            get { return this._priceAlerts; }
            set
            {
                if (this._priceAlerts != value)
                {
                    this._priceAlerts = value;
                    this.RaisePropertyChanged("PriceAlerts");
                }
            }
        }
        public CollectionViewSource AccountAlerts
        {
            get { return this._accountAlerts; }
            set
            {
                if (this._accountAlerts != value)
                {
                    this._accountAlerts = value;
                    this.RaisePropertyChanged("AccountAlerts");
                }
            }
        }
        public CollectionViewSource EducationAlerts
        {
            get { return this._educationAlerts; }
            set
            {
                if (this._educationAlerts != value)
                {
                    this._educationAlerts = value;
                    this.RaisePropertyChanged("EducationAlerts");
                }
            }
        }
        public CollectionViewSource SystemAlerts
        {
            get { return this._systemAlerts; }
            set
            {
                if (this._systemAlerts != value)
                {
                    this._systemAlerts = value;
                    this.RaisePropertyChanged("SystemAlerts");
                }
            }
        }
        /// <summary>
        /// The field and ToolContext.TabIndex are updated at once, so reads made right after the
        /// assignment see the new tab. The notification and the per-tab work are posted through
        /// UISync.Post and run later.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return this._selectedTabIndex;
            }
            set
            {
                if (this._selectedTabIndex != value)
                {
                    this._selectedTabIndex = value;

                    // Keeps the layout's tool context in step with the tab, and ActivatePane reads
                    // that same value from LocalContext[0].TabIndex to restore the tab.
                    this.ToolLayoutProperties.ToolContext.TabIndex = value;

                    // The lambda captures value and not the field. If the tab changes twice before
                    // the posted work runs, each posted call still handles the tab it was created
                    // for.
                    UISync.Post(() =>
                    {
                        this.RaisePropertyChanged("SelectedTabIndex");

                        // For each known tab the badge is cleared first, and then the tab's alerts
                        // are marked not new and the context is updated. Values outside 0 to 4
                        // only raise the notification.
                        switch (value)
                        {
                            case TradeTabId:
                                //Clear the tab messgae alert whenever user navigates into Message Center Trade Page.
                                this.TradeAlertReceived = false;
                                this.UpdateAlertCollection(AlertDisplayCategories.Trade);

                                break;
                            case PriceTabId:
                                //Clear the tab messgae alert whenever user navigates into Message Center Price Page.
                                this.PriceAlertReceived = false;
                                this.UpdateAlertCollection(AlertDisplayCategories.Price);

                                break;
                            case AccountTabId:
                                this.AccountAlertReceived = false;
                                this.UpdateAlertCollection(AlertDisplayCategories.Account);

                                break;
                            case EducationTabId:
                                this.EducationAlertReceived = false;
                                // The education tab passes Advice, so only Advice alerts are
                                // marked read here. Education alerts shown on this tab
                                // keep IsNew set.
                                this.UpdateAlertCollection(AlertDisplayCategories.Advice);

                                break;
                            case SystemTabId:
                                this.SystemAlertReceived = false;
                                this.UpdateAlertCollection(AlertDisplayCategories.System);

                                break;
                            default:
                                break;
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Restores the saved tab when the pane becomes active. It does nothing when LocalContext
        /// is null or empty, so the current tab stays selected.
        /// </summary>
        public override void ActivatePane()
        {
            if (this.LocalContext != null && this.LocalContext.Count > 0)
            {
                base.ContextViewModel.BaseContext["ContractName"] = this.LocalContext[0]["ContractName"];
                // Example: a saved TabIndex of 3 opens the education tab, while 7 or -1 falls back
                // to TradeTabId (0).
                if (this.LocalContext[0].TabIndex >= TradeTabId && this.LocalContext[0].TabIndex <= SystemTabId)
                {
                    this.SelectedTabIndex = this.LocalContext[0].TabIndex;
                }
                else
                {
                    this.SelectedTabIndex = TradeTabId;
                }
            }
        }
        /// <summary>
        /// Resets to the trade tab. If the trade tab is already selected, the setter sees no change
        /// and nothing is posted.
        /// </summary>
        public override void Deactivate()
        {
            this.SelectedTabIndex = TradeTabId;
        }
        /// <summary>
        /// Callback for the constructor's alert request. It stores the collection, gathers quote
        /// symbols, requests quotes and then builds all five tab views in a fixed order. Any
        /// exception is logged with its message only, so views that were not reached before the
        /// error stay null.
        /// </summary>
        private void OnAlertRequestComplete(Response<object, ResponseWrapper<ReadOnlyObservableCollection<Alert>>> response)
        {
            try
            {
                // A datasource warning is treated like success. Any other status leaves every view
                // and _alertsCollection unchanged.
                if (response.Result.Status == ResponseStatusCode.Success || response.Result.Status == ResponseStatusCode.WarningFromDatasource)
                {
                    this._alertsCollection = response.Result.Response;

                    //Build a list of symbols to query pricing data from the _alertsCollection.
                    foreach (Alert alert in this._alertsCollection)
                    {
                        // Each symbol is added once, and only for trade and price alerts. Account,
                        // education and system alerts never cause a quote request from here.
                        if (!this._symbolList.Contains(alert.QuoteSymbol))
                        {
                            if (alert.DisplayCategory == AlertDisplayCategories.Trade || alert.DisplayCategory == AlertDisplayCategories.Price)
                            {
                                this._symbolList.Add(alert.QuoteSymbol);
                            }
                        }
                    }

                    //Request quote for the filter list of symbols
                    base.RequestQuote();

                    #region Setup alert trade collection
                    //Set the source collection for the CollectionViewSource.
                    this.TradeAlerts = new CollectionViewSource();
                    // All five views share this one source, and each view's filter selects its own
                    // subset of it.
                    this.TradeAlerts.Source = this._alertsCollection;

                    //Add in the filtering logic.
                    this.TradeAlerts.Filter += new FilterEventHandler(OnTradeAlertsFilter);

                    //Set what the current displayed item would be.
                    this.TradeAlerts.View.MoveCurrentTo(null);

                    //Tell the UI that TradeAlerts had some changes.
                    this.RaisePropertyChanged("TradeAlerts");

                    // Passing false applies the loaded preference without saving it again. The
                    // sort method's Refresh also runs the filter for the first time.
                    this.SortTradeAlertCollection(this.IsTradeSortBySymbol.ToString(), false);

                    #endregion

                    #region Setup price alert collection
                    //Set the source collection for the CollectionViewSource.
                    this.PriceAlerts = new CollectionViewSource();
                    this.PriceAlerts.Source = this._alertsCollection;

                    //Add in the filtering logic.
                    this.PriceAlerts.Filter += new FilterEventHandler(OnPriceAlertsFilter);

                    //Set what the current displayed item would be.
                    this.PriceAlerts.View.MoveCurrentTo(null);

                    //Tell the UI that PriceAlerts had some changes.
                    this.RaisePropertyChanged("PriceAlerts");

                    // Same as the trade view: the saved price sort is applied and the filter runs
                    // through the Refresh in the sort method, with no preference save.
                    this.SortPriceAlertCollection(this.IsPriceSortBySymbol.ToString(), false);

                    #endregion

                    #region Setup account alert collection
                    //Set the source collection for the CollectionViewSource.
                    this.AccountAlerts = new CollectionViewSource();
                    // Account, education and system views always sort newest first, and no sort
                    // command or preference changes their order.
                    this.AccountAlerts.Source = this._alertsCollection;

                    // Sort descriptions are added before the filter is attached, and the filter is
                    // applied by the explicit Refresh at the end of this block.
                    this.AccountAlerts.SortDescriptions.Add(new SortDescription("PublisherTimeStamp", ListSortDirection.Descending));

                    //Add in the sorting and filtering logic.
                    this.AccountAlerts.Filter += new FilterEventHandler(OnAccountAlertsFilter);

                    //Set what the current displayed item would be.
                    this.AccountAlerts.View.MoveCurrentTo(null);

                    //Tell the UI that AccountAlerts had some changes.
                    this.RaisePropertyChanged("AccountAlerts");

                    //Callback to CollectionViewSource to start filter.
                    this.AccountAlerts.View.Refresh();

                    #endregion

                    #region Setup education alert collection
                    //Set the source collection for the CollectionViewSource.
                    this.EducationAlerts = new CollectionViewSource();
                    // Education view: its filter admits both Advice and Education alerts, so this
                    // tab mixes two display categories in one newest-first list.
                    this.EducationAlerts.Source = this._alertsCollection;

                    this.EducationAlerts.SortDescriptions.Add(new SortDescription("PublisherTimeStamp", ListSortDirection.Descending));

                    //Add in the sorting and filtering logic.
                    this.EducationAlerts.Filter += new FilterEventHandler(OnEducationAlertsFilter);

                    //Set what the current displayed item would be.
                    this.EducationAlerts.View.MoveCurrentTo(null);

                    //Tell the UI that EducationAlerts had some changes.
                    this.RaisePropertyChanged("EducationAlerts");

                    //Callback to CollectionViewSource to start filter.
                    this.EducationAlerts.View.Refresh();

                    #endregion

                    #region Setup system alert collection
                    //Set the source collection for the CollectionViewSource.
                    this.SystemAlerts = new CollectionViewSource();
                    // System view: built the same way as the account view, and it admits only
                    // alerts in the System display category.
                    this.SystemAlerts.Source = this._alertsCollection;

                    this.SystemAlerts.SortDescriptions.Add(new SortDescription("PublisherTimeStamp", ListSortDirection.Descending));

                    //Add in the sorting and filtering logic.
                    this.SystemAlerts.Filter += new FilterEventHandler(OnSystemAlertsFilter);

                    //Set what the current displayed item would be.
                    this.SystemAlerts.View.MoveCurrentTo(null);

                    //Tell the UI that SystemAlerts had some changes.
                    this.RaisePropertyChanged("SystemAlerts");

                    //Callback to CollectionViewSource to start filter.
                    this.SystemAlerts.View.Refresh();

                    #endregion
                }
            }
            catch (Exception exception)
            {
                // Only the message is logged, so the stack trace and exception type are not kept.
                Logger.Error(exception.Message);
            }
        }
        //Filter the trade alert.
        private void OnTradeAlertsFilter(Object sender, FilterEventArgs e)
        {
            // Called by the view for each source item on every Refresh and as the source changes.
            // Besides accepting or rejecting an item, it raises the trade badge, subscribes new
            // symbols to quotes and writes to the shared context.
            Alert alert = e.Item as Alert;
            e.Accepted = false;
            // Non-alerts, alerts outside the Trade category and alerts of message type "EXFI" are
            // rejected here, with Accepted already set to false.
            if (alert == null || alert.DisplayCategory != AlertDisplayCategories.Trade || "EXFI".Equals(alert.MessageType))
            {
                return;
            }

            if (alert != null)
            {
                // Any alert that reaches this line is a Trade alert, so this assignment sets
                // Accepted to true.
                e.Accepted = alert.DisplayCategory == AlertDisplayCategories.Trade;
            }

            if (alert.IsDiscrete)
            {
                e.Accepted = true;
            }

            if (!e.Accepted && alert.OrderAlertData.OrderStatus == AlertOrderStatus.Pending)
            {
                e.Accepted = true;
            }

            // Example: a new trade alert is filtered while the price tab (1) is selected, so
            // TradeAlertReceived becomes true. When the trade tab (0) is later opened, the flag is
            // cleared.
            if (e.Accepted && alert.IsNew && this.SelectedTabIndex != TradeTabId)
            {
                TradeAlertReceived = true;
            }

            // A symbol not yet in _symbolList is added and triggers a new quote request, so alerts
            // that arrive later still get quotes.
            if (e.Accepted)
            {
                //Adding quote subscription here.
                if (!this._symbolList.Contains(alert.QuoteSymbol))
                {
                    this._symbolList.Add(alert.QuoteSymbol);
                    this.RequestQuote();
                }

                QuoteItem quote = null;
                if (this.QuoteItemList != null)
                {
                    quote = this.QuoteItemList.Where((item) => item.Symbol.Equals(alert.QuoteSymbol)).FirstOrDefault();
                }

                // This runs for every accepted alert with a loaded quote, so after a pass the
                // context holds the symbol and type of the last such alert in source order.
                if (quote != null && quote.Quote != null && base.ContextViewModel != null)
                {
                    base.ContextViewModel.BaseContext.Symbol = quote.Symbol;

                    base.ContextViewModel.BaseContext["SecurityType"] = quote.Quote.Security.Type;
                }
            }
        }

        //Filter the price alert.
        private void OnPriceAlertsFilter(Object sender, FilterEventArgs e)
        {
            // Price view filter: accepts only Price-category alerts. Like the trade filter, it
            // raises the badge and subscribes to quotes for symbols not yet in _symbolList.
            Alert alert = e.Item as Alert;
            e.Accepted = false;
            if (alert != null)
            {
                e.Accepted = alert.DisplayCategory == AlertDisplayCategories.Price;
            }

            // The badge is raised only for alerts still marked IsNew while another tab is shown.
            // UpdateAlertCollection clears IsNew when the price tab opens, so later refreshes stop
            // raising it.
            if (e.Accepted && alert.IsNew && this.SelectedTabIndex != PriceTabId)
            {
                PriceAlertReceived = true;
            }

            if (e.Accepted)
            {
                //Adding quote subscription here.
                if (!this._symbolList.Contains(alert.QuoteSymbol))
                {
                    this._symbolList.Add(alert.QuoteSymbol);
                    this.RequestQuote();
                }

                QuoteItem quote = null;
                if (this.QuoteItemList != null)
                {
                    quote = this.QuoteItemList.Where((item) => item.Symbol.Equals(alert.QuoteSymbol)).FirstOrDefault();
                }

                // Same as the trade filter: each accepted alert with a quote overwrites the
                // context symbol and security type, so the last one filtered wins.
                if (quote != null && quote.Quote != null && base.ContextViewModel != null)
                {
                    base.ContextViewModel.BaseContext.Symbol = quote.Symbol;

                    base.ContextViewModel.BaseContext["SecurityType"] = quote.Quote.Security.Type;
                }
            }
        }

        //Filter the account alert.
        private void OnAccountAlertsFilter(Object sender, FilterEventArgs e)
        {
            // Account view filter: accepts Account-category alerts and only sets the account
            // badge. It makes no quote request and does not change the context.
            Alert alert = e.Item as Alert;
            e.Accepted = false;
            if (alert != null)
            {
                e.Accepted = alert.DisplayCategory == AlertDisplayCategories.Account;
            }

            if (e.Accepted && alert.IsNew && this.SelectedTabIndex != AccountTabId)
            {
                AccountAlertReceived = true;
            }
        }

        //Filter the education alert.
        private void OnEducationAlertsFilter(Object sender, FilterEventArgs e)
        {
            // Education view filter: decides which Advice and Education alerts appear, and raises
            // the education badge for new ones while another tab is shown.
            Alert alert = e.Item as Alert;
            e.Accepted = false;
            if (alert != null)
            {
                // Education alerts appear here unless their SystemFlag is
                // Alert.DisplayAlertDataOnly. Advice alerts appear regardless of that flag.
                e.Accepted = alert.DisplayCategory == AlertDisplayCategories.Advice
                    || (alert.DisplayCategory == AlertDisplayCategories.Education && alert.SystemFlag != Alert.DisplayAlertDataOnly);
            }

            // Education alerts that are still new can raise this badge again on a later Refresh,
            // because opening the tab clears IsNew only for Advice alerts.
            if (e.Accepted && alert.IsNew && this.SelectedTabIndex != EducationTabId)
            {
                EducationAlertReceived = true;
            }
        }

        //Filter the system alert.
        private void OnSystemAlertsFilter(Object sender, FilterEventArgs e)
        {
            // System view filter: accepts only System-category alerts and raises the system badge
            // for new ones while another tab is selected.
            Alert alert = e.Item as Alert;
            e.Accepted = false;
            if (alert != null)
            {
                e.Accepted = alert.DisplayCategory == AlertDisplayCategories.System;
            }

            if (e.Accepted && alert.IsNew && this.SelectedTabIndex != SystemTabId)
            {
                SystemAlertReceived = true;
            }
        }

        private void ApplyFilter()
        {
            if (this.TradeAlerts != null && this.TradeAlerts.View != null)
            {
                this.TradeAlerts.View.Refresh();
            }
        }

        /// <summary>
        /// Maps a price-alert message type to the label passed to the set-alert tool as
        /// ContextAction. The paired codes in each group share one label.
        /// </summary>
        private string GetPriceAlertTypeDescription(string messageType)
        {
            string description = string.Empty;

            switch (messageType)
            {
                case "TRPA":
                    description = "Price Movement";
                    break;
                case "TRPB":
                    description = "Price Movement";
                    break;
                case "TRRA":
                    description = "% Change Since Close";
                    break;
                case "TRRB":
                    description = "% Change Since Close";
                    break;
                case "TRMA20":
                case "TRMB20":
                case "TRMA50":
                case "TRMB50":
                case "TRMA200":
                case "TRMB200":
                    description = "Exponential Moving Average";
                    break;
                case "TR52WH":
                    description = "52 Wk Hi/Lo";
                    break;
                case "TR52WL":
                    description = "52 Wk Hi/Lo";
                    break;
                // Unlisted codes, including null, return the empty string set at the start of the
                // method.
                default:
                    break;
            }
            return description;
        }

        /// <summary>
        /// Called when a tab is opened. It clears IsNew on that category's alerts, then either
        /// re-applies the tab's selected alert to the context or, for tabs without a symbol, blanks
        /// the symbol and security type.
        /// </summary>
        private void UpdateAlertCollection(AlertDisplayCategories category)
        {
            // Alerts are marked only once OnAlertRequestComplete has set the collection. The
            // query is lazy, so it runs during the loop below.
            var newAlerts = this._alertsCollection == null
                ? Enumerable.Empty<Alert>()
                : this._alertsCollection.Where((a) => { return (a.DisplayCategory == category) && (a.IsNew == true); });

            // Only the IsNew flag of each alert changes, not the collection itself. The views are
            // not refreshed here, so their filters do not run again until something else refreshes
            // them.
            foreach (Alert alert in newAlerts)
            {
                alert.IsNew = false;
            }

            // The trade and price tabs restore the context from their own selected alert.
            // Switching tabs therefore brings back the alert chosen earlier on that tab, not one
            // from the tab that was just left.
            switch (category)
            {
                case AlertDisplayCategories.Trade:
                    this.SetSelectedAlertContext(this.SelectedTradeAlert);
                    break;
                case AlertDisplayCategories.Price:
                    this.SetSelectedAlertContext(this.SelectedPriceAlert);
                    break;
                case AlertDisplayCategories.Account:
                case AlertDisplayCategories.Advice:
                case AlertDisplayCategories.System:
                case AlertDisplayCategories.Education:
                    // These tabs do not use a symbol, so empty strings replace the symbol and
                    // security type left by a trade or price alert.
                    base.ContextViewModel.BaseContext.Symbol = string.Empty;
                    base.ContextViewModel.BaseContext["SecurityType"] = string.Empty;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes a selected trade or price alert into the shared context. A null alert, or one
        /// whose symbol has no loaded quote, leaves the context unchanged.
        /// </summary>
        private void SetSelectedAlertContext(Alert selectedAlert)
        {
            if (selectedAlert != null)
            {
                QuoteItem quote = this.QuoteItemList.FirstOrDefault((item) => item.Symbol.Equals(selectedAlert.QuoteSymbol));

                if (quote != null)
                {
                    base.ContextViewModel.BaseContext.AccountNumber = selectedAlert.AccountNumber;
                    base.ContextViewModel.BaseContext.Symbol = quote.Symbol;

                    if (quote.Quote != null)
                    {
                        // For options the call/put, expiry and strike are set. Otherwise all three
                        // keys are removed, so option details from an earlier selection do not
                        // stay with a non-option symbol.
                        if (quote.Quote.Security.Type == SecurityType.Option)
                        {
                            base.ContextViewModel.BaseContext["CallPut"] = quote.Quote.Security.CallPutIndicator;
                            base.ContextViewModel.BaseContext["MLOExpiration"] = quote.Quote.Security.OptionExpirationDate;
                            base.ContextViewModel.BaseContext["MLOStrike"] = quote.Quote.StrikePrice;
                        }
                        else
                        {
                            if (base.ContextViewModel.BaseContext.ContainsKey("CallPut"))
                            {
                                base.ContextViewModel.BaseContext.Remove("CallPut");
                            }

                            if (base.ContextViewModel.BaseContext.ContainsKey("MLOExpiration"))
                            {
                                base.ContextViewModel.BaseContext.Remove("MLOExpiration");
                            }

                            if (base.ContextViewModel.BaseContext.ContainsKey("MLOStrike"))
                            {
                                base.ContextViewModel.BaseContext.Remove("MLOStrike");
                            }
                        }

                        // Here the quote's security type is used as it is, without the Fund to
                        // Mutualfund step that SelectAlertCommand applies.
                        base.ContextViewModel.BaseContext["SecurityType"] = quote.Quote.Security.Type;
                    }
                }
            }
        }
    }
}
