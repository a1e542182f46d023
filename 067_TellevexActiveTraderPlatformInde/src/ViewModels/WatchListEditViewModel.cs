/*
 * Runs the dialog that creates a watch list or edits one. ActivatePane reads the list to edit and
 * copies of its rows from the first LocalContext entry, fills WatchListItems and adds one blank
 * row; typing a symbol into the last row adds the next blank row. TryUpdateWatchListCommand checks
 * the entry, reads the existing lists from the watch list service and saves unless another list
 * has the same trimmed name, ignoring case. On such a clash it stops and keeps that list in
 * _listToReplace, so a later UpdateWatchListCommand writes the entry over it. Every path ends in
 * Finish, which sets SaveError before IsBusy turns false.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows.Input;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.Common.PAL;
    using Tellevex.Kali.CommonUI.PAL;

    /// <summary>
    /// The create/edit watch list dialog (WatchListCreateEditView). The watch list tool activates it
    /// with, for an edit, the list under "WatchListToEdit" and copies of its rows under
    /// "WatchListEditItems". Try checks the entry (a name, at least one symbol, known symbols, a name
    /// no other list has) and saves; a name that another list has is saved only through Update, after
    /// the user has agreed to replace that list. Rows whose symbol was cleared are left out.
    /// </summary>
    [Export(typeof(IWatchListEditViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class WatchListEditViewModel : ObservableObject, IWatchListEditViewModel, IActivate
    {
        private readonly IWatchListService _watchListService;
        private readonly IQuoteService _quoteService;
        /// <summary>
        /// False when no user configuration is imported; handed to every blank row this dialog
        /// makes.
        /// </summary>
        private readonly bool _isInternationalEnabled;
        /// <summary>
        /// Null in create mode. Its SequenceId keeps the list from clashing with its own name.
        /// </summary>
        private WatchList _watchListToEdit;
        /// <summary>
        /// Reset at the start of each TryUpdateWatchList and set only when another list has the
        /// entered name. UpdateWatchList saves into it ahead of _watchListToEdit.
        /// </summary>
        private WatchList _listToReplace;
        private string _watchListName;
        private bool _isCreate = true;
        private bool _isBusy;
        private string _errorMessage;
        private WatchList _newWatchList;
        private bool _watchListNameAlreadyExists;
        private WatchListError _saveError;
        private ICommand _tryUpdateWatchListCommand;
        private ICommand _updateWatchListCommand;
        private ICommand _cancelUpdateWatchListCommand;

        [ImportingConstructor]
        public WatchListEditViewModel([Import] IWatchListService watchListService, [Import] IQuoteService quoteService, [Import] UserConfigurationModel userConfig)
        {
            _watchListService = watchListService;
            _quoteService = quoteService;
            // A missing configuration counts as not entitled rather than failing the import.
            _isInternationalEnabled = userConfig != null && userConfig.IsMultiCurrencyEntitled;
            WatchListItems = new ObservableCollection<CustomWatchListItemData>();
            LocalContext = new List<Context>();
        }

        /// <summary>
        /// The rows of the dialog's grid.
        /// </summary>
        public ObservableCollection<CustomWatchListItemData> WatchListItems { get; private set; }

        #region IWatchListEditViewModel

        public string WatchListName
        {
            get { return _watchListName; }
            set
            {
                _watchListName = value;
                RaisePropertyChanged("WatchListName");
            }
        }

        public bool IsCreate
        {
            get { return _isCreate; }
            set
            {
                _isCreate = value;
                RaisePropertyChanged("IsCreate");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Set only after the service reports success, and before Finish, so it is ready when
        /// SaveError and IsBusy notify.
        /// </summary>
        public WatchList NewWatchList
        {
            get { return _newWatchList; }
            private set
            {
                _newWatchList = value;
                RaisePropertyChanged("NewWatchList");
            }
        }

        public bool WatchListNameAlreadyExists
        {
            get { return _watchListNameAlreadyExists; }
            set
            {
                _watchListNameAlreadyExists = value;
                RaisePropertyChanged("WatchListNameAlreadyExists");
            }
        }

        public WatchListError SaveError
        {
            get { return _saveError; }
            set
            {
                _saveError = value;
                RaisePropertyChanged("SaveError");
            }
        }

        public ICommand TryUpdateWatchListCommand
        {
            // Created once on first read and cached; the command parameter is ignored.
            get { return _tryUpdateWatchListCommand ?? (_tryUpdateWatchListCommand = new RelayCommand<object>(o => TryUpdateWatchList())); }
        }

        public ICommand UpdateWatchListCommand
        {
            // Runs UpdateWatchList directly. That re-checks the entry but not the names, so after
            // a clash it saves into _listToReplace.
            get { return _updateWatchListCommand ?? (_updateWatchListCommand = new RelayCommand<object>(o => UpdateWatchList())); }
        }

        public ICommand CancelUpdateWatchListCommand
        {
            get
            {
                // Cancel only acts on the rows; the name, the error state and _listToReplace stay
                // as they are.
                return _cancelUpdateWatchListCommand ?? (_cancelUpdateWatchListCommand = new RelayCommand<object>(o =>
                {
                    WatchListItems.CancelUpdates();
                    WatchListItems.UnsubscribeFromServices();
                }));
            }
        }

        #endregion

        #region IActivate

        /// <summary>
        /// Set by the activator before ActivatePane runs; only its first Context is read.
        /// </summary>
        public List<Context> LocalContext { get; set; }

        public void ActivatePane()
        {
            // An empty or null list leaves context null, which gives create mode with no rows.
            var context = LocalContext != null && LocalContext.Count > 0 ? LocalContext[0] : null;
            // A value of another type becomes null through as, which also means create mode.
            _watchListToEdit = context == null ? null : context["WatchListToEdit"] as WatchList;
            var editItems = context == null ? null : context["WatchListEditItems"] as IEnumerable<CustomWatchListItemData>;

            IsCreate = _watchListToEdit == null;
            WatchListName = _watchListToEdit == null ? string.Empty : _watchListToEdit.Name;
            // Cleared first so that activating the dialog again does not append to rows from the
            // last use.
            WatchListItems.Clear();
            if (editItems != null)
            {
                // Rows from the context are added as given and are not hooked to
                // OnRowPropertyChanged; only rows made by AddBlankRow are hooked.
                foreach (var item in editItems)
                {
                    WatchListItems.Add(item);
                }
            }

            // Editing a list of 3 rows gives 4 grid rows, the last one blank.
            AddBlankRow();
        }

        public void Deactivate()
        {
            WatchListItems.UnsubscribeFromServices();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks the entry; when it passes and no other list has the name, saves it. The outcome is
        /// in SaveError when IsBusy turns false again.
        /// </summary>
        private void TryUpdateWatchList()
        {
            // The clash flag and _listToReplace are reset so that a clash from an earlier try does
            // not carry over into this one.
            IsBusy = true;
            WatchListNameAlreadyExists = false;
            _listToReplace = null;

            var error = CheckEntry();
            if (error != WatchListError.None)
            {
                Finish(error);
                return;
            }

            // The request sends no argument, and the response is read as the existing lists.
            // IsBusy stays true until the callback calls Finish.
            new Request<object, ResponseWrapper<ReadOnlyObservableCollection<WatchList>>>(null, response =>
            {
                // A missing result and a Failure status both end as WatchListCannotBeSaved.
                if (response.Result == null || response.Result.Status == ResponseStatusCode.Failure)
                {
                    Finish(WatchListError.WatchListCannotBeSaved);
                    return;
                }

                var name = WatchListName.Trim();
                // Example: editing list 7 "Tech" and keeping that name finds no clash. If list 9
                // is named " tech ", trimming and ignoring case make it match, so list 9 becomes
                // _listToReplace.
                _listToReplace = response.Result.Response == null ? null : response.Result.Response.FirstOrDefault(w =>
                    w != null && string.Equals(w.Name == null ? null : w.Name.Trim(), name, StringComparison.OrdinalIgnoreCase) &&
                    (_watchListToEdit == null || w.SequenceId != _watchListToEdit.SequenceId));

                if (_listToReplace != null)
                {
                    WatchListNameAlreadyExists = true;
                    Finish(WatchListError.WatchListNameExists);
                    return;
                }

                // There is no clash, so the save goes ahead at once; the user is not asked
                // anything.
                UpdateWatchList();
            }).Invoke(_watchListService);
        }

        private WatchListError CheckEntry()
        {
            if (string.IsNullOrWhiteSpace(WatchListName))
            {
                return WatchListError.NoWatchListNameEntered;
            }

            // Rows with an empty symbol, including the trailing blank row and rows whose symbol
            // was cleared, take no part in the checks.
            var rows = WatchListItems.Where(i => !string.IsNullOrEmpty(i.Symbol)).ToList();
            if (rows.Count == 0)
            {
                return WatchListError.NoSymbolEntered;
            }

            // Only rows that have a symbol are tested, so an erroring row left empty does not
            // block the save.
            if (rows.Any(i => i.HasErrors))
            {
                return WatchListError.UnknownSymbolEntered;
            }

            return WatchListError.None;
        }

        /// <summary>
        /// Saves the entry: a new list is added, an edited list (or the list whose name the user
        /// agreed to replace) is sent whole with its new name and rows.
        /// </summary>
        private void UpdateWatchList()
        {
            IsBusy = true;

            // Checked again because the update command reaches this method without passing through
            // TryUpdateWatchList.
            var error = CheckEntry();
            if (error != WatchListError.None)
            {
                Finish(error);
                return;
            }

            // A clash target wins over the edited list. Example: editing list 7 and renaming it to
            // the name of list 9 sends an Edit for SequenceId 9, and list 7 is not touched. With
            // neither set, the list is new.
            var target = _listToReplace ?? _watchListToEdit;
            // Row order is kept, and empty rows are left out, as in CheckEntry.
            var items = new ObservableCollection<WatchListItem>(
                WatchListItems.Where(i => !string.IsNullOrEmpty(i.Symbol)).Select(i => i.GetUpdatedWatchListItem()));

            // SequenceId stays null for an Add; the stored name is trimmed, as in the clash check.
            var watchList = new WatchList
            {
                SequenceId = target == null ? null : target.SequenceId,
                Name = WatchListName.Trim(),
                WatchListItems = items
            };

            var request = new WatchListRequest
            {
                Operation = target == null ? WatchListOperationType.Add : WatchListOperationType.Edit,
                WatchList = watchList
            };

            new Request<WatchListRequest, ResponseWrapper<bool>>(request, response =>
            {
                if (response.Result == null || response.Result.Status == ResponseStatusCode.Failure)
                {
                    Finish(WatchListError.WatchListCannotBeSaved);
                    return;
                }

                // The list as sent is kept; nothing from the service's response is copied into it.
                NewWatchList = watchList;
                Finish(WatchListError.None);
            }).Invoke(_watchListService);
        }

        /// <summary>
        /// Keeps one empty row at the end of the grid for the next symbol.
        /// </summary>
        private void AddBlankRow()
        {
            var row = new CustomWatchListItemData(_quoteService, _isInternationalEnabled);
            // The handler is never removed; the row lives only as long as the collection holds it.
            row.PropertyChanged += OnRowPropertyChanged;
            WatchListItems.Add(row);
        }

        private void OnRowPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var row = sender as CustomWatchListItemData;
            // Only a non-empty symbol on the current last row adds a row. Typing into an earlier
            // row adds nothing, and clearing a symbol never removes a row.
            if (e.PropertyName == "Symbol" && row != null && !string.IsNullOrEmpty(row.Symbol) && WatchListItems.LastOrDefault() == row)
            {
                AddBlankRow();
            }
        }

        private void Finish(WatchListError error)
        {
            // SaveError is set first, so a handler reacting to IsBusy turning false already sees
            // the outcome.
            SaveError = error;
            IsBusy = false;
        }

        #endregion
    }
}
