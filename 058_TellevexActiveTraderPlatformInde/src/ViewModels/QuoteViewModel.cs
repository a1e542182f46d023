/*
 * Drives one quote tool window: it keeps a quote for the current symbol and a list of quote fields
 * that the user can show or hide. It loads headline news and, for equities and ADRs,
 * hard-to-borrow data, and it marks the symbol as an error when it cannot be quoted.
 * OnQuoteChanged is the hub: after the base class handles a new quote, it swaps in the field list
 * for the security type, updates the LiveVol data requirement and starts the news and
 * hard-to-borrow requests for that type. ActivatePane hooks the field and self PropertyChanged
 * handlers, and Deactivate unhooks them, ends the news subscription and drops the cached commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Collections;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.Kali.Common.Abstractions;
using IConfiguration = Tellevex.Kali.Common.Abstractions.IConfiguration;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// With the NonShared policy, MEF builds a new instance for each import of IQuoteViewModel, so
    /// each quote window has its own field subscriptions and news request.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof (IQuoteViewModel))]
    public class QuoteViewModel : BaseQuoteViewModel, IQuoteViewModel
    {
        /// <summary>
        /// SetMinimumToolWindowSize picks one of these heights from NumberOfVisibleColumns and
        /// keeps the current minimum width.
        /// </summary>
        private const double MinimumHeightInSingleColumnView = 95.0;
        private const double MinimumHeightInTwoColumnView = 83.0;
        private const double MinimumHeightInMultiColumnView = 63.0;

        private const double TopSymbolBoxPanelHeight = 25.0;
        private const double TopQuotePanelHeight = 70.0;
        private const double FieldHeight = 18.0;
        private const double ToolWidth = 264.0;
        private const double NewsFieldHeight = 52.0;
        private const double CollapseButtonHeight = 18.0;
        private const double BottomMargin = 10.0;
        private const double MinimizedHeightToFiveFields = 204.0;

        /// <summary>
        /// These texts are passed to SetError on DisplaySymbol. The error code is matched against
        /// Quote.Security.ErrorCode by exact string equality.
        /// </summary>
        private const string IntlErrorDescription = "Not international enabled";
        private const string ExchangeNotSupportedErrorCode = "-5001";
        private const string ExchangeNotSupportedErrorDescription = "Unknown symbol or exchange";
        private const string UnknownSymbolError = "Unknown symbol";
        /// <summary>
        /// The field list now shown, taken whole from the fields context for one security type. The
        /// QuoteFields setter moves the PropertyChanged subscriptions when it changes.
        /// </summary>
        private LiquidQuoteOrderedCollection _currentQuoteFields;
        private ICommand _hardToBorrowCommand;
        private ICommand _newsCommand;
        private ICommand _addFieldCommand;
        private ICommand _removeFieldCommand;
        private ICommand _prospectusCommand;
        private ICommand _openHelpCommand;
        private QuoteField _selectedField;
        private ReadOnlyObservableCollection<NewsHeadLine> _newsHeadlines;
        private NewsRequest _newsRequest;
        private IQuoteFieldsContext _quoteFieldsContext;
        /// <summary>
        /// Starts at 0, which SetMinimumToolWindowSize maps to the 95 minimum height.
        /// </summary>
        private int _numberOfVisibleColumns;

        /// <summary>
        /// MEF supplies every argument. The equity field list is loaded here so the view has fields
        /// to show before any quote arrives.
        /// </summary>
        [ImportingConstructor]
        public QuoteViewModel(INewsService newsService,
                              IConfiguration configuration,
                              ILog logger,
                              UserConfigurationModel userConfigurationModel,
                              SessionModel sessionModelData,
                              IOpenNewsStoryCommand openNewsStoryCommand,
                              IQuoteFieldsContext quoteFieldsContext)
        {
            IsReuseable = true;
            NewsService = newsService;
            Configuration = configuration;
            Logger = logger;
            UserConfigurationModel = userConfigurationModel;
            SessionModelData = sessionModelData;
            OpenNewsStoryCommand = openNewsStoryCommand;
            _quoteFieldsContext = quoteFieldsContext;

            QuoteFields = _quoteFieldsContext.QuoteFields[SecurityType.Equity];
            // ToolsInUseName is later passed to SetLiveVolDataRequired as the caller's identity.
            ToolsInUseName = "Quote";
        }

        private void EquityFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (QuoteFields != null)
            {
                QuoteFields.Refresh();
            }
        }

        #region Properties

        public INewsService NewsService { get; set; }
        public IConfiguration Configuration { get; set; }
        public ILog Logger { get; set; }
        public UserConfigurationModel UserConfigurationModel { get; set; }
        public SessionModel SessionModelData { get; set; }
        public LiquidQuoteOrderedCollection QuoteFields
        {
            get { return _currentQuoteFields; }

            // Handlers come off the old list before the new list is hooked, so a field found in
            // both lists, or left only in the old one, never keeps an extra handler. An empty or
            // null list hooks nothing. The four notifications are raised because FieldsToAdd,
            // CanAddFields and CanRemoveFields are all computed from this list.
            set
            {
                if (_currentQuoteFields != null && _currentQuoteFields.Count > 0)
                {
                    foreach (QuoteField @field in _currentQuoteFields)
                    {
                        if (@field != null)
                        {
                            @field.PropertyChanged -= OnQuoteFieldPropertyChanged;
                        }
                    }
                }

                _currentQuoteFields = value;

                if (_currentQuoteFields != null && _currentQuoteFields.Count > 0)
                {
                    foreach (QuoteField @field in _currentQuoteFields)
                    {
                        if (@field != null)
                        {
                            @field.PropertyChanged += OnQuoteFieldPropertyChanged;
                        }
                    }
                }
                RaisePropertyChanged("QuoteFields");
                RaisePropertyChanged("FieldsToAdd");
                RaisePropertyChanged("CanAddFields");
                RaisePropertyChanged("CanRemoveFields");
            }
        }

        /// <summary>
        /// True only when at least one visible field is a LiveVol field. With no list it is false.
        /// QuoteService is told this value to decide whether LiveVol data is needed for the symbol.
        /// </summary>
        public bool AreLiveVolFieldsVisible
        {
            get
            {
                return QuoteFields != null
                    ? QuoteFields.Any(@field => @field.IsVisible && @field.IsLiveVolField())
                    : false;
            }
        }

        /// <summary>
        /// Each read builds a new collection of the hidden fields, so the view only sees changes
        /// when a FieldsToAdd notification makes it read again.
        /// </summary>
        public ObservableCollection<QuoteField> FieldsToAdd
        {
            get
            {
                return new ObservableCollection<QuoteField>(QuoteFields.Where(x => !x.IsVisible));
            }
        }

        /// <summary>
        /// True when at least one field is hidden. FieldsToAdd is rebuilt on each of its two reads
        /// here.
        /// </summary>
        public bool CanAddFields
        {
            get { return FieldsToAdd != null && FieldsToAdd.Count != 0; }
        }

        /// <summary>
        /// Removal needs a visible selected field and at least one field still visible. For
        /// example, with 12 fields of which 12 are hidden, the counts are equal and this returns
        /// false.
        /// </summary>
        public bool CanRemoveFields
        {
            get { return (FieldsToAdd == null || FieldsToAdd.Count != QuoteFields.Count) && SelectedField != null && SelectedField.IsVisible; }
        }

        public QuoteField SelectedField
        {
            get { return _selectedField; }

            // The setter raises its notifications on every set, even for the same value, and also
            // refreshes CanRemoveFields, which depends on the selection.
            set
            {
                _selectedField = value;
                RaisePropertyChanged("SelectedField");
                RaisePropertyChanged("CanRemoveFields");
            }
        }

        /// <summary>
        /// Hidden only for a valid bond quote whose Yield is exactly 0. With no quote, an invalid
        /// quote or any other security type it stays visible.
        /// </summary>
        public bool Is30DayYieldVisible
        {
            get
            {
                return Quote == null || !Quote.IsValidQuote || Quote.Security.Type != SecurityType.Bond ||
                       Quote.Yield != 0;
            }
        }

        /// <summary>
        /// Floating is allowed only in sessions whose product is ActiveTrader.
        /// </summary>
        public bool CanFloat
        {
            get { return SessionModelData != null && SessionModelData.ProductId == ProductId.ActiveTrader; }
        }

        public ReadOnlyObservableCollection<NewsHeadLine> NewsHeadlines
        {
            get { return _newsHeadlines; }
            // Compares by reference, so assigning the same collection raises nothing.
            // LatestNewsHeadline is raised too because it is read from this collection.
            set
            {
                if (_newsHeadlines != value)
                {
                    _newsHeadlines = value;

                    RaisePropertyChanged("NewsHeadlines");
                    RaisePropertyChanged("LatestNewsHeadline");
                }
            }
        }

        /// <summary>
        /// Index 0 of the headlines is taken as the latest. It is null when there are no headlines.
        /// </summary>
        public NewsHeadLine LatestNewsHeadline
        {
            get
            {
                var headline = NewsHeadlines != null && NewsHeadlines.Count > 0
                                   ? NewsHeadlines[0]
                                   : null;
                if (headline != null)
                {
                    Console.Write("");
                }
                return headline;
            }
        }

        public ICommand HardToBorrowCommand
        {
            // Each command is created on first read and cached until Deactivate clears the field,
            // after which the next read builds a new one.
            get
            {
                return _hardToBorrowCommand ??
                       (_hardToBorrowCommand = new RelayCommand<object>(args => RequestForHTB()));
            }
        }

        public ICommand NewsCommand
        {
            get { return _newsCommand ?? (_newsCommand = new RelayCommand<object>(obj => { })); }
        }

        public ICommand ProspectusCommand
        {
            get { return _prospectusCommand ?? (_prospectusCommand = new RelayCommand<object>(obj => { OpenProspectusLink(); })); }
        }

        public ICommand AddFieldCommand
        {
            // The work is posted through UISync. It shows the field, then moves it to the selected
            // field's position, or to the end when nothing is selected, and refreshes the view.
            // Because the field's PropertyChanged is hooked, setting IsVisible also runs
            // OnQuoteFieldPropertyChanged, which saves the quote preference.
            get
            {
                return _addFieldCommand ??
                       (_addFieldCommand = new RelayCommand<QuoteField>(@field =>
                       {
                           UISync.Post(delegate
                                           {
                                               @field.IsVisible = true;
                                               if (SelectedField != null)
                                               {
                                                   QuoteFields.MoveItem(@field.Position, SelectedField.Position);
                                               }
                                               else
                                               {
                                                   QuoteFields.MoveItemToEnd(@field);
                                               }

                                               QuoteFields.Refresh();

                                               RaisePropertyChanged("FieldsToAdd");
                                               RaisePropertyChanged("CanAddFields");
                                           });
                       }));
            }
        }

        public ICommand RemoveFieldCommand
        {
            // Runs at once, unlike the add command. It hides the selected field and then clears
            // the selection. The SelectedField setter raises CanRemoveFields, so removal is
            // disabled until a new field is selected.
            get
            {
                return _removeFieldCommand ??
                       (_removeFieldCommand = new RelayCommand<object>(obj =>
                                                                           {
                                                                               if (SelectedField != null)
                                                                               {
                                                                                   SelectedField.IsVisible = false;
                                                                                   QuoteFields.Refresh();
                                                                                   RaisePropertyChanged("FieldsToAdd");
                                                                                   RaisePropertyChanged("CanAddFields");
                                                                                   SelectedField = null;
                                                                               }
                                                                           }));
            }
        }

        public IOpenNewsStoryCommand OpenNewsStoryCommand { get; set; }

        public ICommand OpenHelpCommand
        {
            get
            {
                // The string argument is ignored. Help always opens through the context's browser
                // command with the "HelpQuote" key.
                return _openHelpCommand ?? (_openHelpCommand = new RelayCommand<String>(o =>
                {
                    ContextViewModel.LaunchBrowserCommand.Execute("HelpQuote");
                }));
            }
        }

        public int NumberOfVisibleColumns
        {
            get { return _numberOfVisibleColumns; }
            // Only a real change resizes. Setting 0 before any other value does nothing because
            // the field already holds 0.
            set
            {
                if (_numberOfVisibleColumns != value)
                {
                    _numberOfVisibleColumns = value;
                    SetMinimumToolWindowSize();
                    RaisePropertyChanged("NumberOfVisibleColumns");
                }
            }
        }

        /// <summary>
        /// Bid/ask seeding is turned off for symbols that IsInternationalSymbol accepts.
        /// </summary>
        public override bool SeedBidAsk
        {
            get
            {
                return !IsInternationalSymbol(DisplaySymbol);
            }
        }

        /// <summary>
        /// The service is resolved on the first Value read in RequestForHTB, not when this object
        /// is built.
        /// </summary>
        [Import]
        public Lazy<IHardToBorrowService> HardToBorrowService { get; set; }

        /// <summary>
        /// False only when a valid quote carries hard-to-borrow data with a shortable quantity
        /// above zero. A quantity of 500 gives false. A quantity of 0, a missing record or no valid
        /// quote gives true.
        /// </summary>
        public bool IsCallDratefen
        {
            get
            {
                return Quote == null || !Quote.IsValidQuote ||
                        Quote.Security == null || Quote.Security.HardToBorrow == null ||
                        !(Quote.Security.HardToBorrow.ShortableShareQuantity > 0);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Hooked in ActivatePane. For a new symbol it pushes the symbol to GlobalContext when the
        /// tool is linked, so linked tools follow. It drops the news when the symbol is empty, or
        /// when a quote exists and is invalid.
        /// </summary>
        private void OnQuoteViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DisplaySymbol"))
            {
                if (ToolLayoutProperties.IsLinked)
                {
                    GlobalContext.Symbol = DisplaySymbol;
                }
                if (String.IsNullOrEmpty(DisplaySymbol) || (!String.IsNullOrEmpty(DisplaySymbol) && Quote != null && !Quote.IsValidQuote))
                {
                    UnsubscribeNews();
                }

                RaisePropertyChanged("IsCallDratefen");
            }
        }

        private void OnQuoteFieldsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs for any property change on any field in the current list and saves the quote
        /// preference each time. The LiveVol requirement is recomputed only when the visibility of
        /// a LiveVol field changes.
        /// </summary>
        private void OnQuoteFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("QuoteFields");
            RaisePropertyChanged("FieldsToAdd");
            RaisePropertyChanged("CanAddFields");
            RaisePropertyChanged("CanRemoveFields");
            QuotePreference.UpdatePreference(PreferenceType.Quote);
            if (e.PropertyName == "IsVisible" && ((QuoteField)sender).IsLiveVolField())
            {
                QuoteService.SetLiveVolDataRequired(ToolsInUseName, DisplaySymbol, AreLiveVolFieldsVisible);
            }
        }

        /// <summary>
        /// Sends the browser command a context with the "FTS" id type and the current DisplaySymbol
        /// as the id, aimed at the ProspectusLink endpoint.
        /// </summary>
        private void OpenProspectusLink()
        {
            Context newContext = new Context();
            newContext["SecurityIdType"] = "FTS";
            newContext["SecurityId"] = DisplaySymbol;
            newContext["endpoint"] = "ProspectusLink";
            ContextViewModel.LaunchBrowserWithContext.Execute(newContext);
        }

        private void RequestNews()
        {
            // The old subscription is dropped first, so each view model holds at most one news
            // request.
            UnsubscribeNews();
            if (Quote != null)
            {
                DateRange dateRange = new DateRange();
                dateRange.SetPastXDays(0);

                // Each request gets a new GUID as its SearchKey. The same request object is kept
                // in _newsRequest so UnsubscribeNews can cancel exactly this one.
                _newsRequest = new NewsRequest()
                                   {
                                       SymbolList = new List<string>() { Quote.FpsSymbol },
                                       SearchType = NewsBandType.Headline,
                                       SearchKey = Guid.NewGuid().ToString(),
                                       DateRange = dateRange,
                                       IsForceUpdate = true,
                                       SubscribeType = SubscribeType.DataAndNotification,
                                       NewsTypes = null,
                                       PriorityType = PriorityType.Direct,
                                       NewsHeadLineCountSource = HeadLineCountSource.Cfg
                                   };

                NewsService.Subscribe(new Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>>(_newsRequest,
                response =>
                {
                    // The callback replaces the headlines and then hooks the new collection, so
                    // LatestNewsHeadline is raised again as stories are added.
                    NewsHeadlines = response.Result.Response;
                    ((INotifyCollectionChanged)NewsHeadlines).CollectionChanged += OnNewsHeadlinesCollectionChanged;
                }));
            }
        }

        // Recalculate latest headline
        void OnNewsHeadlinesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("LatestNewsHeadline");
        }

        private void UnsubscribeNews()
        {
            // The collection handler is removed before the reference is cleared, while the
            // collection can still be reached. Both steps are null-guarded, so a second call does
            // nothing.
            if (NewsHeadlines != null)
            {
                ((INotifyCollectionChanged)NewsHeadlines).CollectionChanged -= OnNewsHeadlinesCollectionChanged;
                NewsHeadlines = null;
            }

            if (_newsRequest != null)
            {
                // The stored request is wrapped again for Unsubscribe, and the field is cleared so
                // it is not cancelled twice.
                NewsService.Unsubscribe(new Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>>(_newsRequest));
                _newsRequest = null;
            }
        }

        #endregion

        public override void RequestQuote()
        {
            // An international symbol without multi-currency entitlement gets the error and the
            // equity field list, and the base request is skipped. Blank symbols go straight to the
            // base request.
            if (!string.IsNullOrWhiteSpace(DisplaySymbol) && IsInternationalSymbol(DisplaySymbol) && !UserConfigurationModel.IsMultiCurrencyEntitled)
            {
                SetError("DisplaySymbol", IntlErrorDescription);
                QuoteFields = _quoteFieldsContext.QuoteFields[SecurityType.Equity];
                return;
            }

            base.RequestQuote();
        }

        protected override void OnQuoteChanged()
        {
            base.OnQuoteChanged();

            // Nothing runs until a quote is present.
            if (QuoteItem != null && QuoteItem.Quote != null)
            {
                RaisePropertyChanged("Is30DayYieldVisible");

                // An invalid symbol keeps whatever field list was shown. Any other type loads its
                // own list from the context.
                if (QuoteItem.Quote.Security.Type != SecurityType.InvalidSymbol)
                {
                    QuoteFields = _quoteFieldsContext.QuoteFields[QuoteItem.Quote.Security.Type];
                    QuoteFields.Refresh();
                }

                // Called after the list swap so AreLiveVolFieldsVisible reflects the fields for
                // the new type.
                QuoteService.SetLiveVolDataRequired(ToolsInUseName, DisplaySymbol, AreLiveVolFieldsVisible);

                // Equities and ADRs load news, plus hard-to-borrow data when the security already
                // has a hard-to-borrow record. ETFs and bonds load news only. Invalid symbols get
                // one of two error texts. Other types get nothing here.
                switch (QuoteItem.Quote.Security.Type)
                {
                    case SecurityType.Equity:
                    case SecurityType.ADR:
                        RequestNews();
                        if (QuoteItem.Quote.Security.HardToBorrow != null)
                        {
                            RequestForHTB();
                        }
                        break;
                    case SecurityType.ETF:
                        RequestNews();
                        break;
                    case SecurityType.Bond:
                        RequestNews();
                        break;
                    case SecurityType.InvalidSymbol:
                        if (!string.IsNullOrWhiteSpace(Quote.Security.ErrorCode) && Quote.Security.ErrorCode.Equals(ExchangeNotSupportedErrorCode))
                        {
                            SetError("DisplaySymbol", ExchangeNotSupportedErrorDescription);
                        }
                        else
                        {
                            SetError("DisplaySymbol", UnknownSymbolError);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The width is kept and only the height changes. For example, 1 column gives 83, 3 columns
        /// give 63, and 0 or a negative count gives 95.
        /// </summary>
        private void SetMinimumToolWindowSize()
        {
            if (NumberOfVisibleColumns == 1)
            {
                ToolLayoutProperties.MinimumSize = new Size(ToolLayoutProperties.MinimumSize.Width, MinimumHeightInTwoColumnView);
            }
            else if (NumberOfVisibleColumns >= 2)
            {
                ToolLayoutProperties.MinimumSize = new Size(ToolLayoutProperties.MinimumSize.Width, MinimumHeightInMultiColumnView);
            }
            else
            {
                ToolLayoutProperties.MinimumSize = new Size(ToolLayoutProperties.MinimumSize.Width, MinimumHeightInSingleColumnView);
            }
        }

        protected void RequestForHTB()
        {
            // The request uses the first account only. With no accounts, or no quote or symbol,
            // nothing is sent and IsCallDratefen stays as it was.
            if (ContextViewModel.Accounts.Count > 0 && Quote != null
                && !string.IsNullOrEmpty(Quote.FpsSymbol))
            {
                Request<HardToBorrowRequest, ResponseWrapper<HardToBorrowResponse>> request = new Request<HardToBorrowRequest, ResponseWrapper<HardToBorrowResponse>>( new HardToBorrowRequest(ContextViewModel.Accounts[0].Number, Quote.FpsSymbol),
                    response =>
                    {
                        // The reply is applied only if it is for the symbol still shown. A late
                        // reply for an earlier symbol fails the FpsSymbol check and is dropped.
                        if (response != null && response.Result != null)
                        {
                            HardToBorrowResponse htb = response.Result.Response;

                            if (htb != null && Quote != null && !string.IsNullOrEmpty(Quote.FpsSymbol) && Quote.FpsSymbol.Equals(htb.Symbol)
                                && Quote.Security != null)
                            {
                                // A missing record is created and an existing one is updated in
                                // place. A null quantity or rate becomes 0, so a null
                                // QuantityAvailable makes IsCallDratefen true.
                                if (Quote.Security.HardToBorrow == null)
                                {
                                    Quote.Security.HardToBorrow = new HardToBorrow()
                                    {
                                        ShortableShareQuantity = htb.QuantityAvailable == null ? 0 : (long)htb.QuantityAvailable,
                                        EstAnnualInterestRate = htb.InterestRate == null ? 0 : (double)htb.InterestRate
                                    };
                                }
                                else
                                {
                                    Quote.Security.HardToBorrow.ShortableShareQuantity = htb.QuantityAvailable == null ? 0 : (long)htb.QuantityAvailable;
                                    Quote.Security.HardToBorrow.EstAnnualInterestRate = htb.InterestRate == null ? 0 : (double)htb.InterestRate;
                                }

                                RaisePropertyChanged("IsCallDratefen");
                            }
                        }
                    });

                // The first call here creates the lazily imported service.
                request.Invoke(HardToBorrowService.Value);
            }
        }

        #region IToolPane Interface

        /// <summary>
        /// Removing before adding leaves exactly one handler on each field and on this object,
        /// however many times the pane is activated. After the base activation, the four field
        /// notifications make the view read the lists again.
        /// </summary>
        public override void ActivatePane()
        {
            if (QuoteFields != null)
            {
                foreach (QuoteField field in QuoteFields)
                {
                    if (field != null)
                    {
                        field.PropertyChanged -= OnQuoteFieldPropertyChanged;
                        field.PropertyChanged += OnQuoteFieldPropertyChanged;
                    }
                }
            }
            PropertyChanged -= OnQuoteViewModelPropertyChanged;
            PropertyChanged += OnQuoteViewModelPropertyChanged;

            base.ActivatePane();

            RaisePropertyChanged("QuoteFields");
            RaisePropertyChanged("FieldsToAdd");
            RaisePropertyChanged("CanAddFields");
            RaisePropertyChanged("CanRemoveFields");
        }

        /// <summary>
        /// Undoes ActivatePane's hooks, ends the news subscription and disposes the news story
        /// command. The cached commands are cleared so their getters build new ones if the pane is
        /// used again.
        /// </summary>
        public override void Deactivate()
        {
            if (QuoteFields != null)
            {
                foreach (QuoteField field in QuoteFields)
                {
                    if (field != null)
                    {
                        field.PropertyChanged -= OnQuoteFieldPropertyChanged;
                    }
                }
            }
            PropertyChanged -= OnQuoteViewModelPropertyChanged;

            UnsubscribeNews();

            if (OpenNewsStoryCommand != null)
            {
                OpenNewsStoryCommand.Dispose();
            }
            //Release Commands
            _newsCommand = null;
            _addFieldCommand = null;
            _removeFieldCommand = null;
            _prospectusCommand = null;
            _openHelpCommand = null;
            _hardToBorrowCommand = null;

            base.Deactivate();
        }

        public override void OnToolLayoutPropertiesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnToolLayoutPropertiesPropertyChanged(sender, e);

            if (IsActivated)
            {
                if (e.PropertyName.Equals("ToolSize"))
                {
                }
            }
        }

        #endregion
    }
}
