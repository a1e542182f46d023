/*
 * Stores the History view's user preferences (grid settings, column layout, sort order and
 * selected transaction filter) through the indexer inherited from BasePreferenceData, keyed by a
 * preference type and a name. Each getter falls back to a built-in default when nothing usable is
 * stored, writing that default through the setter and reading it back. HistoryPreferencesCache
 * gives a dialog detached copies of these values to edit, and its Update pushes them back through
 * the setters.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences
{
    /// <summary>
    /// Exported to MEF as IHistoryPreferences with a shared creation policy, so importers from one
    /// container get the same instance and the same stored preference objects.
    /// </summary>
    [Export(typeof(IHistoryPreferences))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HistoryPreferences : BasePreferenceData, IHistoryPreferences
    {
        // Base Preferences
        private const string PREF_SETTINGS = "HistorySettings";
        private const string PREF_COLUMNS = "HistoryColumns";
        private const string PREF_SORTEDBY = "HistorySortedBy";
        private const string PREF_SELECTEDTRANSACTIONFILTER = "SelectedTransactionFilter";
        private const string DefaultColumnID = "Date";
        private const string DefaultTransactionFilter = "All Activity";
        /// <summary>
        /// Every read and write in this class uses this one type, so all four values live under
        /// base_default.
        /// </summary>
        private PreferenceType defaultType = PreferenceType.base_default;

        [ImportingConstructor]
        public HistoryPreferences(
            [Import] IPreferenceDataStore preferenceDataStore,
            [Import] ILog logger
            )
            : base(preferenceDataStore, logger, true)
        {

        }

        [System.Runtime.Serialization.DataMember(Name = "settings")]
        public HistorySettingsPreference HistorySettings
        {
            get
            {
                // If nothing is stored, or the stored value is not a HistorySettingsPreference so
                // the as cast gives null, the default with one locked column is written and read
                // again.
                var settings = GetBaseSettings();

                // Base preference user default for Settings is not set. Initialize Users base pref to the base default one. 
                if (settings == null)
                {
                    RestoreSettingsToDefault();
                    settings = GetBaseSettings();
                }

                return settings;
            }
            set
            {
                // Writes only when the new value differs from the stored one under !=, so
                // assigning back the object the getter returned stores nothing.
                var currentSettings = GetBaseSettings();
                if (currentSettings != value)
                {
                    this[defaultType, PREF_SETTINGS] = value;
                }
            }
        }

        [System.Runtime.Serialization.DataMember(Name = "columns")]
        public List<HistoryColumnPreference> HistoryColumns
        {
            get
            {
                // Same pattern as HistorySettings: a missing or wrongly typed value is replaced by
                // the catalogue's default columns with their widths.
                var columns = GetBaseColumns();

                // Base preference user default for columns is not set. Initialize Users base pref to the base default one. 
                if (columns == null)
                {
                    RestoreColumnsToDefault();
                    columns = GetBaseColumns();
                }

                return columns;
            }
            set
            {
                var currentBaseHistoryColumnBaseSettings = GetBaseColumns();
                if (currentBaseHistoryColumnBaseSettings != value)
                {
                    this[defaultType, PREF_COLUMNS] = value;
                }
            }
        }

        [System.Runtime.Serialization.DataMember(Name = "sortedBy")]
        public List<HistorySortedColumnPreference> HistorySortedBy
        {
            get
            {
                // Same pattern again; the default sort is a single entry, Date descending.
                var sortedBy = GetBaseSortedBy();

                // Base preference user default for sorting is not set. Initialize Users base pref to the base default one. 
                if (sortedBy == null)
                {
                    RestoreSortToDefault();
                    sortedBy = GetBaseSortedBy();
                }

                return sortedBy;
            }
            set
            {
                var currentBaseHistorySortedByBaseSettings = GetBaseSortedBy();
                if (currentBaseHistorySortedByBaseSettings != value)
                {
                    this[defaultType, PREF_SORTEDBY] = value;
                }
            }
        }

        /// <summary>
        /// Resets all four values: the filter becomes "All Activity" and the other three are
        /// replaced with new default objects through their setters.
        /// </summary>
        public void RestoreToDefault()
        {
            SelectedTransactionFilter = DefaultTransactionFilter;
            RestoreSettingsToDefault();
            RestoreColumnsToDefault();
            RestoreSortToDefault();
        }

        /// <summary>
        /// Copies the given values into the objects already stored rather than replacing them, then
        /// calls UpdatePreference for base_default. Callers may pass the very objects the getters
        /// return, and each != guard then skips the copy. For the lists this matters: if
        /// columnPreferences were the stored list itself, Clear would empty it before AddRange read
        /// it, leaving no columns.
        /// </summary>
        public void Update(HistorySettingsPreference settings, List<HistoryColumnPreference> columnPreferences, List<HistorySortedColumnPreference> sortedColumnPreferences)
        {
            if (HistorySettings != settings)
            {
                HistorySettings.LockedColumnCount = settings.LockedColumnCount;
                HistorySettings.ShowJournalingTransactions = settings.ShowJournalingTransactions;
                HistorySettings.ShowSettlementInCoreAccounts = settings.ShowSettlementInCoreAccounts;
            }
            if (HistoryColumns != columnPreferences)
            {
                HistoryColumns.Clear();
                HistoryColumns.AddRange(columnPreferences);
            }
            if (HistorySortedBy != sortedColumnPreferences)
            {
                HistorySortedBy.Clear();
                HistorySortedBy.AddRange(sortedColumnPreferences);
            }
            UpdatePreference(defaultType);
        }
        [System.Runtime.Serialization.DataMember(Name = "selectedTransactionFilter")]
        public string SelectedTransactionFilter
        {
            get
            {
                // A missing, non-string, empty or whitespace value reads as "All Activity"; that
                // default is returned but not written to the store.
                var filter = this[defaultType, PREF_SELECTEDTRANSACTIONFILTER] as string;
                if (string.IsNullOrWhiteSpace(filter))
                { return DefaultTransactionFilter; }
                return filter;
            }
            set
            {
                var currentFilter = this[defaultType, PREF_SELECTEDTRANSACTIONFILTER] as string;
                if (currentFilter != value)
                {
                    this[defaultType, PREF_SELECTEDTRANSACTIONFILTER] = value;
                }
            }
        }

        #region Callback to re-initialize and store default preferences

        private void RestoreSettingsToDefault()
        {
            HistorySettings = new HistorySettingsPreference() { LockedColumnCount = 1 };
        }

        private HistorySettingsPreference GetBaseSettings()
        {
            return this[defaultType, PREF_SETTINGS] as HistorySettingsPreference;
        }

        private void RestoreColumnsToDefault()
        {
            // ToList runs the catalogue query once; with the catalogue as shown this gives nine
            // entries, Date through Type, each with its XML width, such as Date at 79.
            HistoryColumns = (from c in HistoryColumnNames.GetAllColumns() where c.IsSelected select new HistoryColumnPreference() { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth }).ToList();
        }

        private List<HistoryColumnPreference> GetBaseColumns()
        {
            return this[defaultType, PREF_COLUMNS] as List<HistoryColumnPreference>;
        }

        private void RestoreSortToDefault()
        {
            // HistoryPreferencesCache declares its own DefaultColumnID and default sort, so the
            // two must be changed together to stay in step.
            HistorySortedBy = new List<HistorySortedColumnPreference>() { new HistorySortedColumnPreference() { ColumnID = DefaultColumnID, SortOrder = ListSortDirection.Descending } };
        }

        private List<HistorySortedColumnPreference> GetBaseSortedBy()
        {
            return this[defaultType, PREF_SORTEDBY] as List<HistorySortedColumnPreference>;
        }

        #endregion
    }

    /// <summary>
    /// This helper class holds all user preference in a cache local to the differed History dialog view
    /// and view model.  When the Update() method is called it will set back all cached preference onto 
    /// the HistoryPreference object.
    /// </summary>
    public class HistoryPreferencesCache
    {
        public const string DefaultColumnID = "Date";
        private IHistoryPreferences _originalHistoryPreferences;

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryPreferencesCache"/> class.
        /// </summary>
        /// <param name="historyPref">The history pref.</param>
        public HistoryPreferencesCache(IHistoryPreferences historyPref)
        {
            // Kept so Update can write back to it. The values below are copied into new objects
            // field by field, so edits made through the cache leave historyPref untouched until
            // Update runs.
            _originalHistoryPreferences = historyPref;
            HistorySettings = new HistorySettingsPreference() { LockedColumnCount = historyPref.HistorySettings.LockedColumnCount, ShowJournalingTransactions = historyPref.HistorySettings.ShowJournalingTransactions, ShowSettlementInCoreAccounts = historyPref.HistorySettings.ShowSettlementInCoreAccounts };
            HistoryColumns = (from c in historyPref.HistoryColumns
                              select new HistoryColumnPreference() { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth }).ToList();
            HistorySortedBy = (from s in historyPref.HistorySortedBy
                               select new HistorySortedColumnPreference() { ColumnID = s.ColumnID, SortOrder = s.SortOrder }).ToList();
        }

        /// <summary>
        /// Gets or sets the history settings.
        /// </summary>
        /// <value>
        /// The history settings.
        /// </value>
        public HistorySettingsPreference HistorySettings { get; set; }

        /// <summary>
        /// Gets or sets the history columns.
        /// </summary>
        /// <value>
        /// The history columns.
        /// </value>
        public List<HistoryColumnPreference> HistoryColumns { get; set; }

        /// <summary>
        /// Gets or sets the history sorted by.
        /// </summary>
        /// <value>
        /// The history sorted by.
        /// </value>
        public List<HistorySortedColumnPreference> HistorySortedBy { get; set; }

        /// <summary>
        /// Restores to default.
        /// </summary>
        public void RestoreToDefault()
        {
            // Mirrors the defaults of HistoryPreferences (one locked column, the default-selected
            // columns, Date descending), but only inside this cache.
            HistorySettings = new HistorySettingsPreference() { LockedColumnCount = 1 };
            HistoryColumns = (from c in HistoryColumnNames.GetAllColumns() where c.IsSelected select new HistoryColumnPreference() { ColumnID = c.ColumnID, ColumnWidth = c.ColumnWidth }).ToList();
            HistorySortedBy = new List<HistorySortedColumnPreference>() { new HistorySortedColumnPreference() { ColumnID = DefaultColumnID, SortOrder = ListSortDirection.Descending } };
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update()
        {
            // These are different instances from the stored ones, so each setter stores them;
            // afterwards the cache and the original share these objects, and later edits to the
            // cache's lists show up in the original too.
            _originalHistoryPreferences.HistoryColumns = HistoryColumns;
            _originalHistoryPreferences.HistorySettings = HistorySettings;
            _originalHistoryPreferences.HistorySortedBy = HistorySortedBy;
        }
    }
}
