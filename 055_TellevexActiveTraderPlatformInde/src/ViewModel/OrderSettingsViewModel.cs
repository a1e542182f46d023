/*
 * Backs an orders settings dialog with two parts: a column picker that splits grid columns into
 * available and selected lists, and a choice of how many business days before expiry to alert. The
 * constructor copies the saved orders preferences into an OrdersPreferencesCache and fills both
 * lists from it. While the dialog is open, edits live only in this view model and the cache. The
 * host calls CanApply and then UpdatePreference, which writes the choices back into the cache,
 * saves it and sends a request to the preference service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.PAL;
using Tellevex.Kali.CommonUI.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    public class OrderSettingsViewModel : ObservableObject, ISettingsViewModel
    {
        private static readonly PropertyChangedEventArgs SelectedAlertItemChangedEventArgs = new PropertyChangedEventArgs("SelectedAlertItem");
        private static readonly PropertyChangedEventArgs AlertDaysChangedEventArgs = new PropertyChangedEventArgs("AlertDays");
        private static readonly PropertyChangedEventArgs IsExpirationAlertMessageVisibilityChangedEventArgs = new PropertyChangedEventArgs("IsExpirationAlertMessageVisibility");
        /// <summary>
        /// AlertDays and IsExpirationAlertMessageVisibility are computed from SelectedAlertItem, so
        /// this array lets one change notify bindings of all three properties.
        /// </summary>
        private static readonly PropertyChangedEventArgs[] ReceivedGTCExpAlertsChangedEventArgs = new[] { SelectedAlertItemChangedEventArgs, AlertDaysChangedEventArgs, IsExpirationAlertMessageVisibilityChangedEventArgs };

        private readonly OrdersPreferencesCache _ordersPreferencesCache;
        private readonly IPreferenceService _preferenceService;
        private ICommand _restoreDefaultCommand;
        private ObservableCollection<IShuttleBoxItem> _selectedColumns;
        private ObservableCollection<IShuttleBoxItem> _availableColumns;

        /// <summary>
        /// Options for the alert-days choice; each AlertKey is the number of business days stored
        /// in OrderNearingExpirationAlertDays, and 0 means no alert.
        /// </summary>
        private AlertItem _selectedAlertItem;
        private List<AlertItem> _alertItemList = new List<AlertItem>()
        {
            new AlertItem(0, "No Alert", ""),
            new AlertItem(1, "1 Business Day Before", "1 business day"),
            new AlertItem(2, "2 Business Days Before", "2 business days"),
            new AlertItem(3, "3 Business Days Before", "3 business days"),
            new AlertItem(4, "4 Business Days Before", "4 business days"),
            new AlertItem(5, "5 Business Days Before", "5 business days")
        };

        [ImportingConstructor]
        public OrderSettingsViewModel(IOrdersPreferences ordersPreferences, IPreferenceService preferenceService)
        {
            _preferenceService = preferenceService;
            _ordersPreferencesCache = new OrdersPreferencesCache(ordersPreferences);
            // Both collections must exist before InitializeOrdersPreferences, which adds items to
            // them.
            AvailableColumns = new ObservableCollection<IShuttleBoxItem>();
            SelectedColumns = new ObservableCollection<IShuttleBoxItem>();
            
            InitializeOrdersPreferences();
        }

        /// <summary>
        /// All of available columns
        /// </summary>
        public ObservableCollection<IShuttleBoxItem> AvailableColumns
        {
            get
            {
                return _availableColumns;
            }
            set
            {
                if (_availableColumns != value)
                {
                    _availableColumns = value;
                    RaisePropertyChanged("AvailableColumns");
                }
            }
        }

        /// <summary>
        /// All of selected columns
        /// </summary>
        public ObservableCollection<IShuttleBoxItem> SelectedColumns
        {
            get
            {
                return _selectedColumns;
            }
            set
            {
                if (_selectedColumns != value)
                {
                    _selectedColumns = value;
                    RaisePropertyChanged("SelectedColumns");
                }
            }
        }

        /// <summary>
        /// There is no backing field here; the value is read from and written to the cache's
        /// OrderSettings directly, so it is saved only when UpdatePreference updates the cache.
        /// </summary>
        public bool ShowVerifiedCanceledOrders
        {
            get
            {
                return _ordersPreferencesCache.OrderSettings.ShowVerifiedCanceledOrders;
            }
            set
            {
                _ordersPreferencesCache.OrderSettings.ShowVerifiedCanceledOrders = value;
                RaisePropertyChanged("ShowVerifiedCanceledOrders");
            }
        }

        public List<AlertItem> AlertItemList
        {
            get { return _alertItemList; }
        }

        public AlertItem SelectedAlertItem
        {
            get
            {
                return _selectedAlertItem;
            }
            set
            {
                if (_selectedAlertItem != value)
                {
                    _selectedAlertItem = value;
                    RaisePropertyChanged(ReceivedGTCExpAlertsChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// For example, key 2 gives "2 business days". The text is read from whichever item is
        /// currently selected.
        /// </summary>
        public string AlertDays
        {
            get
            {
                return SelectedAlertItem.AlertDisplayText;
            }
        }

        public bool IsExpirationAlertMessageVisibility
        {
            get
            {
                // Key 0 ("No Alert") hides the expiration message, and any key from 1 to 5 shows
                // it.
                return SelectedAlertItem.AlertKey > 0;
            }
        }

        /// <summary>
        /// Runs in two passes. The first pass creates one item for every known column and locks the
        /// required ones as selected and disabled. The second pass walks the saved column list in
        /// order and adds each match to SelectedColumns, so the selected list keeps the saved
        /// column order. A required column is added to SelectedColumns only if it is also in the
        /// saved list.
        /// </summary>
        protected void InitializeOrdersPreferences()
        {
            // Initialize Available columns
            var alladjOrdersSettings = ColumnNames.GetAllColumns().Select((c) => new OrdersSettingsInfo { Text = c.Description, Code = c.ColumnID, IsSelected = false }).ToList();
            alladjOrdersSettings.ForEach(selectedItem =>
            {
                AvailableColumns.Add(selectedItem);

                // Check to see if this column should be required
                if (RequiredOrdersColumns.Contains(selectedItem.Code))
                {
                    selectedItem.IsSelected = true;
                    selectedItem.IsEnabled = false;
                }
            });

            foreach (var col in _ordersPreferencesCache.OrderColumns)
            {
                foreach (var item in AvailableColumns)
                {
                    // Items are matched to saved columns by Code against ColumnID. Every available
                    // item that matches is selected and added.
                    if (((OrdersSettingsInfo)item).Code == col.ColumnID)
                    {
                        item.IsSelected = true;
                        SelectedColumns.Add(item);
                    }
                }
                
            }

            // Picks the option whose key equals the cached day count; for example, a cached 3
            // selects "3 Business Days Before".
            SelectedAlertItem = AlertItemList.Where(alertItem => alertItem.AlertKey == _ordersPreferencesCache.OrderNearingExpirationAlertDays).FirstOrDefault();

            // This property reads through the cache and was never set directly, so it is raised
            // here to make bindings re-read it.
            RaisePropertyChanged("ShowVerifiedCanceledOrders");
        }

        /// <summary>
        /// Codes of columns the user cannot deselect; they are compared with each column's Code.
        /// </summary>
        private IEnumerable<string> RequiredOrdersColumns
        {
            get
            {
                yield return "Symbol";
                yield return "Action";
                yield return "Status";
            }
        }

        public ICommand RestoreDefaultCommand
        {
            get
            {
                // The command is built on the first read and reused after that, so every binding
                // gets the same instance.
                return _restoreDefaultCommand ?? (_restoreDefaultCommand = new RelayCommand<object>(
                    obj =>
                    {
                        _ordersPreferencesCache.RestoreToDefault();
                        OnOrdersPreferencesChanged();
                    }));
            }
        }

        /// <summary>
        /// Brings the IsSelected flags back in line with the cache after a restore. Every flag is
        /// cleared first, required columns included, and then set again only for the columns in the
        /// restored list.
        /// </summary>
        private void OnOrdersPreferencesChanged()
        {
            // Deselect all available columns
            foreach (var item in AvailableColumns)
            {
                ((OrdersSettingsInfo)item).IsSelected = false;
            }

            // Select the default columns
            foreach (var col in _ordersPreferencesCache.OrderColumns)
            {
                // Single expects exactly one available item for each restored ColumnID and throws
                // if there is none or more than one.
                AvailableColumns.Single(item => ((OrdersSettingsInfo)item).Code.Equals(col.ColumnID)).IsSelected = true;
            }

            RaisePropertyChanged("ShowVerifiedCanceledOrders");
        }

        /// <summary>
        /// Rebuilds the saved column list in SelectedColumns order. The whole new list is built
        /// before it is assigned, so each width is looked up in the old list. For example, if
        /// Symbol was saved at width 80 and Status was not saved, Symbol keeps 80 and Status gets
        /// the default width value.
        /// </summary>
        public bool UpdatePreference()
        {
            if (_ordersPreferencesCache != null)
            {
                // Write the new order
                _ordersPreferencesCache.OrderColumns = SelectedColumns.Select(s => (s as OrdersSettingsInfo).Code).ToArray().Select(c => new OrdersColumnPreference { ColumnID = c, ColumnWidth = _ordersPreferencesCache.OrderColumns.Where(o => o.ColumnID == c).Select(o => o.ColumnWidth).FirstOrDefault() }).ToList();
                _ordersPreferencesCache.OrderNearingExpirationAlertDays = SelectedAlertItem.AlertKey;
               
                // Updates the cache before the server request is sent.
                _ordersPreferencesCache.Update();
                // update the server
                (new Request<object, ResponseWrapper<bool>>()).Invoke(_preferenceService);
                return true;
            }

            return false;
        }

        public bool CanApply()
        {
            // With no columns selected, a modal info window is shown and false is returned, so the
            // host does not apply the settings.
            if (SelectedColumns.Count() == 0)
            {
                // Display information window instead of applying settings as they are.
                var messageWindow = new ATMessageWindow("No orders Columns selected", "Please select at least one orders Columns.", MessageButtonType.Ok, MessageIconType.Info);
                messageWindow.ShowDialog();
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Represents one column in the picker; Code holds the ColumnID and is the key used to match
    /// saved preferences.
    /// </summary>
    public class OrdersSettingsInfo : ObservableObject, IShuttleBoxItem
    {
        private bool _isSelected;
        /// <summary>
        /// Raises a notification only when the value actually changes.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    this.RaisePropertyChanged("IsSelected");
                }
            }
        }

        private bool _isEnabled = true;
        /// <summary>
        /// Unlike IsSelected, this raises a notification on every set, even when the value does not
        /// change.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                this.RaisePropertyChanged("IsEnabled");
            }
        }

        public string Text { get; set; }

        /// <summary>
        /// Returns true whenever Children is set, even if the collection is empty.
        /// </summary>
        public bool HasChildren
        {
            get { return Children != null; }
        }

        public ObservableCollection<IShuttleBoxItem> Children { get; set; }

        public string Code { get; set; }
    }

    public class AlertItem
    {
        public int AlertKey { get; set; }
        public string AlertDescription { get; set; }
        public string AlertDisplayText { get; set; }
        public AlertItem(int key, string description, string displaytext)
        {
            this.AlertKey = key;
            this.AlertDescription = description;
            this.AlertDisplayText = displaytext;
        }
    }
}
