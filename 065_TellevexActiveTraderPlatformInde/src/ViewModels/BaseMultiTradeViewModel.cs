/*
 * Manages a grid of order tickets, one MultiTradeItem row each. Every row gets a TradeId and a
 * display order, and a Context for it is kept in the multi-trade preferences, which is where
 * ActivatePane seeds rows from on its first call. Placing orders takes two requests.
 * PlaceOrderRequest validates the chosen rows, fills TradesToPlace and sends a verify request, and
 * PlaceOrdersCommand later sends TradesToPlace again as the confirm request. Each reply sets
 * PreviewConfirmState from the skip-preview and skip-confirm trade preferences and from each
 * trade's Success, Warning, Error or Cancelled status, then shows the preview window or deletes
 * the rows that succeeded. Deactivate writes the open rows back to preferences and releases all
 * handlers and commands.
 */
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
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Trades.Services;
using Tellevex.Kali.Common;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.CommonUI.Services;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// Derived types inherit the row list, the preview and confirm flow and the
    /// ActivatePane/Deactivate lifecycle; CanDeactivate is the one virtual member.
    /// </summary>
    public abstract class BaseMultiTradeViewModel : ValidatingObservableObject, IMultiTradeViewModel, IViewModel, IActivate
    {
        /// <summary>
        /// Stage of the preview window. In Preview, ShowMultiTradePreview leaves rows editable. In
        /// Confirm and SkipBoth it puts each trade into read-only Operation state. Any state other
        /// than Preview makes closing the window delete the successful rows.
        /// </summary>
        public enum PreviewConfirmStateEnum
        {
            Preview,
            Confirm,
            /// <summary>
            /// Chosen by PlaceOrderRequest when both skip preferences are on; if no row then has an
            /// error or warning, ShowMultiTradePreview deletes the successful rows without opening
            /// a window.
            /// </summary>
            SkipBoth
        }

        #region Constants

        /// <summary>
        /// Within this class, checked only by AddTradeCommand before it adds a row.
        /// </summary>
        public const int MAX_TRADES = 50;

        /// <summary>
        /// Kept as constants so the cached PropertyChangedEventArgs fields and
        /// UpdatePreviewConfirmFields raise exactly the names of the matching properties.
        /// </summary>
        public const string IsBusyPropertyName = "IsBusy";
        public const string IsPreviewButtonEnabledPropertyName = "IsPreviewButtonEnabled";
        public const string PreviewButtonTextPropertyName = "PreviewButtonText";
        public const string IsDeleteButtonEnabledPropertyName = "IsDeleteButtonEnabled";

        #endregion

        #region Fields, Properties, and Events

        //Fields
        private PreviewConfirmStateEnum _previewConfirmState = PreviewConfirmStateEnum.Preview;
        /// <summary>
        /// Raised from the preview window's Closed event, with that window as the sender.
        /// </summary>
        public event EventHandler PreviewWindowClosed;

        /// <summary>
        /// Backing value for IsBusy, set true when a verify or confirm request is sent and false
        /// when its reply arrives.
        /// </summary>
        private bool _isBusy;

        //helper variable used to raise NotifyPropertyChanged for IsBusy property with minimal GC usage
        private PropertyChangedEventArgs _isBusyPropertyChangedEvent = new PropertyChangedEventArgs(IsBusyPropertyName);

        //used for items other than IsBusy
        private PropertyChangedEventArgs _isPreviewButtonEnabledPropertyChangedEvent =
            new PropertyChangedEventArgs(IsPreviewButtonEnabledPropertyName);

        /// <summary>
        /// Cached like the IsBusy args; SelectedItemsChanged reuses these three instances on every
        /// selection change.
        /// </summary>
        private PropertyChangedEventArgs _previewButtonTextPropertyChangedEvent =
            new PropertyChangedEventArgs(PreviewButtonTextPropertyName);

        private PropertyChangedEventArgs _isDeleteButtonEnabledPropertyChangedEvent =
            new PropertyChangedEventArgs(IsDeleteButtonEnabledPropertyName);

        /// <summary>
        /// Source of the SkipPreview and SkipConfirm answers; the constructor casts it to
        /// INotifyPropertyChanged to subscribe, so any other implementation makes that cast throw.
        /// </summary>
        private ITradePreferences _tradePreferences;
        /// <summary>
        /// Preview window currently open; ShowMultiTradePreview sets it and only
        /// OnConfirmMultiTradeRequestComplete closes it and sets it back to null.
        /// </summary>
        private ATModalWindow _multiTradePreview;

        /// <summary>
        /// Backing for NeedViewAction: ExportCommand stores its argument here, ActivatePane ends
        /// with Clear and Deactivate ends with Destroy.
        /// </summary>
        private ViewAction _needViewAction;

        //Lists
        private List<MultiTradeItem> _tradesToPlace;
        /// <summary>
        /// Read-only wrapper exposed as Trades; after each add or delete it is rebuilt over the
        /// same _trades list.
        /// </summary>
        private ReadOnlyObservableCollection<MultiTradeItem> _readOnlyTrades;
        /// <summary>
        /// All rows in the grid; every row added here gets both PropertyChanged handlers, and
        /// DeleteTrade or Deactivate removes them.
        /// </summary>
        private ObservableCollection<MultiTradeItem> _trades;
        private ReadOnlyObservableCollection<MultiTradeItem> _readOnlySelectedTrades;
        /// <summary>
        /// Rows the grid reports as selected. SelectionChangedCommand keeps it in step,
        /// ClearSelection and DeleteTrade empty or trim it, and SelectedTrades exposes it
        /// read-only.
        /// </summary>
        private ObservableCollection<MultiTradeItem> _selectedTrades;
        private List<Account> _tradableAccounts;

        //Commands
        private ICommand _placeOrderCommand;
        private ICommand _viewOrdersCommand;
        private ICommand _addTradeCommand;
        private ICommand _deleteSelectedTradesCommand;
        private ICommand _copyTradesCommand;
        private ICommand _tradeOrderCommand;
        private ICommand _exportCommand;
        private ICommand _sortingCommand;
        private ICommand _persistSortCommand;
        /// <summary>
        /// These command objects have Dispose, so Deactivate disposes them before clearing their
        /// fields; the plain ICommand fields are only set to null.
        /// </summary>
        private MultiTradeLoadSortCommand _loadSortCommand;
        private ICommand _selectionChangedCommand;
        private ICommand _unselectAllCommand;
        private MultiTradeColumnWidthChangedCommand _columnWidthChangedCommand;
        /// <summary>
        /// False until the first ActivatePane call has seeded rows from preferences; later
        /// activations skip that seeding.
        /// </summary>
        private bool isSeedingComplete;
        private MultiTradePreviewLayoutCommand _multiTradePreviewLayoutCommand;
        private MultiTradeLayoutCommand _multiTradeLayoutCommand;
        private ICommand _editTradesCommand;

        /// <summary>
        /// Backing values for the two margin properties, which only notify on a real change; the
        /// constructor sets the quote-field margin to 550.
        /// </summary>
        private double? _totalOrderValueMargin = null;
        private double? _marginForMultiTradeOrderQuoteFields = null;

        //Other
        private IMultiTradePreferences _multiTradePreferences;

        /// <summary>
        /// Builds the row and selection collections with their read-only wrappers, subscribes to
        /// selection and trade-preference changes, and creates the column, sort and layout commands
        /// eagerly; the remaining commands are built lazily by their getters.
        /// </summary>
        public BaseMultiTradeViewModel(ITradePreferences tradePreferences)
        {
            this.SelectedMultiTradeItems = new ObservableCollection<object>();
            this._tradePreferences = tradePreferences;
            this.IsBusy = false;
            this.ToolLayoutProperties = new ToolProperties();
            // Any change to SelectedMultiTradeItems rebuilds the shared context through
            // CreateContext.
            this.SelectedMultiTradeItems.CollectionChanged += SelectedTradeItemsCollectionChanged;

            this._tradableAccounts = new List<Account>();
            this._trades = new ObservableCollection<MultiTradeItem>();
            this._readOnlyTrades = new ReadOnlyObservableCollection<MultiTradeItem>(this._trades);
            this._selectedTrades = new ObservableCollection<MultiTradeItem>();
            this._readOnlySelectedTrades = new ReadOnlyObservableCollection<MultiTradeItem>(this._selectedTrades);
            this._tradesToPlace = new List<MultiTradeItem>();

            ((INotifyPropertyChanged)this._tradePreferences).PropertyChanged += OnTradePreferencePropertyChanged;
            // The preferences hold one Context per row in ToolContext; AddTrade, DeleteTrade,
            // CopyTradesCommand and Deactivate keep that list in step with _trades.
            this._multiTradePreferences = ClassFactory.CreateInstance<IMultiTradePreferences>();

            this.MarginForMultiTradeOrderQuoteFields = 550d;

            this._columnWidthChangedCommand = new MultiTradeColumnWidthChangedCommand(this);
            this._loadSortCommand = new MultiTradeLoadSortCommand(this);
            this._multiTradePreviewLayoutCommand = new MultiTradePreviewLayoutCommand(this);
            this._multiTradeLayoutCommand = new MultiTradeLayoutCommand(this);
            this._sortingCommand = new MultiTradeSortingCommand();
            // Created eagerly, so the lazy fallback in PersistSortCommand only builds its empty
            // RelayCommand after Deactivate has set this field to null.
            this._persistSortCommand = new MultiTradePersistSortCommand(this._multiTradePreferences);
        }

        /// <summary>
        /// Read by PlaceOrderRequest for the alert-days setting, so it must be imported before a
        /// trade with a GTC expiration date is placed.
        /// </summary>
        [Import]
        public Lazy<IOrdersPreferences> OrderPreferences { get; set; }

        public ReadOnlyObservableCollection<MultiTradeItem> Trades
        {
            get { return _readOnlyTrades; }
        }

        /// <summary>
        /// Read live from the trade preferences on each access; OnTradePreferencePropertyChanged
        /// re-raises the labels that depend on it.
        /// </summary>
        public bool SkipPreview
        {
            get
            {
                return this._tradePreferences.SkipSLOPreview;
            }
        }

        public bool SkipConfirm
        {
            get
            {
                return this._tradePreferences.SkipSLOConfirmation;
            }
        }

        /// <summary>
        /// True when at least one selected row has valid fields. With nothing selected, it is true
        /// only when the grid holds exactly one row and that row is valid. Example: 3 selected with
        /// only the second valid gives true after two checks; 0 selected and 2 rows gives false
        /// without checking any fields.
        /// </summary>
        public bool IsPreviewButtonEnabled
        {
            get
            {
                bool enabled = false;

                if (this.SelectedTrades.Count > 0)
                {
                    for (int i = 0; i < this.SelectedTrades.Count; i++)
                    {
                        if (this.SelectedTrades[i].TradeItem.FieldsAreValid())
                        {
                            enabled = true;
                            break;
                        }
                    }
                }
                else if (this.Trades.Count == 1)
                {
                    enabled = this.Trades[0].TradeItem.FieldsAreValid();
                }

                return enabled;
            }
        }

        /// <summary>
        /// Builds the label from the skip-preview prefix and the count of selected rows whose
        /// fields are valid. Examples with SkipPreview off: nothing selected gives "Preview
        /// Selected"; 2 selected and both valid gives "Preview 2 Selected Orders"; 3 selected with
        /// 2 valid gives "Preview 2 of 3 Selected Orders"; 1 selected and invalid gives "Preview 0
        /// of 1 Selected Order".
        /// </summary>
        public string PreviewButtonText
        {
            get
            {
                string buttonText = "Preview";
                if (this.SkipPreview)
                    buttonText = "Place";
                string nonePreviewText = buttonText + " Selected";
                string placeButtonTextSingle = buttonText + " {0} Selected Order";
                string placeButtonTextMultiple = buttonText + " {0} Selected Orders";
                string placeButtonTextSingleOfMultiple = buttonText + " {0} of {1} Selected Order";
                string placeButtonTextMultipleOfMultiple = buttonText + " {0} of {1} Selected Orders";

                //loop to find how many are actually active
                int validSelectedTradesCount = 0;
                for (int i = 0; i < this.SelectedTrades.Count; i++)
                {
                    if (this.SelectedTrades[i].TradeItem.FieldsAreValid())
                        validSelectedTradesCount++;
                }

                string returnValue;

                if (this.SelectedTrades.Count == 0)
                {
                    //nothing selected
                    returnValue = nonePreviewText;
                }
                //if all trades selected are valid
                else if (validSelectedTradesCount == this.SelectedTrades.Count)
                {
                    //single or multiple
                    returnValue = validSelectedTradesCount == 1
                                                            ? string.Format(placeButtonTextSingle, validSelectedTradesCount)
                                                            : string.Format(placeButtonTextMultiple, validSelectedTradesCount);
                }
                else
                {
                    //single or multiple of multiple
                    returnValue = this.SelectedTrades.Count == 1
                                                                ? string.Format(placeButtonTextSingleOfMultiple, validSelectedTradesCount, this.SelectedTrades.Count)
                                                                : string.Format(placeButtonTextMultipleOfMultiple, validSelectedTradesCount, this.SelectedTrades.Count);
                }

                return returnValue;
            }
        }

        public bool IsDeleteButtonEnabled
        {
            get
            {
                return this.SelectedTrades.Count > 0;
            }
        }

        /// <summary>
        /// Adds a row only while fewer than MAX_TRADES exist, so with 50 rows the command does
        /// nothing. The parameter is cast directly, so it must be the RadGridView.
        /// </summary>
        public ICommand AddTradeCommand
        {
            get
            {
                return _addTradeCommand ??
                    (_addTradeCommand = new RelayCommand<object>(
                        delegate(object parameter)
                        {
                            if (this._trades.Count < BaseMultiTradeViewModel.MAX_TRADES)
                            {
                                RadGridView grid = (RadGridView)parameter;
                                this.AddTrade(grid, null);

                                // After AddTrade has sorted by DisplayOrder, every column's
                                // SortingState is set to None through UISync.Post. DeferRefresh
                                // makes the grid refresh once for all columns rather than once per
                                // column.
                                UISync.Post(
                                    delegate()
                                    {
                                        using (grid.DeferRefresh())
                                        {
                                            foreach (GridViewColumn column in grid.Columns)
                                                column.SortingState = Telerik.Windows.Controls.SortingState.None;
                                        }
                                    });
                            }
                        },
                        parameter => this.AddTradeCanExecute())); ;
            }
        }

        /// <summary>
        /// Creates an editable, expanded row with a fresh TradeId and a display order past the
        /// others. highestIndex starts at the row count and jumps to one past any larger
        /// DisplayOrder it sees. Example: rows ordered 0, 1 and 7 start it at 3, the 7 raises it to
        /// 8, and the new row gets 8.
        /// </summary>
        private MultiTradeItem GetNewMultiTradeItem(Context context = null)
        {
            int highestIndex = _trades.Count;

            foreach (MultiTradeItem row in _trades)
            {
                int index = row.DisplayOrder;
                if (index > highestIndex)
                    highestIndex = index + 1;
            }

            MultiTradeItem item = new MultiTradeItem();

            //ALWAYS default to EDIT for new trades
            item.TradeItem.TradeState = Trade.TradeOperationType.Edit;
            item.ShowMultiTradeTicket = true;

            if (context != null)
            {
                // The assignment both advances _tradeCounter and stores the new value in the
                // caller's context, in place. The value is a boxed long, which the (long) casts in
                // GetMatchingContextFromPref rely on.
                context["TradeId"] = _tradeCounter += 1;

                item.LocalContext = new List<Context>() { context.Clone() };
                // Sharing this instance means a context taken from the preference list stays the
                // same object that list holds, while LocalContext gets a separate clone.
                item.ToolLayoutProperties.ToolContext = context; // we want to inject to pref

                // A stored DisplayOrder must be a boxed int or the unboxing cast throws; it
                // replaces the computed highestIndex.
                if (context.ContainsKey("DisplayOrder"))
                    item.DisplayOrder = (int)context["DisplayOrder"];
                else
                    item.DisplayOrder = highestIndex;
            }
            else
            {
                // Without a context, the row keeps the new Context in LocalContext and gets a
                // clone as its tool context, so the two are separate objects.
                Context newContext = new Context();
                newContext["TradeId"] = _tradeCounter += 1;

                item.LocalContext = new List<Context>() { newContext };
                item.ToolLayoutProperties.ToolContext = newContext.Clone();

                item.DisplayOrder = highestIndex;
            }

            item.ActivatePane();

            return item;
        }

        /// <summary>
        /// Finds the preference context whose TradeId equals the given one, comparing as long. A
        /// null context returns null, and a context without a TradeId is compared as 0. The first
        /// match wins, so duplicate TradeIds resolve to the earliest entry.
        /// </summary>
        private Context GetMatchingContextFromPref(Context context)
        {
            Context matchingContext = null;

            if (context != null)
            {
                long tradeId = (context.ContainsKey("TradeId") && context["TradeId"] != null) ? (long)context["TradeId"] : 0;
                foreach (Context preferenceContext in _multiTradePreferences.ToolContext)
                {
                    if (preferenceContext.ContainsKey("TradeId") && preferenceContext["TradeId"] != null &&
                        (long)preferenceContext["TradeId"] == tradeId)
                    {
                        matchingContext = preferenceContext;
                        break;
                    }
                }
            }

            return matchingContext;
        }

        /// <summary>
        /// Any property change on a row's Trade saves the preferences and refreshes the selection
        /// bindings, since field validity feeds PreviewButtonText and IsPreviewButtonEnabled.
        /// </summary>
        private void OnTradeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _multiTradePreferences.Update();

            this.SelectedItemsChanged();
        }

        /// <summary>
        /// A new Quote on a row rebuilds the shared context. A new SelectedAccount copies its
        /// number into the base context, or an empty string when the row has no account.
        /// </summary>
        private void OnMultiTradeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //going to handle Quote being set here, this will be whenever an entity is dropped in the Quote field
            if (e.PropertyName.Equals("Quote"))
            {
                this.CreateContext();
                this.SelectedItemsChanged();
            }
            else if (e.PropertyName.Equals("SelectedAccount"))
            {
                MultiTradeItem item = sender as MultiTradeItem;
                ContextViewModel.BaseContext.AccountNumber = (!Object.ReferenceEquals(item.SelectedAccount, null)) ? item.SelectedAccount.Number : string.Empty;
            }
        }

        /// <summary>
        /// Trade preference changes can flip SkipPreview, so the labels derived from it are
        /// re-raised and each row's own button text is reset to PLACE or PREVIEW.
        /// </summary>
        private void OnTradePreferencePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged("CanSkipPreview");
            RaisePropertyChanged("PlaceOrderTextForContextMenu");
            RaisePropertyChanged("PlaceButtonText");
            RaisePropertyChanged(BaseMultiTradeViewModel.PreviewButtonTextPropertyName);

            //update all items
            if (this._trades != null && this._trades.Count > 0)
            {
                foreach (MultiTradeItem item in _trades)
                    item.PreviewButtonText = (this.SkipPreview ? "PLACE" : "PREVIEW");
            }
        }

        /// <summary>
        /// Creates a row, hooks both change handlers, appends it, and records its context in
        /// preferences unless it is already there. When seeding from preferences, the context
        /// passed is itself an entry of _multiTradePreferences.ToolContext whose TradeId
        /// GetNewMultiTradeItem just overwrote. The lookup therefore finds that same entry and adds
        /// nothing. A null context always leads to an add.
        /// </summary>
        public MultiTradeItem AddTrade(RadGridView grid, Context context = null)
        {
            //create the item
            MultiTradeItem item = this.GetNewMultiTradeItem(context);
            item.PreviewButtonText = (this.SkipPreview ? "PLACE" : "PREVIEW");

            //listen on trade item
            item.TradeItem.PropertyChanged += OnTradeItemPropertyChanged;

            //listen on multi-trade item
            item.PropertyChanged += OnMultiTradeItemPropertyChanged;

            //add
            this._trades.Add(item);
            this._readOnlyTrades = new ReadOnlyObservableCollection<MultiTradeItem>(this._trades);

            //To avoid duplicates in pref since the data is already added
            if (this.GetMatchingContextFromPref(context) == null)
            {
                this._multiTradePreferences.ToolContext.Add(item.ToolLayoutProperties.ToolContext);
                this._multiTradePreferences.Update();
            }

            // With a grid, the sort is replaced by DisplayOrder ascending. A row created without a
            // context has an order past the others, so it appears last, and it becomes the only
            // selected row.
            if (grid != null)
            {
                grid.SortDescriptors.Clear();
                grid.SortDescriptors.Add(new SortDescriptor { Member = "DisplayOrder", SortDirection = System.ComponentModel.ListSortDirection.Ascending });
                //Pass the grid and the newly added row to make it highlighted/selected
                SelectThisItem(grid, item);
            }

            return item;
        }

        /// <summary>
        /// Removes a row from the grid list, the placement list and the selection. It then drops
        /// the row's matching preference context, unhooks both handlers and disposes the row. A
        /// list that does not contain the row is left unchanged, and preferences are saved even
        /// when no matching context exists.
        /// </summary>
        public void DeleteTrade(MultiTradeItem item)
        {
            //remove, check others first
            this._trades.Remove(item);
            this._tradesToPlace.Remove(item);
            this._selectedTrades.Remove(item);
            this._readOnlyTrades = new ReadOnlyObservableCollection<MultiTradeItem>(this._trades);

            //update preferences
            Context matchingContext = GetMatchingContextFromPref(item.ToolLayoutProperties.ToolContext);
            if (matchingContext != null)
                this._multiTradePreferences.ToolContext.Remove(matchingContext);

            this._multiTradePreferences.Update();

            //unwire
            item.TradeItem.PropertyChanged -= OnTradeItemPropertyChanged;
            item.PropertyChanged -= OnMultiTradeItemPropertyChanged;

            //dispose
            item.Dispose();
        }

        /// <summary>
        /// Makes item the only selected row in the grid and scrolls to it; _selectedTrades is not
        /// changed here, only the selection bindings are re-raised.
        /// </summary>
        public void SelectThisItem(RadGridView grid, MultiTradeItem item)
        {
            grid.SelectedItems.Clear();
            grid.SelectedItems.Add(item);
            grid.ScrollIntoView(item);
            this.SelectedItemsChanged();
        }

        /// <summary>
        /// With a null grid nothing happens, and _selectedTrades keeps its contents.
        /// </summary>
        public void ClearSelection(RadGridView grid)
        {
            if (grid != null)
            {
                grid.SelectedItems.Clear();
                this._selectedTrades.Clear();
                this.SelectedItemsChanged();
            }
        }

        #endregion

        #region Abstract and Virtual Methods
        /// <summary>
        /// Always true, so AddTradeCommand is limited only by the MAX_TRADES check in its body.
        /// </summary>
        protected bool AddTradeCanExecute()
        {
            return true;
        }

        #endregion

        #region IMultiTradeViewModel Members

        public ReadOnlyObservableCollection<MultiTradeItem> SelectedTrades
        {
            get { return this._readOnlySelectedTrades; }
        }

        /// <summary>
        /// Adds one row per context without a grid, so no sort or selection change happens; each
        /// context gets a new TradeId from GetNewMultiTradeItem.
        /// </summary>
        public void SeedTicket(List<Context> contextList)
        {
            foreach (Context context in contextList)
            {
                this.AddTrade(null, context);
            }
        }

        /// <summary>
        /// The selection is copied before deleting because DeleteTrade removes each row from
        /// _selectedTrades, and changing a collection while enumerating it throws.
        /// </summary>
        public ICommand DeleteSelectedTradesCommand
        {
            get
            {
                return _deleteSelectedTradesCommand ??
                    (_deleteSelectedTradesCommand = new RelayCommand<object>(
                        delegate(object parameter)
                        {
                            if (this._selectedTrades.Count > 0)
                            {
                                List<MultiTradeItem> tradesToRemove = this._selectedTrades.ToList();

                                for (int i = 0; i < tradesToRemove.Count; i++)
                                    this.DeleteTrade(tradesToRemove[i]);

                                this._selectedTrades.Clear();
                                this.SelectedItemsChanged();
                            }

                        },
                        parameter => true)); 
            }
        }

        /// <summary>
        /// Duplicates each selected row as a new row with its own handlers and preference context.
        /// The loop enumerates SelectedTrades but only adds to _trades, so the selection stays as
        /// it was.
        /// </summary>
        public ICommand CopyTradesCommand
        {
            get
            {
                return _copyTradesCommand ??
                    (_copyTradesCommand = new RelayCommand<object>(
                        delegate(object parameter)
                        {
                            if (this.SelectedTrades.Count > 0)
                            {
                                foreach (MultiTradeItem selectedItem in SelectedTrades)
                                {
                                    MultiTradeItem item = selectedItem.Clone();
                                    item.ShowMultiTradeTicket = true;

                                    //listen on trade item and multi-trade item
                                    item.TradeItem.PropertyChanged += OnTradeItemPropertyChanged;
                                    item.PropertyChanged += OnMultiTradeItemPropertyChanged;

                                    //increment last display order as a 'default'
                                    item.DisplayOrder = this.GetNewMultiTradeItem().DisplayOrder;

                                    //add
                                    this._trades.Add(item);
                                    this._readOnlyTrades = new ReadOnlyObservableCollection<MultiTradeItem>(this._trades);

                                    //update pref
                                    this._multiTradePreferences.ToolContext.Add(item.ToolLayoutProperties.ToolContext);
                                    this._multiTradePreferences.Update();
                                }

                                this.SelectedItemsChanged();
                            }
                        },
                        parameter => true)); 
            }
        }

        public ICommand SortingCommand
        {
            get { return _sortingCommand; }
        }

        public ICommand PersistSortCommand
        {
            get
            {
                return _persistSortCommand ??
                    (_persistSortCommand = new RelayCommand<object>(
                        delegate(object parameter)
                        {
                        },
                        parameter => true)); 
            }
        }

        public ICommand LoadSortCommand
        {
            get { return _loadSortCommand; }
        }

        public ICommand MultiTradeLayoutCommand
        {
            get { return _multiTradeLayoutCommand; }
        }

        public ICommand MultiTradePreviewLayoutCommand
        {
            get { return _multiTradePreviewLayoutCommand; }
        }

        /// <summary>
        /// Syncs _selectedTrades with the grid's added and removed rows, skipping rows already
        /// present. All tickets collapse first, and the one remaining selected row is expanded only
        /// when exactly one is selected. The parameter must be a SelectionChangeEventArgs, since it
        /// is cast directly.
        /// </summary>
        public ICommand SelectionChangedCommand
        {
            get
            {
                return _selectionChangedCommand ??
                    (_selectionChangedCommand = new RelayCommand<object>(
                        delegate(object parameter)
                        {
                            SelectionChangeEventArgs e = (SelectionChangeEventArgs)parameter;

                            foreach (MultiTradeItem item in _trades)
                                item.ShowMultiTradeTicket = false;

                            foreach (MultiTradeItem addedItem in e.AddedItems)
                            {
                                if (!_selectedTrades.Contains(addedItem))
                                    _selectedTrades.Add(addedItem);
                            }

                            foreach (MultiTradeItem removedItem in e.RemovedItems)
                            {
                                _selectedTrades.Remove(removedItem);
                            }

                            // Just expand it if we have been chosen (either from preferences or from new selections)
                            if (_selectedTrades.Count == 1)
                                _selectedTrades[0].ShowMultiTradeTicket = true;

                            // Example: 2 of 3 rows selected disables preview on every row; no
                            // selection with only 1 row in the grid enables it.
                            bool isEnabled = (_selectedTrades.Count == 1 || _trades.Count == 1);

                            foreach (MultiTradeItem item in _trades)
                                item.IsPreviewEnabled = isEnabled;
                            
                            // For a single selection with account data, the trading profile and
                            // the margin-position flag are refreshed before the context and
                            // bindings are rebuilt.
                            if (_selectedTrades.Count == 1 && _selectedTrades[0].TradeItem != null &&
                                _selectedTrades[0].TradeItem.AccountData != null)
                            {
                                _selectedTrades[0].UpdateTradingProfileData(_selectedTrades[0].TradeItem.AccountData.Number);
                                _selectedTrades[0].TradeItem.IsSecurityAvailableAsMarginPosition =
                            _selectedTrades[0].IsSecurityAvailableAsMarginInPositions(
                            _selectedTrades[0].TradeItem.IsRestriction81Enabled);
                            }

                            this.CreateContext();
                            this.SelectedItemsChanged();
                            
                           
                        },
                        parameter => true)); 
            }
        }

        /// <summary>
        /// Clears both the grid and the internal selection through ClearSelection; the command
        /// parameter must be the grid.
        /// </summary>
        public ICommand UnselectAllCommand
        {
            get
            {
                return _unselectAllCommand ??
                    (_unselectAllCommand = new RelayCommand<RadGridView>(
                        delegate(RadGridView grid)
                        {
                            this.ClearSelection(grid);
                        },
                        parameter => true)); 
            }
        }

        public ICommand ColumnWidthChangedCommand
        {
            get { return _columnWidthChangedCommand; }
        }

        /// <summary>
        /// SkipBoth falls to the default branch and gets the plain header.
        /// </summary>
        public string PreviewConfirmHeaderText
        {
            get
            {
                switch (_previewConfirmState)
                {
                    case PreviewConfirmStateEnum.Preview:
                        return "MULTI-TRADE PREVIEW";
                    case PreviewConfirmStateEnum.Confirm:
                        return "MULTI-TRADE CONFIRM";
                    default:
                        return "MULTI-TRADE";
                }
            }
        }

        /// <summary>
        /// Stores the requested action in NeedViewAction, whose setter raises the change
        /// notification.
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                return _exportCommand ??
                    (_exportCommand = new RelayCommand<ViewAction>(
                        delegate(ViewAction action)
                        {
                            this.NeedViewAction = action;
                        })); 
            }
        }

        /// <summary>
        /// Starts placement through PlaceOrderRequest; a MultiTradeItem parameter places that row,
        /// and any other parameter uses the selected rows.
        /// </summary>
        public ICommand TradeOrdersCommand
        {
            get
            {
                return _tradeOrderCommand ??
                    (_tradeOrderCommand = new RelayCommand<object>(
                        delegate(object parameter)
                        {
                            this.PlaceOrderRequest(parameter);
                        })); 
            }
        }

        public ObservableCollection<object> SelectedMultiTradeItems { get; set; }

        /// <summary>
        /// Refreshes each row's trade state and tax lots, then sends the whole TradesToPlace list
        /// gathered by PlaceOrderRequest as the confirm request. The reply goes to
        /// OnConfirmMultiTradeRequestComplete. With an empty list nothing is sent and IsBusy is not
        /// changed.
        /// </summary>
        public ICommand PlaceOrdersCommand
        {
            get
            {
                return _placeOrderCommand ??
                    (_placeOrderCommand = new RelayCommand<object>(
                        delegate(object parameter)
                        {
                            foreach (MultiTradeItem row in this.TradesToPlace)
                            {
                                row.UpdateTradeStateAndOperation();
                                row.SetTradeOrderTaxLots();
                            }

                            if (this.TradesToPlace.Count > 0)
                            {
                                var request = new Request<List<MultiTradeItem>, ResponseWrapper<List<MultiTradeItem>>>(this.TradesToPlace, this.OnConfirmMultiTradeRequestComplete);
                                request.Invoke(this.MultiTradeService.Value);
                                this.IsBusy = true;
                            }
                        })); 
            }
        }

        /// <summary>
        /// Closes the window passed as the parameter. When that is the preview window, its Closing
        /// handler returns every trade in TradesToPlace to Edit state.
        /// </summary>
        public ICommand EditTradesCommand
        {
            get
            {
                return _editTradesCommand ??
                    (_editTradesCommand = new RelayCommand<object>(
                        parameter =>
                        {
                            var modalWindow = parameter as ATModalWindow;
                            if (modalWindow != null)
                                modalWindow.Close();
                        },
                        parameter => true));
            }
        }

        /// <summary>
        /// Opens the order status tool by name through the shared context view model.
        /// </summary>
        public ICommand ViewOrdersCommand
        {
            get
            {
                return _viewOrdersCommand ??
                    (_viewOrdersCommand = new RelayCommand<object>(
                        delegate(object parameter)
                        {
                            string toolName = "OrderStatusView";

                            // we are opening a view, upon instantiating a viewmodel, it will listen for the openview event. upon receiving it will create the corresponding viewmodel
                            ContextViewModel.OpenTool.Execute(toolName);
                        })); 
            }
        }

        protected void SelectedTradeItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.CreateContext();
        }

        /// <summary>
        /// Rebuilds the shared context from the selection. With nothing selected but trades pending
        /// placement, only the symbol of the first pending trade is set, and it stays empty if that
        /// quote is not valid. Otherwise the first selected MultiTradeItem fills the cleared
        /// BaseContext, and each later one adds a new Context through AddContext. Each carries the
        /// symbol, account, IsETF and SecurityType; a row with no quote contributes only an empty
        /// symbol.
        /// </summary>
        private void CreateContext()
        {
            bool firstItem = true;
            
            //get the new Context
            ContextViewModel.ClearContext();
            Context context = ContextViewModel.BaseContext;            

            if (this.SelectedMultiTradeItems.Count == 0 && this.TradesToPlace.Count > 0)
            {
                //ticket info not selected, but there are tickets
                if (TradesToPlace[0].QuoteItem != null && TradesToPlace[0].Quote != null)
                {
                    context.Symbol = (TradesToPlace[0].QuoteItem.Quote.IsValidQuote) ? TradesToPlace[0].QuoteItem.Quote.Security.Symbol : string.Empty;
                }
            }
            else
            {
                foreach (var item in this.SelectedMultiTradeItems)
                {
                    MultiTradeItem tradeItem = item as MultiTradeItem;

                    if (tradeItem != null)
                    {
                        // Each selected row's own base context takes ContractName from this view
                        // model's first LocalContext entry, so LocalContext must hold at least one
                        // context whenever rows are selected.
                        tradeItem.ContextViewModel.BaseContext["ContractName"] = this.LocalContext[0]["ContractName"];
                        if (!firstItem) context = new Context();
                        if (context.Symbol == null) context.Symbol = string.Empty;
                        if (tradeItem.Quote != null)
                        {
                            context.Symbol = tradeItem.Quote.Security.Symbol;
                            if (tradeItem.AccountData != null)
                                context.AccountNumber = tradeItem.AccountData.Number;
                            context["IsETF"] = tradeItem.Quote.Security.IsETF;
                            context["SecurityType"] = tradeItem.Quote.Security.Type;
                        }
                        if (!firstItem) ContextViewModel.AddContext(context);
                        firstItem = false;
                    }
                }
            }
        }


        /// <summary>
        /// Handles the reply to the verify request sent by PlaceOrderRequest. On success with
        /// SkipPreview on, the state is recomputed from the returned statuses before the preview is
        /// shown. An error status shows a dialog with the returned message instead. IsBusy is
        /// cleared first, and exceptions are logged, not rethrown.
        /// </summary>
        private void OnVerifyMultiTradeRequestComplete(Response<List<MultiTradeItem>, ResponseWrapper<List<MultiTradeItem>>> response)
        {
            try
            {
                this.IsBusy = false;

                if (response.Result.Status != ResponseStatusCode.Error)
                {
                    if (this.SkipPreview)
                    {
                        //skip preview is set
                        //set preview/confirm state first as to have it reflect on Preview window
                        SetStateForWarnings();
                    }
                                        
                    ShowMultiTradePreview();
                }
                else
                {
                    ATMessageWindow errorWindow = new ATMessageWindow("TRADE ERROR", response.Result.ErrorMessage, MessageButtonType.Ok, MessageIconType.Error);
                    errorWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                this.Logger.Value.Error(MethodInfo.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Chooses the window state from the replied statuses. With no Success or Warning rows the
        /// state is Preview. Otherwise it is Confirm when skip-confirm is off or any error or
        /// warning exists, and in the remaining case it is left as it was. Example: skip-confirm on
        /// with 2 successes and no warnings or errors keeps the state PlaceOrderRequest set.
        /// </summary>
        private void SetStateForWarnings()
        {
            //set preview confirm state for warnings, there are some successful trades and there are some warnings
            //and skip preview is on (so we want to show the confirm state on the preview window because trades without warnings will be placed)

            //if there are no trades successful then we don't want to skip confirm pref (keep as preview window)
            if (this.TradesSuccessful != null && this.TradesSuccessful.Count == 0)
            {
                this.PreviewConfirmState = PreviewConfirmStateEnum.Preview;
            }
            //skip confirm must be false and there are trades with warnings (errors/warnings present) -- set state to confirm
            else if (!this.SkipConfirm || this.IsErrorWarningVisible)
            {
                this.PreviewConfirmState = PreviewConfirmStateEnum.Confirm;
            }

            //setting trade status for successful verify back to Success
            if (this.PreviewConfirmState == PreviewConfirmStateEnum.Confirm &&
                !this.SkipPreview && !this.SkipConfirm &&
                this.TradesSuccessful != null && this.TradesSuccessful.Count > 0)
            {
                //reset trades with success status
                foreach (MultiTradeItem multiTrade in this.TradesSuccessful.Where(t => t.TradeItem.TradeRequestStatus == ResponseStatusCode.Warning))
                {
                    multiTrade.TradeItem.TradeRequestStatus = ResponseStatusCode.Success;
                }
            }
        }

        /// <summary>
        /// The window is shown unless both skip preferences are on and no row has an error or
        /// warning. Example: both skips on and every row Success leads to the SkipBoth branch,
        /// which deletes the successful rows without a window. If the state is not SkipBoth in that
        /// case, nothing is shown or deleted. The bindings are refreshed at the end either way.
        /// </summary>
        private void ShowMultiTradePreview()
        {
            //show multi-trade preview
            if (!this.SkipConfirm || !this.SkipPreview || this.TradesWithErrors.Count > 0 || this.IsErrorWarningVisible)
            {
                this._multiTradePreview = ClassFactory.CreateInstance<ATModalWindow>("MultiTradePreview");
                this._multiTradePreview.DataContext = this;

                foreach (MultiTradeItem multiTrade in this.TradesToPlace)
                {
                    //set all TradeState to Operation so all cells are readonly
                    Trade trade = multiTrade.TradeItem;

                    // Confirm and SkipBoth make every row read-only Operation state; Preview
                    // leaves the rows editable.
                    trade.TradeState = ((this.PreviewConfirmState == PreviewConfirmStateEnum.Confirm ||
                                         this.PreviewConfirmState == PreviewConfirmStateEnum.SkipBoth)
                                        ? Trade.TradeOperationType.Operation
                                        : Trade.TradeOperationType.Edit);

                    // Rows flagged with ShowHTBInfoInPreview get their estimated daily financing
                    // cost computed before the window opens.
                    if (multiTrade.ShowHTBInfoInPreview)
                    {
                        multiTrade.CalEstDailyFinancingCost();
                    }
                }

                // Any state other than Preview deletes the successful rows on closing.
                // TradesSuccessful is a new list on each read, so DeleteTrade removing rows from
                // TradesToPlace does not disturb this loop.
                _multiTradePreview.Closing += delegate(object s, CancelEventArgs e)
                    {
                        if (this.PreviewConfirmState != PreviewConfirmStateEnum.Preview)
                        {
                            //multi-trade needs to remove those which were validated successfully
                            foreach (MultiTradeItem multiTrade in this.TradesSuccessful)
                            {
                                this.DeleteTrade(multiTrade);
                            }
                        }

                        //Set all tradestate to Edit without this the grid becomes readonly for rest of operations.
                        foreach (MultiTradeItem multiTrade in this.TradesToPlace)
                        {
                            //set back to Edit so they open properly
                            multiTrade.TradeItem.TradeState = Trade.TradeOperationType.Edit;
                        }

                        UpdatePreviewConfirmFields();
                         
                    };

                // The delegate is copied before the null check, so a handler removed in between is
                // not invoked as null.
                this._multiTradePreview.Closed += delegate(object s, EventArgs e)
                    {
                        EventHandler previewEvents = this.PreviewWindowClosed;

                        if (previewEvents != null)
                            previewEvents(s, e);
                    };

                _multiTradePreview.ShowDialog();
            }
            //if both confirm and preview are skipped
            else if (this.PreviewConfirmState == PreviewConfirmStateEnum.SkipBoth)
            {
                foreach (MultiTradeItem multiTrade in this.TradesSuccessful)
                {
                    this.DeleteTrade(multiTrade);
                }
            }

            UpdatePreviewConfirmFields();
        }

        /// <summary>
        /// Handles the reply to the confirm request sent by PlaceOrdersCommand. After
        /// SetStateForWarnings, the successful rows are deleted and the preview window is closed
        /// and released only if no row has an error or warning and skip-confirm is on or the state
        /// is SkipBoth. An error status changes nothing here, and exceptions are logged.
        /// </summary>
        private void OnConfirmMultiTradeRequestComplete(Response<List<MultiTradeItem>, ResponseWrapper<List<MultiTradeItem>>> response)
        {
            this.IsBusy = false;

            try
            {
                if (response.Result.Status != ResponseStatusCode.Error)
                {
                    SetStateForWarnings();

                    if (!this.IsErrorWarningVisible)
                    {
                        if (this.SkipConfirm || this.PreviewConfirmState == PreviewConfirmStateEnum.SkipBoth)
                        {
                            //remove successful trades
                            foreach (MultiTradeItem multiTrade in this.TradesSuccessful)
                            {
                                this.DeleteTrade(multiTrade);
                            }

                            //close preview window
                            if (_multiTradePreview != null)
                            {
                                // Closing also runs the window's Closing handler, but DeleteTrade
                                // has already removed these rows from TradesToPlace, so that
                                // handler finds none to delete.
                                _multiTradePreview.Close();
                                _multiTradePreview = null;
                            }
                        }
                    }

                    UpdatePreviewConfirmFields();
                }
            }
            catch (Exception ex)
            {
                this.Logger.Value.Error(MethodInfo.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// The private setter raises only PreviewConfirmState and PreviewConfirmHeaderText;
        /// IsInPreviewState and IsInConfirmState are raised only through
        /// UpdatePreviewConfirmFields.
        /// </summary>
        public PreviewConfirmStateEnum PreviewConfirmState
        {
            get { return _previewConfirmState; }
            private set
            {
                _previewConfirmState = value;
                UpdatePreviewConfirmState();
            }
        }

        public bool IsInPreviewState
        {
            get { return _previewConfirmState == PreviewConfirmStateEnum.Preview; }
        }

        public bool IsInConfirmState
        {
            get { return _previewConfirmState == PreviewConfirmStateEnum.Confirm; }
        }

        //Ticket Info display if more than 01
        public bool AreMultipleOrdersSelected
        {
            get { return SelectedTrades.Count > 1; }
        }

        //"Place Orders" button displayed only if single selected order is valid.
        public bool IsSingleValidOrderSelected
        {
            // Uses the row's quote validity, unlike the preview button properties, which check
            // trade field validity.
            get { return SelectedTrades.Count == 1 && SelectedTrades[0].IsValidQuote; }
        }

        /// <summary>
        /// Example: SkipPreview on with 3 rows selected gives "Place Orders"; SkipPreview off with
        /// one row selected gives "Preview Order".
        /// </summary>
        public string PlaceOrderTextForContextMenu
        {
            get
            {
                string placeOrderText = "Preview Order";
                if (this.SkipPreview)
                    placeOrderText = "Place Order";

                //Need to make "Orders" plural if more than 1 order is selected
                if (this.SelectedTrades.Count > 1)
                    placeOrderText += "s";
                return placeOrderText;
            }
        }

        public bool IsPlaceButtonVisible
        {
            get { return TradesSuccessful.Count > 0; }
        }

        /// <summary>
        /// Counts Success and Warning rows: 0 gives "Place Orders", 1 gives "Place 1 Order" and 4
        /// gives "Place 4 Orders".
        /// </summary>
        public string PlaceButtonText
        {
            get
            {
                int tradeCount = TradesSuccessful.Count;

                if (0 == tradeCount)
                {
                    return "Place Orders";
                }
                if (1 == tradeCount)
                {
                    return "Place 1 Order";
                }
                else
                {
                    return string.Format("Place {0} Orders", tradeCount);
                }
            }
        }

        /// <summary>
        /// Counts Error and Cancelled rows. When they make up all of TradesToPlace, 3 of 3 gives
        /// the no-orders text and 1 of 1 the single-order text. When some rows succeeded, 2 of 5
        /// gives "2 ORDERS CANNOT BE PLACED DUE TO ERRORS". An empty TradesToPlace counts as all
        /// errors and gives the singular text.
        /// </summary>
        public string TradesErrorMessage
        {
            get
            {
                int tradesNotPublished = TradesWithErrors.Count;

                if (TradesAreAllErrors)
                {
                    if (tradesNotPublished > 1)
                        return "NO ORDERS CAN BE PLACED DUE TO ERRORS";
                    else
                        return "ORDER CANNOT BE PLACED DUE TO ERROR";
                }
                else
                {
                    if (tradesNotPublished > 1)
                        return String.Format("{0} ORDERS CANNOT BE PLACED DUE TO ERRORS", tradesNotPublished);
                    else
                        return String.Format("{0} ORDER CANNOT BE PLACED DUE TO ERROR", tradesNotPublished);
                }
            }
        }

        #endregion

        /// <summary>
        /// Raises every status list, total and label derived from TradesToPlace in one batch, then
        /// the state and header. It is called after resets, replies and window closing so these are
        /// all read again.
        /// </summary>
        private void UpdatePreviewConfirmFields()
        {
            var names = new string[]
                            {
                                "IsInPreviewState",
                                "IsInConfirmState",
                                "TradesErrorMessage",
                                "TradesAreAllErrors",
                                "TradesWithErrors",
                                "TradesWithWarnings",
                                "TradesWithSuccess",
                                "TradesSuccessful",
                                "TotalEstimatedCommissions",
                                "TotalEstimatedOrderValue",
                                "PlaceButtonText",
                                BaseMultiTradeViewModel.IsPreviewButtonEnabledPropertyName,
                                BaseMultiTradeViewModel.PreviewButtonTextPropertyName,
                                "IsPlaceButtonVisible",
                                "IsErrorWarningVisible"
                            };

            base.RaisePropertyChanged(names.Select(f => new PropertyChangedEventArgs(f)).ToArray());
            UpdatePreviewConfirmState();
        }

        private void UpdatePreviewConfirmState()
        {
            RaisePropertyChanged("PreviewConfirmState");
            RaisePropertyChanged("PreviewConfirmHeaderText");
        }

        //the toolLayout properties for this tool
        public ToolProperties ToolLayoutProperties { get; set; }

        public Context ToolContext { get; set; }

        /// <summary>
        /// Setting always notifies, even when the value is unchanged, using the cached args.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return this._isBusy;
            }

            set
            {
                this._isBusy = value;
                RaisePropertyChanged(this._isBusyPropertyChangedEvent);
            }
        }

        /// <summary>
        /// True when any row in TradesToPlace has Warning, Error or Cancelled status; the null
        /// checks always pass, since the list getters return a new list.
        /// </summary>
        public bool IsErrorWarningVisible
        {
            get
            {
                return (this.TradesWithWarnings != null && this.TradesWithWarnings.Count > 0) ||
                       (this.TradesWithErrors != null && this.TradesWithErrors.Count > 0);
            }
        }

        #region ILayoutable Implementation

        /// <summary>
        /// The first call seeds rows from preferences. Each call also seeds from LocalContext when
        /// it holds other than one context, or one context with a symbol, and an empty grid gets
        /// one default row. Example: a single LocalContext with a null Symbol seeds nothing, and an
        /// empty LocalContext passes the check but adds nothing. LocalContext must be set before
        /// this runs.
        /// </summary>
        public void ActivatePane()
        {
            // Do this always, no if statement needed as call to PushContext() is made before Activate() only if we need to push a context
            this.ToolLayoutProperties.ToolContext.Clear();

            //Get all trades from preferences for first call of Activate
            if (!this.isSeedingComplete)
            {
                // Seeding enumerates the preference list itself; AddTrade finds each entry by its
                // TradeId, so nothing is added to that list during the enumeration.
                this.SeedTicket(this._multiTradePreferences.ToolContext);
                isSeedingComplete = true;
            }

            //If there are considered multiple contexts sent in from an event or are there are actual entities being dropped in a seeded ticket, seed the ticket!
            if ((this.LocalContext.Count != 1) ||
                (this.LocalContext.Count == 1 && this.LocalContext[0].Symbol != null))
            {
                //need to reference the ToolContext not the ContextViewModel.BaseContext or it the additional contexts wont be seeded
                this.SeedTicket(this.LocalContext);
            }

            //no trades present from preferences, add default trade 
            if (this.Trades.Count == 0)
                this.AddTrade(null);

            foreach (MultiTradeItem trade in this.Trades)
            {
                trade.PostPropertyChanged("TradeDescription");
            }

            // Row descriptions are re-raised above, and NeedViewAction is then reset to Clear.
            NeedViewAction = ViewAction.Clear;
        }

        /// <summary>
        /// Clears the preference ToolContext list, then adds a clone of each open row's context in
        /// _trades order and saves. Handlers on the selection, the trade preferences and each row
        /// are removed, and the rows are disposed. Every command field and the context view model
        /// are then released. _multiTradePreferences is left null, so methods that use preferences
        /// cannot run on this instance afterwards.
        /// </summary>
        public void Deactivate()
        {
            //clear current preferences
            this._multiTradePreferences.ToolContext.Clear();
            
            if (this.SelectedMultiTradeItems != null)
                this.SelectedMultiTradeItems.CollectionChanged -= SelectedTradeItemsCollectionChanged;

            if (this._tradePreferences != null)
                ((INotifyPropertyChanged)this._tradePreferences).PropertyChanged -= OnTradePreferencePropertyChanged;

            //inject this tools tool context back to the preferences, full reset, unwire, dispose
            if (this._trades != null)
            {
                foreach (MultiTradeItem item in this._trades)
                {
                    this._multiTradePreferences.ToolContext.Add(item.ToolLayoutProperties.ToolContext.Clone());
                    item.PropertyChanged -= OnMultiTradeItemPropertyChanged;

                    if (item.TradeItem != null)
                        item.TradeItem.PropertyChanged -= OnTradeItemPropertyChanged;

                    item.Dispose();
                }
            }

            _multiTradePreferences.Update();
            
            //follow through on nullification of dependencies
            this._placeOrderCommand = null;
            this._viewOrdersCommand = null;
            this._addTradeCommand = null;
            this._deleteSelectedTradesCommand = null;
            this._copyTradesCommand = null;
            this._tradeOrderCommand = null;
            this._exportCommand = null;
            this._sortingCommand = null;
            this._selectionChangedCommand = null;
            this._unselectAllCommand = null;
            this._editTradesCommand = null;
            this._multiTradePreferences = null;
            if (_multiTradePreviewLayoutCommand != null) _multiTradePreviewLayoutCommand.Dispose();
            this._multiTradePreviewLayoutCommand = null;
            this._persistSortCommand = null;
            if (_loadSortCommand != null) _loadSortCommand.Dispose();
            this._loadSortCommand = null;
            this._selectionChangedCommand = null;
            this._unselectAllCommand = null;
            if (_columnWidthChangedCommand != null) _columnWidthChangedCommand.Dispose();
            this._columnWidthChangedCommand = null;
            this._multiTradePreviewLayoutCommand = null;
            if (_multiTradeLayoutCommand != null) _multiTradeLayoutCommand.Dispose();
            this._multiTradeLayoutCommand = null;
            this._editTradesCommand = null;
            if (ContextViewModel != null)
            {
                this.ContextViewModel.Dispose();
                this.ContextViewModel = null;
            }

            // Re-raising these makes bindings read them again. Lazily built commands such as
            // SelectionChangedCommand are rebuilt on read, while field-backed ones such as
            // SortingCommand now return null.
            this.RaisePropertyChanged("SelectionChangedCommand");
            this.RaisePropertyChanged("MultiTradeLayoutCommand");
            this.RaisePropertyChanged("PersistSortCommand");
            this.RaisePropertyChanged("SortingCommand");
            this.RaisePropertyChanged("ColumnWidthChangedCommand");
            this.RaisePropertyChanged("MultiTradePreviewLayoutCommand");

            NeedViewAction = ViewAction.Destroy;
        }

        public List<Context> LocalContext { get; set; }

        public string ToolsInUseName { get { return "Multi-Trade"; } }

        /// <summary>
        /// Deactivation is refused while a verify or confirm request has set IsBusy and its reply
        /// has not yet cleared it.
        /// </summary>
        public virtual bool CanDeactivate()
        {
            return !this.IsBusy;
        }

        public ViewAction NeedViewAction
        {
            get
            {
                return this._needViewAction;
            }
            protected set
            {
                this._needViewAction = value;
                this.RaisePropertyChanged("NeedViewAction");
            }
        }

        public bool IsReuseable { get; set; }

        public void SavingToolInLayout()
        {
        }

        #endregion

        /// <summary>
        /// Raises all selection-dependent properties together, reusing the cached args for the
        /// three button properties.
        /// </summary>
        private void SelectedItemsChanged()
        {
            this.RaisePropertyChanged(
                new PropertyChangedEventArgs[] {
                        new PropertyChangedEventArgs("IsSingleValidOrderSelected"),
                        new PropertyChangedEventArgs("AreMultipleOrdersSelected"),
                        new PropertyChangedEventArgs("PlaceOrderTextForContextMenu"),
                        this._isPreviewButtonEnabledPropertyChangedEvent,
                        this._previewButtonTextPropertyChangedEvent,
                        this._isDeleteButtonEnabledPropertyChangedEvent});
        }

        [Import]
        public Lazy<ILog> Logger { get; set; }

        [Import]
        public IContextViewModel ContextViewModel { get; set; }

        [Import]
        public Lazy<IExportManager> ExportManager { get; set; }

        /// <summary>
        /// The setter notifies only on a real change; null and a number count as different values.
        /// </summary>
        public double? MarginForMultiTradeOrderQuoteFields
        {
            get
            {
                return _marginForMultiTradeOrderQuoteFields;
            }
            set
            {
                if (_marginForMultiTradeOrderQuoteFields != value)
                {
                    _marginForMultiTradeOrderQuoteFields = value;
                    RaisePropertyChanged("MarginForMultiTradeOrderQuoteFields");
                }
            }
        }

        public double? TotalOrderValueMargin
        {
            get
            {
                return _totalOrderValueMargin;
            }
            set
            {
                if (_totalOrderValueMargin != value)
                {
                    _totalOrderValueMargin = value;
                    RaisePropertyChanged("TotalOrderValueMargin");
                }
            }
        }

        /// <summary>
        /// Each status list below is a new List built from TradesToPlace on every read, so callers
        /// can delete rows while looping over one.
        /// </summary>
        public List<MultiTradeItem> TradesWithWarnings
        {
            get
            {
                return TradesToPlace
                    .Where(multiTrade => multiTrade.TradeItem.TradeRequestStatus == ResponseStatusCode.Warning)
                    .ToList();
            }
        }

        public bool TradesAreAllErrors
        {
            get { return TradesWithErrors.Count == TradesToPlace.Count; }
        }

        //persisted list of tickets to work on, should be reset from activate
        public List<MultiTradeItem> TradesToPlace {
            // Filled only by PlaceOrderRequest, which also clears it at its start; DeleteTrade
            // removes rows from it as well.
            get { return this._tradesToPlace; }
        }

        /// <summary>
        /// Cancelled rows count as errors here, and so also in TradesAreAllErrors and
        /// TradesErrorMessage.
        /// </summary>
        public List<MultiTradeItem> TradesWithErrors
        {
            get
            {
                return TradesToPlace
                    .Where(multiTrade => multiTrade.TradeItem.TradeRequestStatus == ResponseStatusCode.Error ||
                                         multiTrade.TradeItem.TradeRequestStatus == ResponseStatusCode.Cancelled)
                    .ToList();
            }
        }

        /// <summary>
        /// Sums the estimated commission of Success and Warning rows only.
        /// </summary>
        public double TotalEstimatedCommissions
        {
            get
            {
                return TradesToPlace
                    .Where(multiTrade => multiTrade.TradeItem.TradeRequestStatus == ResponseStatusCode.Warning ||
                                         multiTrade.TradeItem.TradeRequestStatus == ResponseStatusCode.Success)
                    .Select(multiTrade => multiTrade.TradeItem.EstimatedCommission)
                    .Sum();
            }
        }

        /// <summary>
        /// Buy-side actions count their TotalCost as negative, and every other action counts its
        /// NetProceeds, then the absolute value of the sum is returned. Example: a Buy costing 1000
        /// and a Sell netting 400 sum to -600, which returns 600. A row with no TradeAction counts
        /// its NetProceeds.
        /// </summary>
        public double TotalEstimatedOrderValue
        {
            get
            {
                return Math.Abs(TradesToPlace
                    .Where(multiTrade => multiTrade.TradeItem.TradeRequestStatus == ResponseStatusCode.Warning ||
                                         multiTrade.TradeItem.TradeRequestStatus == ResponseStatusCode.Success)
                    .Select(multiTrade => (multiTrade.TradeItem.TradeAction != null &&
                                           (Trade.Actions.Buy.Equals(multiTrade.TradeItem.TradeAction.Key) ||
                                            Trade.Actions.BuyToOpen.Equals(multiTrade.TradeItem.TradeAction.Key) ||
                                            Trade.Actions.BuyToClose.Equals(multiTrade.TradeItem.TradeAction.Key) ||
                                            Trade.Actions.BuyToCover.Equals(multiTrade.TradeItem.TradeAction.Key))) ?
                                        -1 * multiTrade.TradeItem.TotalCost : multiTrade.TradeItem.NetProceeds)
                    .Sum());
            }
        }

        /// <summary>
        /// Success only, whereas TradesSuccessful below also includes Warning rows.
        /// </summary>
        public List<MultiTradeItem> TradesWithSuccess
        {
            get
            {
                return TradesToPlace
                    .Where(multiTrade => multiTrade.TradeItem.TradeRequestStatus == ResponseStatusCode.Success)
                    .ToList();
            }
        }
        public List<MultiTradeItem> TradesSuccessful
        {
            get
            {
                return TradesToPlace
                    .Where(multiTrade => multiTrade.TradeItem.TradeRequestStatus == ResponseStatusCode.Success ||
                                         multiTrade.TradeItem.TradeRequestStatus == ResponseStatusCode.Warning)
                    .ToList();
            }
        }

        [Import]
        public Lazy<IMultiTradeProxyService> MultiTradeService { get; set; }

        /// <summary>
        /// Resets the state and the placement list, then takes either the single row passed or the
        /// selected rows. It picks the starting state from the skip preferences and prepares each
        /// row that passes PerformValidation. The InProgress rows go out as one verify request.
        /// Rows that fail validation are left out of TradesToPlace, and if no row ends up
        /// InProgress the preview is shown without a request.
        /// </summary>
        private void PlaceOrderRequest(object commandParamter)
        {
            //reset anything in place
            this.PreviewConfirmState = PreviewConfirmStateEnum.Preview;
            this._tradesToPlace.Clear();
            this.UpdatePreviewConfirmFields();

            //look for the trade
            List<MultiTradeItem> items = new List<MultiTradeItem>();

            // Selected rows are taken by walking Trades, so they keep the order of the row list
            // rather than the order in which they were selected.
            if (commandParamter is MultiTradeItem)
                items.Add((MultiTradeItem)commandParamter);
            else
                items.AddRange(this.Trades.Where(t => this.SelectedTrades.Contains(t)));

            if (items.Count > 0)
            {
                //if Skips are set then we need to change state for several reasons
                bool isSkipPreviewOn = SkipPreview;
                bool isSkipConfirmOn = SkipConfirm;

                // Example: both skips on gives SkipBoth, skip-preview alone gives Confirm, and
                // skip-confirm alone leaves the Preview state set above.
                if (isSkipPreviewOn && isSkipConfirmOn == true)
                {
                    //going to prepare the trade data as if we are coming from preview
                    PreviewConfirmState = PreviewConfirmStateEnum.SkipBoth;
                }
                else if (isSkipPreviewOn)
                {
                    //going to prepare trade data as if we are coming from confirm
                    PreviewConfirmState = PreviewConfirmStateEnum.Confirm;
                }

                foreach (MultiTradeItem item in items)
                {
                    item.SetTradeOrderTaxLots();

                    if (item.PerformValidation())
                    {
                        item.UpdateTradeStateAndOperation();

                        //I'm going to stop reusing a status so I don't have to worry about using screwed up tradeItem statuses.
                        item.TradeItem.TradeRequestStatus = ResponseStatusCode.InProgress;
                        item.TradeItem.StatusMessage = string.Empty;
                        // IsSOP and IsSOC record the skip preferences on each trade as they were
                        // when placement began.
                        item.TradeItem.IsSOP = isSkipPreviewOn;
                        item.TradeItem.IsSOC = isSkipConfirmOn;

                        // Custom time-in-force is reclassified by comparing the chosen expiration
                        // with market close; rows missing either the GTC date or the time keep
                        // Custom unchanged.
                        if (Trade.TIFs.Custom == item.TradeItem.TIF.Key)
                        {
                            DateTime? time = item.GTCDate;
                            if (time != null && item.GTCTime != null)
                            {
                                item.TradeItem.GtcExpirationDate = time.Value;
                                item.TradeItem.GtcExpirationTime = item.GTCTime.DateTimeItem;

                                DateTime expirationDate = (DateTime)item.TradeItem.GtcExpirationDate;
                                // The expiration is rebuilt from the date part plus the hour,
                                // minute and second of the time, so milliseconds are dropped
                                // before comparing with market close.
                                DateTime gtcExpirationAndTimeFilled = new DateTime(expirationDate.Year, expirationDate.Month, expirationDate.Day, ((DateTime)item.TradeItem.GtcExpirationTime).Hour, ((DateTime)item.TradeItem.GtcExpirationTime).Minute, ((DateTime)item.TradeItem.GtcExpirationTime).Second);

                                // GetMarketCloseDateTime must return a value here, since .Value on
                                // a null result throws. Example with a 16:00 close on the
                                // expiration day: an expiration at 16:00 becomes Day, 13:00 is
                                // labelled Custom Day, and a later expiration goes to the branches
                                // below.
                                DateTime marketCloseDateTime = item.SessionModelData.GetMarketCloseDateTime().Value;
                                if (marketCloseDateTime == gtcExpirationAndTimeFilled)
                                    item.TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(tif => tif.Key == Trade.TIFs.Day);
                                else if (marketCloseDateTime > gtcExpirationAndTimeFilled)
                                    item.TradeItem.TIF.CustomAbbreviation = "Custom Day";
                                else if (marketCloseDateTime < gtcExpirationAndTimeFilled)
                                {
                                    // While that close is still after CurrentDate, a later
                                    // expiration is compared with GetTradingDayCloseto180Day, and
                                    // an exact match becomes GoodTilCancelled. Once the close is
                                    // before CurrentDate, it is compared with the next trading
                                    // day's close instead. A match gives Day, an earlier time
                                    // Custom Day and a later time Custom GTC.
                                    if (marketCloseDateTime > item.CurrentDate)
                                    {
                                        DateTime newDateTime = item.GetTradingDayCloseto180Day();

                                        if (gtcExpirationAndTimeFilled == newDateTime)
                                            item.TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(tif => tif.Key == Trade.TIFs.GoodTilCancelled);
                                        else
                                            item.TradeItem.TIF.CustomAbbreviation = "Custom GTC";
                                    }
                                    else if (marketCloseDateTime < item.CurrentDate)
                                    {
                                        DateTime? nextTradingday = item.GetNextTradingDay();
                                        DateTime marketCloseDateNextTradingDay = item.SessionModelData.GetMarketCloseDateTime(nextTradingday).Value;

                                        if (gtcExpirationAndTimeFilled == marketCloseDateNextTradingDay)
                                            item.TradeItem.TIF = Trade.AllTIFList.FirstOrDefault(tif => tif.Key == Trade.TIFs.Day);
                                        else if (gtcExpirationAndTimeFilled < marketCloseDateNextTradingDay)
                                            item.TradeItem.TIF.CustomAbbreviation = "Custom Day";
                                        else if (gtcExpirationAndTimeFilled > marketCloseDateNextTradingDay)
                                            item.TradeItem.TIF.CustomAbbreviation = "Custom GTC";
                                    }
                                }
                            }
                        }

                        //Set GtcExpirationAlertDate if there are valid configurations.
                        if (item.TradeItem.GtcExpirationDate != null)
                        {
                            // The alert date is set only when the alert-days preference is
                            // positive, the TIF is still Custom or GoodTilCancelled after the
                            // reclassification above, and the computed day falls after
                            // CurrentDate. A TIF changed to Day gets no alert.
                            var days = this.OrderPreferences.Value.OrderNearingExpirationAlertDays;

                            if (days > 0)
                            {
                                if (Trade.TIFs.Custom == item.TradeItem.TIF.Key ||
                                Trade.TIFs.GoodTilCancelled == item.TradeItem.TIF.Key)
                                {
                                    DateTime gtcAlertExpirationDay = item.CalculateGtcAlertExpirationDay((DateTime)item.TradeItem.GtcExpirationDate, days);

                                    if (gtcAlertExpirationDay > item.CurrentDate)
                                        item.TradeItem.GtcExpirationAlertDate = gtcAlertExpirationDay;
                                }
                            }
                        }
                        // One row that cannot be placed forces the whole batch back to Preview,
                        // but that row is still added to TradesToPlace.
                        if (!item.ValidateTradeCanBePlaced())
                            PreviewConfirmState = PreviewConfirmStateEnum.Preview;

                        this._tradesToPlace.Add(item);
                    }
                }

                if (_tradesToPlace.Count > 0)
                {
                    // Only rows still InProgress are sent; ToList below fixes that set when the
                    // request is built, and the other rows stay in TradesToPlace.
                    var validTrades = this._tradesToPlace.Where(t => t.TradeItem.TradeRequestStatus == ResponseStatusCode.InProgress);

                    if (validTrades.FirstOrDefault() != null)
                    {
                        IsBusy = true;

                        var verifyRequest = new Request<List<MultiTradeItem>, ResponseWrapper<List<MultiTradeItem>>>(validTrades.ToList(),
                            OnVerifyMultiTradeRequestComplete);
                        verifyRequest.Invoke(MultiTradeService.Value);
                    }
                    else
                    {
                        // With nothing to verify, ShowMultiTradePreview runs on the rows' current
                        // statuses.
                        ShowMultiTradePreview();
                    }
                }
            }
        }

        /// <summary>
        /// Source of TradeIds. It starts at 0, so the first row gets 1, and it grows by one for
        /// every row GetNewMultiTradeItem creates, including the extra row CopyTradesCommand builds
        /// for its display order.
        /// </summary>
        private long _tradeCounter;
    }
}
