/*
 * Manages the symbol and quote state for one quote tool pane. A new symbol typed into
 * DisplaySymbol, or taken from a linked global context or a saved local context, is upper-cased
 * and checked against symbol patterns. A valid symbol opens a streaming subscription through
 * QuoteService. The response replaces QuoteItemList, whose first item feeds OnQuoteChanged, and
 * that method writes symbol, security and option details into ContextViewModel.BaseContext for
 * other tools. ActivatePane hooks the event handlers and Deactivate undoes them in a fixed order,
 * and the recently used symbols list is shared through IQuotePreference.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Input;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

using Tellevex.Kali.Common;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public abstract class BaseQuoteViewModel : ValidatingObservableObject, IViewModel, IActivate
    {
		/// <summary>
		/// Starts in streaming mode at Normal conflation, with explicit validation. Assigning
		/// ToolLayoutProperties through its setter already attaches the focus and link handler.
		/// DisplaySymbol is still null here, so the initial ToolSymbolsList is just the non-blank
		/// used symbols.
		/// </summary>
		public BaseQuoteViewModel()
		{
			ToolLayoutProperties = new ToolProperties();
			ToolLayoutProperties.ToolContext = new Context();
            _quotePreference = ClassFactory.CreateInstance<IQuotePreference>();

            GlobalContext = ClassFactory.CreateInstance<Context>();
            QuoteService = ClassFactory.CreateInstance<IQuoteService>();

            ContextViewModel = ClassFactory.CreateInstance<IContextViewModel>();
			UseExplicitValidation = true;

            ConflationLevel = ConflationLevel.Normal;

			IsStreaming = true;
			_symbolList = new System.Collections.Generic.List<string> { };

			// Hooks the shared used-symbols list so that other panes adding symbols refresh this
			// pane's drop-down. The handler only acts once the pane is activated.
			if (_quotePreference != null)
			{
				if (_quotePreference.UsedSymbolsList != null)
				{
					_quotePreference.UsedSymbolsList.CollectionChanged += new NotifyCollectionChangedEventHandler(OnUsedSymbolsListCollectionChanged);
					UpdateToolSymbolList();
				}
			}
		}

        public IQuoteService QuoteService { get; set; }
        public IContextViewModel ContextViewModel { get; set; }

        /// <summary>
        /// Only set in the constructor from ClassFactory. SubscribeGlobalContextChanges follows the
        /// Symbol changes of this object while the tool is linked.
        /// </summary>
        public Context GlobalContext 
        {
            get
            {
                return _globalContext;
            }
            private set
            {
                if (_globalContext != value)
                {
                    _globalContext = value;
                    RaisePropertyChanged("GlobalContext");
                }
            }
        }

        public ICommand GoCommand
        {
            get
            {
                // Created lazily and cached. Running the command routes its parameter through the
                // DisplaySymbol setter, which validates it and starts streaming.
                return (_goCommand ?? (_goCommand = new RelayCommand<string>((symbol) => { DisplaySymbol = symbol; })));
            }
        }

        public virtual ICommand LaunchTradeFromBidCommand
        {
            get
            {
                return (_launchTradeFromBidCommand ?? (_launchTradeFromBidCommand = new RelayCommand<object>((obj) => LaunchTradeFromBid())));
            }
        }

        public virtual ICommand LaunchTradeFromAskCommand
        {
            get
            {
                return (_launchTradeFromAskCommand ?? (_launchTradeFromAskCommand = new RelayCommand<object>((obj) => LaunchTradeFromAsk())));
            }
        }

        public ICommand ClearContextCommand
        {
            get
            {
                // Undoes the order fields that LaunchTrade writes (order type, limit price and
                // action). Symbol and SecurityType are left in the context.
                return (_clearContextCommand ?? (_clearContextCommand = new RelayCommand<object>((obj) =>
                {
                    ContextViewModel.BaseContext.OrderType = string.Empty;
                    if (ContextViewModel.BaseContext.ContainsKey("LimitPrice"))
                        ContextViewModel.BaseContext.Remove("LimitPrice");

                    if (ContextViewModel.BaseContext.ContainsKey("ContextAction"))
                        ContextViewModel.BaseContext.Remove("ContextAction");
                })));
            }
        }
        private ICommand _goCommand;
        private ICommand _launchTradeFromBidCommand;
        private ICommand _launchTradeFromAskCommand;
        private ICommand _clearContextCommand;
        private Context _globalContext;
		private IQuotePreference _quotePreference;
		private bool _isBusy;
		private bool _isDeactivating;
		/// <summary>
		/// Set from IsStreaming when a subscription response arrives and cleared by StopStreaming.
		/// It makes Unsubscribe happen only after a streaming subscription has actually answered.
		/// </summary>
		private bool _mustUnsubscribe;
		private List<QuoteItem> _quoteItemList;

		#region Public Methods
		/// <summary>
        /// Forces a quote request
        /// </summary>
        public virtual void RequestQuote()
        {
			// Hides the full context menu until a response with a valid quote turns it back on in
			// QuoteItemList or OnQuoteChanged.
			ShowCompleteContextMenu = false;
			StartStreaming();
        }
        #endregion

        #region Symbol Properties

        public virtual string DisplaySymbol
        {
			get
			{
				// The current symbol is always element 0 of _symbolList. An empty list reads as
				// null, but after a blank assignment the element is an empty string.
				return _symbolList.Count <= 0 ? null : _symbolList[0];
			}
            set
            {
				// With no symbol stored yet, a blank value is ignored entirely. A non-blank value
				// is stored upper-cased, then either flagged with an error or subscribed and added
				// to the recently used list.
				if (_symbolList.Count == 0)
				{
					if(!String.IsNullOrWhiteSpace(value))
					{
						ChangeSymbol(value);

						// Error text goes to both the "DisplaySymbol" and "Symbol" keys, so views
						// bound to either name show it. Currency-like input such as "EUR=" gets
						// the currencies message instead of the unknown-symbol one.
						if (IsInvalidSymbol(value))
						{
							if (IsCurrency(value))
							{
								SetError("DisplaySymbol", CurrenciesError);
								SetError("Symbol", CurrenciesError);
							}
							else
							{
								SetError("DisplaySymbol", UnknownSymbolError);
								SetError("Symbol", UnknownSymbolError);
							}
						}
						else
						{
							ClearError("DisplaySymbol");
							ClearError("Symbol");

							RequestQuote();
							UpdateSymbolList();
						}

						RaisePropertyChanged("Symbol");
						RaisePropertyChanged("DisplaySymbol");
						RaisePropertyChanged("SeedBidAsk");
						return;
					}
				}
				else
				{
					// The stored symbol is already upper-case, so comparing with value.ToUpper()
					// treats "ibm" and "IBM" as the same. Only a blank or genuinely different
					// value clears errors and stops the current stream.
					if(string.IsNullOrWhiteSpace(value) || _symbolList[0] != value.ToUpper())
					{
						ClearError("DisplaySymbol");
						ClearError("Symbol");

						StopStreaming();
					}

					// A blank value is stored as-is (ChangeSymbol does not upper-case it), and
					// PreviousSymbol keeps the old one. No quote is requested for it.
					if(string.IsNullOrWhiteSpace(value))
					{
						if(_symbolList[0] != value)
						{
							PreviousSymbol = _symbolList[0];

							ChangeSymbol(value);

							RaisePropertyChanged("DisplaySymbol");
							RaisePropertyChanged("Symbol");
						}
					}
					else if (string.IsNullOrWhiteSpace(_symbolList[0]) || !_symbolList[0].Equals(value, StringComparison.OrdinalIgnoreCase))
					{
						PreviousSymbol = _symbolList[0];

						ChangeSymbol(value);

						if (IsInvalidSymbol(value))
						{
							if (IsCurrency(value))
							{
								SetError("DisplaySymbol", CurrenciesError);
								SetError("Symbol", CurrenciesError);
							}
							else
							{
								SetError("DisplaySymbol", UnknownSymbolError);
								SetError("Symbol", UnknownSymbolError);
							}
						}
						else
						{
							RequestQuote();
							UpdateSymbolList();
						}

						RaisePropertyChanged("DisplaySymbol");
						RaisePropertyChanged("Symbol");
						RaisePropertyChanged("SeedBidAsk");
					}
				}
            }
		}

        /// <summary>
        /// Keeps _symbolList at a single element. The first call adds it and later calls overwrite
        /// index 0, so the QuoteRequest sharing this list sees the new symbol.
        /// </summary>
        protected void ChangeSymbol(string value)
        {
            string tmpSymbol = value;
            if (!String.IsNullOrWhiteSpace(value))
                tmpSymbol = value.ToUpper();

            if (_symbolList.Count == 0)
                _symbolList.Add(tmpSymbol);
            else
                _symbolList[0] = tmpSymbol;
        }
        #endregion


		/// <summary>
		/// Always false here. The setter still raises its change on every symbol change so that
		/// overrides can recompute it.
		/// </summary>
		public virtual bool SeedBidAsk
		{
			get
			{
				return false;
			}
		}

        public ConflationLevel ConflationLevel { get; set; }
        public bool IsStreaming { get; set; }

        public QuoteItem QuoteItem
        {
			get
			{
				// Only the first item of the response is treated as this pane's quote, and null or
				// empty lists yield null.
				return (QuoteItemList != null && QuoteItemList.Count > 0 ? QuoteItemList[0] : null);
			}
        }

		public List<QuoteItem> QuoteItemList
		{
			get
			{
				return _quoteItemList;
			}
			// The PropertyChanged handler moves from the old first item to the new one, so only
			// one item is watched at a time. OnQuoteChanged then runs even when the new list is
			// null, which clears the context symbol.
			private set
			{
				if (_quoteItemList != null && _quoteItemList.Count > 0)
					_quoteItemList[0].PropertyChanged -= new PropertyChangedEventHandler(OnBaseQuotePropertyChanged);

				_quoteItemList = value;

				if (_quoteItemList != null && _quoteItemList.Count > 0)
				{
					if(QuoteItem.Quote != null && Quote.IsValidQuote)
						ShowCompleteContextMenu = true;

					_quoteItemList[0].PropertyChanged += new PropertyChangedEventHandler(OnBaseQuotePropertyChanged);
				}

				OnQuoteChanged();

				RaisePropertyChanged("QuoteItemList");
			}
		}


        /// <summary>
        /// QuotePreference
        /// </summary>
        public IQuotePreference QuotePreference
        {
            get
            {
                return _quotePreference;
            }
            set
            {
				_quotePreference = value;
                RaisePropertyChanged("QuotePreference");
            }
        }

        /// <summary>
        /// A "Quote" change on the watched item reruns the full context update. A "Symbol" change
        /// only re-copies the pane's DisplaySymbol, not the item's own value.
        /// </summary>
        protected virtual void OnBaseQuotePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Quote"))
            {
                OnQuoteChanged();
            }

            if (e.PropertyName.Equals("Symbol"))
            {
                ContextViewModel.BaseContext.Symbol = DisplaySymbol;
            }
        }

        /// <summary>
        /// Quote
        /// </summary>
        public Quote Quote
        {
            get
            {
                 return (QuoteItem == null ? null : QuoteItem.Quote);
            }
        }

		public ObservableCollection<string> ToolSymbolsList
		{
			get
			{
				return this._toolSymbolsList;
			}
			set
			{
				this._toolSymbolsList = value;
				RaisePropertyChanged("ToolSymbolsList");
			}
		}
		private ObservableCollection<string> _toolSymbolsList;

        //Errors
        public static string UnknownSymbolError = "Unknown symbol";
        public static string CurrenciesError = "Currencies not supported";

		private string _displaySymbol = string.Empty;
		private string _toolsInUseName = string.Empty;
        /// <summary>
        /// Holds at most one element, the current symbol. The same list object is passed as
        /// SymbolList in subscribe and unsubscribe requests.
        /// </summary>
        protected List<string> _symbolList;

		public static bool IsCurrency(string symbol)
		{
			// Letters followed by "=" and optional trailing whitespace. For example "EUR="
			// matches, while "EUR" and "EUR=X" do not.
			return(!string.IsNullOrEmpty(symbol) && Regex.Match(symbol, @"^[a-zA-Z]+=\s*$").Success);
		}
		
		public static bool IsInternationalSymbol(string symbol)
		{
			// An optional leading "-" or ".", a word part, a colon and an alphanumeric part, as in
			// "ABC:XY".
			return(!string.IsNullOrEmpty(symbol) && Regex.Match(symbol, @"^[-.]?[0-9a-zA-Z_]+:[0-9a-zA-Z]+\s*$").Success);
		}

		public static bool IsIndex(string symbol)
		{
			bool isValid = false;
			// A single leading dot followed only by letters, as in ".ABC". Digits or trailing
			// spaces make it fail.
			if (!string.IsNullOrEmpty(symbol))
				isValid = Regex.Match(symbol, @"^[.][a-zA-Z]+$").Success;

			return(isValid);
		}
	
		public static bool IsOption(string symbol)
		{
			// A leading hyphen followed by dots, digits and letters, with optional trailing
			// whitespace.
			return(!string.IsNullOrEmpty(symbol) && Regex.Match(symbol, @"^-[.0-9a-zA-Z]+\s*$").Success);
		}

		public static string GetUnderlyingFromOption(string option)
		{
			// Values of 7 characters or fewer come back unchanged. Longer ones keep only the
			// letters among characters 1 to 6: "-AB1234X" gives Substring(1,6) "AB1234", and then
			// "AB".
			if(!string.IsNullOrEmpty(option) && option.Length > 7)
				option = Regex.Replace(option.Substring(1,6), "[^a-zA-Z]", string.Empty);
	
			return(option);
		}

		public static string GetUnderlyingIfExchangeSpecific(string symbol)
		{
			// Indexes are skipped so that ".ABC" keeps its dot. A dot at position 0 is likewise
			// ignored because index must be greater than 0.
			if(!string.IsNullOrWhiteSpace(symbol) && !IsIndex(symbol))
			{
	
				int index = symbol.IndexOf(".");
				if(index > 0)
				{
					string remainder = symbol.Substring(index + 1);
					int exchangeCode = 0;
					int.TryParse(remainder, out exchangeCode);
	
					// A numeric suffix other than zero keeps the full symbol ("ABC.5" stays). A
					// non-numeric suffix fails TryParse and leaves 0, so "ABC.N" is cut to "ABC",
					// as is "ABC.0".
					symbol = (exchangeCode == 0 ? symbol.Substring(0, index) : symbol);
				}
			}
			return(symbol);
		}

        public bool WindowFocused
        {
            get
            {
                // True unless the tool is in the background. OnToolLayoutPropertiesPropertyChanged
                // raises it when FocusState changes.
                return ToolLayoutProperties.FocusState != ToolFocusState.Background;
            }
        }

		private bool _showCompleteContextMenu;
		public bool ShowCompleteContextMenu
		{
			get
			{
				return _showCompleteContextMenu;
			}
			set
			{
				if (_showCompleteContextMenu != value)
				{
					_showCompleteContextMenu = value;
					RaisePropertyChanged("ShowCompleteContextMenu");
				}
			}
		}



    #region IActivate

        public bool IsActivated
        {
            get;
			protected set;
        }

        protected string PreviousSymbol 
        { 
            get; set;
        }

        protected virtual void OnQuoteChanged()
		{
			// Deactivate sets IsDeactivating before StopStreaming, so the null QuoteItemList
			// assigned during teardown does not rewrite the shared context.
			if (IsDeactivating)
				return;

			if (Quote != null)
			{
				ContextViewModel.BaseContext.Symbol = DisplaySymbol;
				ContextViewModel.BaseContext["UnderlyingSymbol"] = QuoteItem.Quote.UnderlyingSymbol;

				// Option quotes add call/put, strike, expiration and option type keys. These keys
				// are not removed when a later non-option quote arrives.
				if (SecurityType.Option == QuoteItem.Quote.Security.Type)
				{
					ContextViewModel.BaseContext["CallPut"] = QuoteItem.Quote.Security.CallPutIndicator;
					ContextViewModel.BaseContext["MLOStrike"] = QuoteItem.Quote.StrikePrice;
					ContextViewModel.BaseContext["MLOExpiration"] = QuoteItem.Quote.ExpirationDate;
					ContextViewModel.BaseContext["OptionType"] = QuoteItem.Quote.OptionType;
				}

				if (Quote.IsValidQuote)
				{
					ShowCompleteContextMenu = true;
					ToolLayoutProperties.ToolContext.Symbol = Quote.Security.Symbol;
					ContextViewModel.BaseContext["IsETF"] = Quote.Security.IsETF;
					ContextViewModel.BaseContext["SecurityType"] = Quote.Security.Type;
					// CUSIP is published only for funds and notes and removed otherwise, so a
					// stale value from an earlier security is not left behind.
					if (Quote.Security.Type == SecurityType.Fund || Quote.Security.Type == SecurityType.Note)
						ContextViewModel.BaseContext["CUSIP"] = Quote.Security.Cusip;
					else if (ContextViewModel.BaseContext.ContainsKey("CUSIP"))
						ContextViewModel.BaseContext.Remove("CUSIP");
				}
				else
				{
					// A quote that arrives but is not valid marks the symbol unknown after the
					// fact, even though it passed the pattern check in the setter.
					SetError("DisplaySymbol", UnknownSymbolError);
					ToolLayoutProperties.ToolContext.Symbol = string.Empty;
					ContextViewModel.BaseContext["IsETF"] = false;
					ContextViewModel.BaseContext["SecurityType"] = SecurityType.Unknown;
				}
			}
			else
			{
				if (ToolLayoutProperties != null && ToolLayoutProperties.ToolContext != null)
					ToolLayoutProperties.ToolContext.Symbol = string.Empty;
	
				ContextViewModel.BaseContext.Symbol = string.Empty;
				ContextViewModel.BaseContext["SecurityType"] = string.Empty;
				ContextViewModel.BaseContext["CallPut"] = string.Empty;
			}

			RaisePropertyChanged("Quote");
			RaisePropertyChanged("QuoteItem");
		}

        protected void SubscribeGlobalContextChanges()
        {
            if (GlobalContext != null)
            {
                // Removing before adding keeps exactly one handler when this is called repeatedly.
                // The immediate GlobalSymbolChanged call picks up whatever symbol the global
                // context already holds.
                GlobalContext.PropertyChanged -= new PropertyChangedEventHandler(OnGlobalContextPropertyChanged);
                GlobalContext.PropertyChanged += new PropertyChangedEventHandler(OnGlobalContextPropertyChanged);
                GlobalSymbolChanged();
            }
        }

        protected void UnsubscribeGlobalContextChanges()
        {
            if (GlobalContext != null)
                GlobalContext.PropertyChanged -= new PropertyChangedEventHandler(OnGlobalContextPropertyChanged);
        }

        private void OnGlobalContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Global symbol changes are followed only while the tool is linked. Other global
            // property changes are ignored.
            if (ToolLayoutProperties.IsLinked && GlobalContext != null && e.PropertyName.Equals("Symbol"))
                GlobalSymbolChanged();
        }
        
        private void StartStreaming()
        {
			// Nothing is sent until a symbol has been stored in _symbolList.
			if (!string.IsNullOrWhiteSpace(DisplaySymbol) || _symbolList.Count > 0)
			{
				var request = new QuoteRequest { SymbolList = _symbolList, Conflation = ConflationLevel, IsStreaming = IsStreaming };

				Request<QuoteRequest, List<QuoteItem>> quoteRequestObject = new Request<QuoteRequest, List<QuoteItem>>(request, result =>
				{
					// The callback records whether a live subscription now exists before
					// publishing the result. QuoteItemList's setter then re-hooks the item and
					// updates the context.
					_mustUnsubscribe = IsStreaming;

                    QuoteItemList = result.Result;
				});

				QuoteService.Subscribe(quoteRequestObject);
			}
        }

		protected virtual void StopStreaming()
		{
			// The full menu is hidden first. It returns only when a new valid quote arrives.
			ShowCompleteContextMenu = false;
			if (_mustUnsubscribe)
			{
				var request = new QuoteRequest { SymbolList = _symbolList, Conflation = ConflationLevel };

				Request<QuoteRequest, List<QuoteItem>> quoteRequestObject = new Request<QuoteRequest, List<QuoteItem>>(request, result =>
				{
					//Not expecting any response.
				});

				// Cleared before Unsubscribe, so a repeated StopStreaming call sends no second
				// unsubscribe.
				_mustUnsubscribe = false;
				QuoteService.Unsubscribe(quoteRequestObject);
			}
			
			if(_quoteItemList != null && _quoteItemList.Count > 0)
				_quoteItemList[0].PropertyChanged -= new PropertyChangedEventHandler(OnBaseQuotePropertyChanged);
			
			// Assigning null through the property also runs OnQuoteChanged, which clears the
			// symbol fields of the context unless the pane is deactivating.
			QuoteItemList = null;
			
			RaisePropertyChanged("QuoteItem");
			RaisePropertyChanged("Quote");
		}

        protected virtual void GlobalSymbolChanged()
        {
            // Goes through the normal setter, so a linked symbol is validated, streamed and added
            // to the recent list like a typed one.
            DisplaySymbol = GlobalContext.Symbol;
        }

        protected void UpdateSymbolList()
        {
            // Adds the symbol at the front only when it is not already present, and never reorders
            // existing entries. Past 15 entries the oldest are removed from the end. The
            // preference is then saved, and the insert raises CollectionChanged, which rebuilds
            // ToolSymbolsList.
            if (!String.IsNullOrEmpty(DisplaySymbol) && !_quotePreference.UsedSymbolsList.Contains(DisplaySymbol))
            {
                _quotePreference.UsedSymbolsList.Insert(0, DisplaySymbol);

                while (_quotePreference.UsedSymbolsList.Count > 15)
                {
                    int indexToRemove = _quotePreference.UsedSymbolsList.Count - 1;
                    _quotePreference.UsedSymbolsList.RemoveAt(indexToRemove);
                }

                _quotePreference.UpdatePreference(PreferenceType.Quote);
            }
        }

		private void OnUsedSymbolsListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (!IsActivated)
				return;

			UpdateToolSymbolList();
		}

        private void UpdateToolSymbolList()
        {
            if (QuotePreference == null)
                return;

            if (QuotePreference.UsedSymbolsList == null)
                return;

            // Builds a new collection each time instead of editing ToolSymbolsList in place,
            // leaving out blank entries.
            ObservableCollection<string> symbolsList = new ObservableCollection<string>();
            foreach (string symbol in QuotePreference.UsedSymbolsList)
            {
                if (!String.IsNullOrWhiteSpace(symbol))
                    symbolsList.Add(symbol);
            }

            if (!String.IsNullOrWhiteSpace(DisplaySymbol))
            {
                int index;
                // Puts the current symbol first. With used ["MSFT","IBM"] and DisplaySymbol "IBM",
                // the result is ["IBM","MSFT"]; a symbol not in the list is inserted at index 0.
                if (!symbolsList.Contains(DisplaySymbol))
                {
                    symbolsList.Insert(0, DisplaySymbol);
                }
                else
                {
                    index = symbolsList.IndexOf(DisplaySymbol);
                    symbolsList.Move(index, 0);
                }
            }

            // The symbol is read before the list swap and written back afterwards. Because the
            // value equals the stored symbol, the setter treats it as a no-op and streaming is not
            // restarted.
            string tmpSymbol = DisplaySymbol;
            ToolSymbolsList = symbolsList;
            DisplaySymbol = tmpSymbol;
        }

		protected static bool IsInvalidSymbol(string value)
        {
			// Because && binds tighter than ||, a value is invalid when it is longer than 32
			// characters, when it matches none of the plain, international or index patterns, or
			// when it matches the currency pattern. Null or empty counts as valid here.
			return( 
            
				!string.IsNullOrEmpty(value) && (value.Length > 32 ||
				
				//Symbol must be alphanumeric and contain no special characters except for:  period . ; forward slash / ; and hyphen -
				//InstrumentcSecurityListRequestByProduct Limit is 32 characters          
                (!Regex.Match(value, @"^[-./0-9a-zA-Z]+?\s*$").Success && 
                 !Regex.Match(value, @"^[-.]?[0-9a-zA-Z_]+:[0-9a-zA-Z]+\s*$").Success &&
                 !Regex.Match(value, @"^[.][a-zA-Z]+$").Success ||
				 Regex.Match(value, @"^[a-zA-Z]+=\s*$").Success))
			);
		}

        public virtual void OnToolLayoutPropertiesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Link and focus changes are ignored while the pane is inactive. Deactivate also
            // detaches this handler before it clears IsLinked.
            if (!IsActivated)
				return;

            if (e.PropertyName.Equals("FocusState"))
			{
				RaisePropertyChanged("WindowFocused");
			}
			// Linking starts following the global symbol at once, and unlinking stops it while
			// keeping the current symbol.
			if (e.PropertyName.Equals("IsLinked"))
			{
				if (ToolLayoutProperties.IsLinked)
				{
					SubscribeGlobalContextChanges();
				}
				else
				{
					UnsubscribeGlobalContextChanges();
				}
			}
        }

        public virtual void ActivatePane()
        {
			// Each handler is removed and then added, so handlers attached by the constructor or
			// the ToolLayoutProperties setter are not duplicated.
			if (_quotePreference != null && _quotePreference.UsedSymbolsList != null)
			{
				_quotePreference.UsedSymbolsList.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnUsedSymbolsListCollectionChanged);
				_quotePreference.UsedSymbolsList.CollectionChanged += new NotifyCollectionChangedEventHandler(OnUsedSymbolsListCollectionChanged);
			}

			if(_toolLayoutProperties != null)
			{
				_toolLayoutProperties.PropertyChanged -= new PropertyChangedEventHandler(OnToolLayoutPropertiesPropertyChanged);
				_toolLayoutProperties.PropertyChanged += new PropertyChangedEventHandler(OnToolLayoutPropertiesPropertyChanged);
			}

            ContextViewModel.Initialize();

            // IsActivated must be true before DisplaySymbol is set below, so the UpdateSymbolList
            // insert refreshes ToolSymbolsList through the collection handler.
            IsActivated = true;
			IsDeactivating = false;

			// ContractName is copied from LocalContext only when a local context is present.
			if (this.LocalContext != null && this.LocalContext.Count > 0)
				ContextViewModel.BaseContext["ContractName"] = LocalContext[0]["ContractName"];

            // An unlinked pane restores the symbol saved in its first local context. A linked pane
            // takes the global symbol instead.
            if (!ToolLayoutProperties.IsLinked && this.LocalContext != null && this.LocalContext.Count > 0)
            {
                DisplaySymbol = LocalContext[0].Symbol;
            }
            else if (ToolLayoutProperties.IsLinked)
            {
                SubscribeGlobalContextChanges();
            }
        }

		public virtual void Deactivate()
		{
			// The flags are set first so that StopStreaming and the later blank DisplaySymbol
			// neither write into the context nor react to collection changes.
			IsActivated = false;
			IsDeactivating = true;
			UnsubscribeGlobalContextChanges();

			if (QuotePreference != null && QuotePreference.UsedSymbolsList != null)
				QuotePreference.UsedSymbolsList.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnUsedSymbolsListCollectionChanged);

			if (_toolLayoutProperties != null)
				_toolLayoutProperties.PropertyChanged -= new PropertyChangedEventHandler(OnToolLayoutPropertiesPropertyChanged);
	
			StopStreaming();

			if (ContextViewModel != null)
			{
				ContextViewModel.ClearContext();
				ContextViewModel.Dispose();
			}

			// Handlers are already detached at this point, so clearing IsLinked does not trigger
			// unsubscribe logic.
			if (ToolLayoutProperties != null && ToolLayoutProperties.IsLinked)
				ToolLayoutProperties.IsLinked = false;
			
			// With a symbol stored, this blank assignment replaces it with an empty string and
			// records PreviousSymbol. The stream was already stopped above.
			DisplaySymbol = string.Empty;
		}

        private void LaunchTradeFromBid()
        {
            LaunchTrade(this.QuoteItem, true);
        }

        private void LaunchTradeFromAsk()
        {
            LaunchTrade(this.QuoteItem, false);
        }

        private void LaunchTrade(QuoteItem itemData, bool isBid)
        {
            // Does nothing without a quote, so the bid and ask commands are safe to run before any
            // data arrives.
            if ((itemData == null) || (itemData.Quote == null))
                return;

            Quote quote = itemData.Quote;

            ContextViewModel.BaseContext.Symbol = quote.Security.Symbol;
            ContextViewModel.BaseContext["SecurityType"] = quote.Security.Type;
            ContextViewModel.BaseContext.OrderType = "Limit";
            // The bid side sells and the ask side buys, each as a Limit order at that side's
            // price. When SCCode is "O" the action is the "to Open" form.
            ContextViewModel.BaseContext["LimitPrice"] = isBid ? quote.BidPrice : quote.AskPrice;
            if (quote.Security.SCCode == "O")
            {
                if(isBid)
                    ContextViewModel.BaseContext["ContextAction"] = "Sell to Open";
                else
                    ContextViewModel.BaseContext["ContextAction"] = "Buy to Open";
            }
            else
            {
                if (isBid)
                    ContextViewModel.BaseContext["ContextAction"] = "Sell";
                else
                    ContextViewModel.BaseContext["ContextAction"] = "Buy";
            }
            // The trade tool is opened after the context is filled, so it reads the order fields
            // just written. The analytics message then takes ContractName from LocalContext[0], so
            // that list must hold an entry.
            ContextViewModel.OpenDefaultTradeTool.Execute("Trade");
            OmnitureSubject omnitureSubject = new OmnitureSubject
            {
                SourceViewname = (string)LocalContext[0]["ContractName"]
                , Event = OmnitureEvent.ToolPlatform //tool
                , Source = OmnitureSource.RegBid
                , TargetAction = isBid ? "Bid_RegTrade" : "Ask_RegTrade"
            };
			MessagingService<OmnitureSubject>.Instance.NotifyObservers(omnitureSubject);
        }
        #endregion

		public List<Context> LocalContext { get; set; }


        private ToolProperties _toolLayoutProperties;

        public ToolProperties ToolLayoutProperties
        {
            get { return _toolLayoutProperties; }
            // Moves the PropertyChanged handler from the old properties object to the new one, so
            // only the current object drives link and focus handling.
            set
            {
                if (_toolLayoutProperties != null)
                {
                    _toolLayoutProperties.PropertyChanged -= OnToolLayoutPropertiesPropertyChanged;
                }
                _toolLayoutProperties = value;
                if (_toolLayoutProperties != null)
                {
                    _toolLayoutProperties.PropertyChanged += OnToolLayoutPropertiesPropertyChanged;
                }
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Raises a change on every assignment, even when the value is the same.
                _isBusy = value;
				RaisePropertyChanged("IsBusy");
            }
        }

        public string ToolsInUseName
        {
            get { return _toolsInUseName; }
            set
            {
                if (_toolsInUseName != value)
                {
                    _toolsInUseName = value;
                    RaisePropertyChanged("ToolsInUseName");
                }
            }
        }

        public bool IsDeactivating 
        {
            get { return _isDeactivating; }
            set { _isDeactivating = value; }
        }

        public virtual bool CanDeactivate()
        {
            // Always allows deactivation here. Derived panes can override this to refuse.
            return true;
        }

        private ViewAction _needViewAction;
        public ViewAction NeedViewAction
        {
            get
            {
                return _needViewAction;
            }
            protected set
            {
                _needViewAction = value;
                RaisePropertyChanged("NeedViewAction");
            }
        }

        public bool IsReuseable { get; set; }

        #region IViewModel
        public virtual void SavingToolInLayout()
        {}
        #endregion
    }
}
