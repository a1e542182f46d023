namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Dynamic;
    using System.Linq;
    using System.Windows.Input;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
    using Tellevex.Kali.Common.Abstractions;
    using Tellevex.Kali.CommonUI.PAL;

    /// <summary>
    /// History settings view model
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HistorySettingsViewModel : ValidatingObservableObject, ISettingsViewModel
    {
        #region Private Data Members

        /// <summary>
        /// Preference service
        /// </summary>
        private IPreferenceService _preferenceService;

        /// <summary>
        /// Restore default command
        /// </summary>
        private ICommand _restoreDefaultCommand;

        /// <summary>
        /// All available columns
        /// </summary>
        private ObservableCollection<IShuttleBoxItem> _availableColumns;

        /// <summary>
        /// Selected columns
        /// </summary>
        private ObservableCollection<IShuttleBoxItem> _selectedColumns;

        /// <summary>
        /// History settings cache
        /// </summary>
        private HistoryPreferencesCache _historyPreferencesCache;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the HistorySettingsViewModel class.
        /// </summary>
        /// <param name="historyPreferences">History preference</param>
        /// <param name="preferenceService">Preference service instance</param>
        [ImportingConstructor]
        public HistorySettingsViewModel(IHistoryPreferences historyPreferences, IPreferenceService preferenceService)
        {
            this._preferenceService = preferenceService;

            // The toggle properties read and write through this cache, so it must be set before
            // any binding reads them.
            this._historyPreferencesCache = new HistoryPreferencesCache(historyPreferences);

            this._restoreDefaultCommand = new RelayCommand<object>(this.OnRestoreDefault);

            this._selectedColumns = new ObservableCollection<IShuttleBoxItem>();

            // GetAllColumns is called again on restore. That gives a fresh set of items whose
            // IsSelected values serve as the defaults, separate from these working items.
            this._availableColumns = new ObservableCollection<IShuttleBoxItem>(HistoryColumnNames.GetAllColumns());

            // This must run after both collections are created, because it fills SelectedColumns
            // from AvailableColumns.
            this.InitializeHistoryPreferences();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the available columns.
        /// </summary>
        /// <value>The available columns.</value>
        public ObservableCollection<IShuttleBoxItem> AvailableColumns
        {
            get
            {
                return this._availableColumns;
            }

            set
            {
                if (value != this._availableColumns)
                {
                    this._availableColumns = value;
                    this.RaisePropertyChanged("AvailableColumns");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected columns.
        /// </summary>
        /// <value>The selected columns.</value>
        public ObservableCollection<IShuttleBoxItem> SelectedColumns
        {
            get
            {
                return this._selectedColumns;
            }

            set
            {
                if (value != this._selectedColumns)
                {
                    this._selectedColumns = value;
                    this.RaisePropertyChanged("SelectedColumns");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show journaling transactions.
        /// </summary>
        /// <value>
        /// A valuer indicating whether show journaling transactions.
        /// </value>
        public bool ShowJournalingTransactions
        {
            get
            {
                return this._historyPreferencesCache.HistorySettings.ShowJournalingTransactions;
            }

            set
            {
                // This changes only the cached settings; nothing is saved until UpdatePreference
                // calls Update.
                this._historyPreferencesCache.HistorySettings.ShowJournalingTransactions = value;
                this.RaisePropertyChanged("ShowJournalingTransactions");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show settlement in core accounts.
        /// </summary>
        /// <value>
        /// A valuer indicating whether show settlement in core accounts.
        /// </value>
        public bool ShowSettlementInCoreAccounts
        {
            get
            {
                return this._historyPreferencesCache.HistorySettings.ShowSettlementInCoreAccounts;
            }

            set
            {
                this._historyPreferencesCache.HistorySettings.ShowSettlementInCoreAccounts = value;
                this.RaisePropertyChanged("ShowSettlementInCoreAccounts");
            }
        }

        /// <summary>
        /// Gets the restore default command.
        /// </summary>
        /// <value>The restore default command.</value>
        public ICommand RestoreDefaultCommand
        {
            get
            {
                return this._restoreDefaultCommand;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Command to restore the default preference
        /// </summary>
        /// <param name="obj">command parameter</param>
        private void OnRestoreDefault(object obj)
        {
            // Every column is cleared first so that only the default selection from GetAllColumns
            // stays selected afterwards. SelectedColumns is not changed here; only the IsSelected
            // flags change.
            foreach (var column in this.AvailableColumns)
            {
                column.IsSelected = false;                
            }

            foreach (var defaultColumn in Preferences.HistoryColumnNames.GetAllColumns())
            {
                // Single throws if no available column's Text matches a default ColumnID, or if
                // two of them match. Text is compared here, while initialization compares
                // ColumnID.
                this.AvailableColumns.Single(i => i.Text.Equals(defaultColumn.ColumnID)).IsSelected = defaultColumn.IsSelected;
            }
        }

        /// <summary>
        /// Initializes current and last saved history columns preferences.
        /// </summary>
        private void InitializeHistoryPreferences()
        {
            // If the cache or its column list is null, no column is selected and SelectedColumns
            // stays empty.
            if (this._historyPreferencesCache != null && this._historyPreferencesCache.HistoryColumns != null)
            {
                // GetAllColumns may return items that are already selected by default, so they are
                // cleared before the saved preferences are applied.
                foreach (var column in this.AvailableColumns)
                {
                    column.IsSelected = false;                    
                }

                // The outer loop walks the saved preferences, so SelectedColumns follows the saved
                // column order. A ColumnID saved twice adds the same column twice.
                foreach (var historyColumnPreference in this._historyPreferencesCache.HistoryColumns)
                {
                    foreach (var column in this.AvailableColumns)
                    {
                        // This assumes every available column implements IHistoryColumnInfo; the
                        // cast throws otherwise.
                        if (((IHistoryColumnInfo)column).ColumnID == historyColumnPreference.ColumnID)
                        {
                            column.IsSelected = true;
                            this.SelectedColumns.Add(column);
                        }
                    }
                }
            }
        }
        #endregion

        #region ISettingsViewModel Members

        /// <summary>
        /// Update preference
        /// </summary>
        /// <returns>
        /// Whether successfully updated
        /// </returns>
        public virtual bool UpdatePreference()
        {
            // Returns false only when no cache exists. Otherwise it reports true without checking
            // the service response.
            if (this._historyPreferencesCache != null)
            {
                // Rebuilds the saved column list in the order of SelectedColumns, so column order
                // follows the selection. The width for each column is looked up in the list being
                // replaced, so a column saved at width 120 keeps 120. A newly added column gets
                // the default int width of 0. The cast to HistoryColumnInfo throws if a selected
                // item is another IShuttleBoxItem type.
                this._historyPreferencesCache.HistoryColumns = SelectedColumns
                    .Select(s => ((HistoryColumnInfo)s).ColumnID)
                    .ToArray()
                    .Select(c => new HistoryColumnPreference { ColumnID = c, ColumnWidth = this._historyPreferencesCache.HistoryColumns.Where(o => o.ColumnID == c).Select(o => o.ColumnWidth).FirstOrDefault() })
                    .ToList();
                // The cache must hold the new columns before Update runs, because the preference
                // service request is sent only after this call.
                this._historyPreferencesCache.Update();

                var request = new Request<object, ResponseWrapper<bool>>();

                request.Invoke((IService<object, ResponseWrapper<bool>>)this._preferenceService);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Can Apply and Cancel
        /// </summary>
        /// <returns>
        /// Whether the apply can happen
        /// </returns>
        public bool CanApply()
        {
            // Apply and Cancel are always allowed for this panel.
            return true;
        }
        #endregion
    }
}
