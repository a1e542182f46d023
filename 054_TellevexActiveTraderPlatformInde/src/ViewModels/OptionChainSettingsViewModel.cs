/*
 * Backs the option chain settings dialog. It loads the saved option chain preferences into
 * strategy, strike and expiration filter menus and into two shuttle-box column lists. When the
 * chosen strategy moves between single-leg and multi-leg, it keeps the strike and expiration menus
 * in step, and it writes the choices back on apply. The constructor must create both column
 * collections before Initialize fills them, and must build the menus before CurrentStrategy is
 * read from the strategy menu. Edits go to a private OptionChainPreferencesData built from the
 * stored one, which UpdatePreference assigns back before invoking a request against the preference
 * service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using OptionChainColumnInfo = Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences.OptionChainColumnNames.OptionChainColumnInfo;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    /// <summary>
    /// NonShared gives every MEF import its own instance, so working preference data and column
    /// flags are not shared between importers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]  
    [Export]
    public class OptionChainSettingsViewModel : ObservableObject, ISettingsViewModel
    {
        private readonly IPreferenceService _preferenceService;
        private readonly IOptionChainPreferences _optionChainPreferences;

        /// <summary>
        /// Working preference data edited by this dialog; RestoreDefaultCommand resets it and
        /// UpdatePreference hands it back to _optionChainPreferences.
        /// </summary>
        private OptionChainPreferencesData _preferenceData;
        private ICommand _restoreDefaultCommand;

        private ObservableCollection<IShuttleBoxItem> _selectedColumns;
        private ObservableCollection<IShuttleBoxItem> _availableColumns;

        private readonly IOptionChainService _optionChainService;
        private OptionStrategy _currentStrategy;

        [ImportingConstructor]
        public OptionChainSettingsViewModel(IOptionChainPreferences optionChainPreferences, IPreferenceService preferenceService, IOptionChainService optionChainService)
        {
            _optionChainPreferences = optionChainPreferences;
            _preferenceService = preferenceService;
            _optionChainService = optionChainService;
            // Edits go to this new object, and the stored preferences receive it only when
            // UpdatePreference assigns it back.
            _preferenceData = new OptionChainPreferencesData(optionChainPreferences.PreferenceData);
            AvailableColumns = new ObservableCollection<IShuttleBoxItem>();
            SelectedColumns = new ObservableCollection<IShuttleBoxItem>();
            InitializeMenuItems(optionChainPreferences);
            Initialize();
        }

        private void InitializeMenuItems(IOptionChainPreferences optionChainPreferences)
        {
            StrategyFilters = new StrategyFilterMenuItems(optionChainPreferences, true);
            // Each strategy pick runs OnStrategyFilterChanged, which keeps the strike and
            // expiration menus matched to single-leg or multi-leg.
            StrategyFilters.StrategyFilterChanged += (OnStrategyFilterChanged);
            CurrentStrategy = (StrategyFilters.SelectedItem as StrategyFilterMenuItem).MenuOptionStrategy;

            StrikeFilters = new StrikeFilterMenuItems(optionChainPreferences, false);
            ExpirationFilters = new ExpirationFilterMenuItems(optionChainPreferences);
        }

        private void OnStrategyFilterChanged(object sender, StrategyFilterChangedEventArgs e)
        {
            var newStrategy = e.SelectedOptionStrategy;
            var oldStrategy = CurrentStrategy;
            // CurrentStrategy is stored first, and the menu updates below compare it against the
            // previous value kept in oldStrategy.
            CurrentStrategy = newStrategy;
            if (oldStrategy.Equals(e.SelectedOptionStrategy))
            {
                return;
            }

            SetStrikeFilterMenu(CurrentStrategy, oldStrategy);
            SetExpirationFilterMenu(CurrentStrategy, oldStrategy);
        }

        private void SetStrikeFilterMenu(OptionStrategy newStrategy, OptionStrategy oldStrategy)
        {
            // Continues only when both the multi-leg test and the single-leg test flip. Example:
            // old is a single-leg strategy (single true, multi false) and new is a multi-leg one
            // (single false, multi true); neither pair is equal, so the menu switches. Moving
            // between two multi-leg strategies returns here.
            if (oldStrategy.IsMultiLegOptionStrategy() == newStrategy.IsMultiLegOptionStrategy() ||
                oldStrategy.IsSingleLegOptionStrategy() == newStrategy.IsSingleLegOptionStrategy())
            {
                return;
            }

            if (newStrategy.IsMultiLegOptionStrategy())
            {
                StrikeFilters.DisplayMLOStrikeFilters();
                // Preselects the first Percentage strike filter among the root items;
                // FirstOrDefault yields null when the multi-leg menu holds none.
                StrikeFilters.SelectedItem =
                    StrikeFilters.RootItem.Items.Where(
                        strikeFilter => strikeFilter is StrikeFilterMenuItem
                                        && (strikeFilter as StrikeFilterMenuItem).FilterType == StrikeFilter.Percentage).
                        FirstOrDefault();
            }
            else
            {
                // This branch sets no SelectedItem itself.
                StrikeFilters.DisplaySLOStrikeFilters(); 
            }
        }

        private void SetExpirationFilterMenu(OptionStrategy newStrategy, OptionStrategy oldStrategy)
        {
            // Same guard as SetStrikeFilterMenu: only a switch that flips both the single-leg and
            // the multi-leg tests gets past it.
            if (oldStrategy.IsSingleLegOptionStrategy() == newStrategy.IsSingleLegOptionStrategy() ||
                oldStrategy.IsMultiLegOptionStrategy() == newStrategy.IsMultiLegOptionStrategy())
            {
                return;
            }

            // A move to multi-leg leaves the expiration selection unchanged; only a move to
            // single-leg resets it.
            if (newStrategy.IsMultiLegOptionStrategy())
            {
                return;
            }
            // Selects the Next3Months expiration item, or null when the menu has no such item.
            ExpirationFilters.SelectedItem =
                ExpirationFilters.RootItem.Items.Where(
                    expFilter => expFilter is ExpirationFilterMenuItem
                                 && (expFilter as ExpirationFilterMenuItem).MenuOptionExpiration ==
                                 ExpirationDateFilter.Next3Months).FirstOrDefault();
        }

        protected void Initialize()
        {
            // Every known column becomes a fresh OptionChainColumnInfo, unselected and enabled,
            // and is added to AvailableColumns in GetAllColumns order.
            OptionChainColumnNames.GetAllColumns()
                                  .Select(
                                      c =>
                                      new OptionChainColumnInfo
                                          {Text = c.Text, ColumnID = c.ColumnID, IsSelected = false, IsEnabled = true})
                                  .ToList().ForEach(selectedItem =>
                                                        {
                                                            AvailableColumns.Add(selectedItem);
                                                            // BidPrice and AskPrice are marked selected and
                                                            // disabled. They reach SelectedColumns only if the
                                                            // saved preferences list them.
                                                            if ( RequiredOptionChainColumns.Contains( selectedItem.ColumnID))
                                                            {
                                                                selectedItem.IsSelected = true;
                                                                selectedItem.IsEnabled = false;
                                                            }
                                                        });
            // SelectedColumns follows the order of the saved preference columns, not GetAllColumns
            // order. Saved IDs with no matching available column are skipped.
            foreach (OptionChainColumnPreference col in _preferenceData.Columns)
            {
                foreach (OptionChainColumnInfo column in AvailableColumns)
                {
                    if (column.ColumnID == col.ColumnID)
                    {
                        column.IsSelected = true;
                        SelectedColumns.Add( column);                         
                    }
                }
            }
        }

        /// <summary>
        /// Only the IsSelected flags are rebuilt, from the defaults already written into
        /// _preferenceData; SelectedColumns itself is not changed here.
        /// </summary>
        private void OnRestoreToDefaults()
        {
            foreach (OptionChainColumnInfo column in AvailableColumns)
            {
                column.IsSelected = false;
            }
            foreach (OptionChainColumnPreference col in _preferenceData.Columns)
            {
                // SingleOrDefault throws if two available columns share the ID; null means the
                // default names a column that is not in the list.
                IShuttleBoxItem column = AvailableColumns.SingleOrDefault(item => ((OptionChainColumnInfo) item).ColumnID.Equals(col.ColumnID));
                if (column != null)
                {
                    column.IsSelected = true;
                }
            }
        }

        public ObservableCollection<IShuttleBoxItem> AvailableColumns
        {
            get { return _availableColumns; }
            set
            {
                // Notification fires only when a different collection instance is assigned, not
                // when items are added to or removed from it.
                if (_availableColumns != value)
                {
                    _availableColumns = value;
                    RaisePropertyChanged("AvailableColumns");
                }
            }
        }

        public OptionStrategy CurrentStrategy
        {
            get { return _currentStrategy; }
            set
            {
                if (_currentStrategy != value)
                {
                    _currentStrategy = value;
                    RaisePropertyChanged("CurrentStrategy");
                    // IsSingleLeg is computed from _currentStrategy, so its change is announced
                    // together with it.
                    RaisePropertyChanged("IsSingleLeg");
                }
            }
        }

        public bool IsSingleLeg
        {
            get { return _currentStrategy.IsSingleLegOptionStrategy(); }
        }

    
        public StrategyFilterMenuItems StrategyFilters { get; private set; }

        public StrikeFilterMenuItems StrikeFilters { get; private set; }

        public ExpirationFilterMenuItems ExpirationFilters { get; private set; }
   
        public ObservableCollection<IShuttleBoxItem> SelectedColumns
        {
            get { return _selectedColumns; }
            set
            {
                if (_selectedColumns != value)
                {
                    _selectedColumns = value;
                    RaisePropertyChanged("SelectedColumns");
                }
            }
        }

        // Columns that must always be in the Option Chain
        private IEnumerable<string> RequiredOptionChainColumns
        {
            // The iterator yields the two IDs afresh on each enumeration; Initialize calls
            // Contains on it once per column.
            get
            {
                yield return "BidPrice";
                yield return "AskPrice";
            }
        }

        public ICommand RestoreDefaultCommand
        {
            get
            {
                // Created on first read and cached, so later reads return the same command
                // instance.
                return _restoreDefaultCommand
                       ??
                       (_restoreDefaultCommand =
                        new RelayCommand<object>(obj =>
                                                     {
                                                         // The data is reset first because
                                                         // OnRestoreToDefaults reads the default columns from
                                                         // it.
                                                         _preferenceData.RestoreToDefault();
                                                         OnRestoreToDefaults();
                                                     }));
            }
        }

        // The Save & Apply and OK buttons are always enabled.
        public bool CanApply()
        {
            return true;
        }


        /// <summary>
        /// Writes the three selected filters as ints and the selected column IDs, in
        /// SelectedColumns order, into the preferences. It then runs a request against the
        /// preference service and returns true without inspecting any response.
        /// </summary>
        public bool UpdatePreference()
        {
            _optionChainPreferences.DefaultExpirationFilter =
                (int) (ExpirationFilters.SelectedItem as ExpirationFilterMenuItem).MenuOptionExpiration;
            _optionChainPreferences.DefaultStrategy =
                (int) (StrategyFilters.SelectedItem as StrategyFilterMenuItem).MenuOptionStrategy;
            _optionChainPreferences.DefaultStrikeFilter =
              (int)(StrikeFilters.SelectedItem as StrikeFilterMenuItem).FilterType;

            _preferenceData.UpdateOptionChainPreference(SelectedColumns.Select(
                a => (a as OptionChainColumnInfo).ColumnID));
            
            // The working data object is assigned back only after its column list has been
            // updated.
            _optionChainPreferences.PreferenceData = _preferenceData;
            var request = new Request<object, ResponseWrapper<bool>>();
            request.Invoke(_preferenceService);
            return true;
        }
    }
}
