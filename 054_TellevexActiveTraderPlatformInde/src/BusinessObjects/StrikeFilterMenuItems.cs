/*
 * Builds the option chain's strike filter menu, whose items depend on whether the strategy is
 * single-leg or multi-leg, and reports strike selections. The constructor reads the default
 * strategy and preferred strike filter from preferences and builds one list; either Display method
 * can rebuild RootItem later. Every StrikeFilterMenuItem calls the owner's OnStrikeFilterChanged,
 * so clicks, commands and SelectStrikeFilter all end there, where SelectedItem is updated and
 * StrikeFilterChanged is raised. The optional custom item validates typed From and To text, and
 * its numeric changes drive OnCustomStrikePropertyChanged, which applies the range or reverts to
 * the SLO default.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using System;
using System.ComponentModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class StrikeFilterMenuItems : OptionChainMenuItems
    {
        /// <summary>
        /// The two default fields hold the item chosen from the preference when each list was last
        /// built.
        /// </summary>
        private StrikeFilterMenuItem _defaultSLOStrikeFilter;
        private StrikeFilterMenuItem _defaultMLOStrikeFilter;
        /// <summary>
        /// The custom range item. It is set only while the single-leg list with custom strikes is
        /// shown, and is null after DisplayMLOStrikeFilters.
        /// </summary>
        private StrikeFilterMenuItem _customStrikeFilter;
        private StrikeFilterChangedEventArgs _latestStrike;
        /// <summary>
        /// Read once in the constructor and reapplied every time either list is rebuilt.
        /// </summary>
        private StrikeFilter _preferredStrikeFilter;
        private bool _isCustomStrikeOn;
        private IOptionChainPreferences optionChainPreferences;

        /// <summary>
        /// Constructor - creates individual filter menus for Option Chain
        /// </summary>
        /// <param name="optionChainPreferences">Current users settings used by the option chain</param>
        public StrikeFilterMenuItems(IOptionChainPreferences optionChainPreferences, bool isCustomStrikeOn = true)
        {
            this.optionChainPreferences = optionChainPreferences;
            _isCustomStrikeOn = isCustomStrikeOn;

            int strategy = optionChainPreferences.DefaultStrategy;

            // An undefined stored strategy falls back to Call, and an undefined strike filter
            // falls back to All.
            var defaultStrategy = Enum.IsDefined(typeof(OptionStrategy), strategy) ? (OptionStrategy)strategy : OptionStrategy.Call;

            int defaultStrikeFilter = optionChainPreferences.DefaultStrikeFilter;
            _preferredStrikeFilter = Enum.IsDefined(typeof(StrikeFilter), defaultStrikeFilter) ? (StrikeFilter)defaultStrikeFilter : StrikeFilter.All;

            // IsSingleLegOptionStrategy decides which list is built first. The other list can be
            // shown later by calling its Display method.
            if (defaultStrategy.IsSingleLegOptionStrategy())
            {
                DisplaySLOStrikeFilters();
            }
            else
            {
                DisplayMLOStrikeFilters();
            }
        }

        /// <summary>
        /// Creates submenu items for use in SLO Strategies
        /// </summary>
        public void DisplaySLOStrikeFilters()
        {
            // Detaches the handler from the previous custom item before the list is rebuilt, so an
            // item that is no longer shown cannot raise filter changes.
            if (_customStrikeFilter != null)
            {
                _customStrikeFilter.PropertyChanged -= OnCustomStrikePropertyChanged;
            }

            RootItem.Items.Clear();
            RootItem.Items.Add(new StrikeFilterMenuItem(OnStrikeFilterChanged) { Text = "5 Strikes", FilterType = StrikeFilter.FiveStrikes });
            // Ten Strikes is made the provisional selection and SLO default here. Both are
            // reassigned below from the preference.
            RootItem.Items.Add(SelectedItem = _defaultSLOStrikeFilter = new StrikeFilterMenuItem(OnStrikeFilterChanged) { Text = "10 Strikes", FilterType = StrikeFilter.TenStrikes });
            RootItem.Items.Add(new StrikeFilterMenuItem(OnStrikeFilterChanged) { Text = "20 Strikes", FilterType = StrikeFilter.TwentyStrikes });
            RootItem.Items.Add(new StrikeFilterMenuItem(OnStrikeFilterChanged) { Text = "All Strikes", FilterType = StrikeFilter.All });
            if (_isCustomStrikeOn)
            {
                // The custom item has empty Text and stays open on click so the user can type the
                // From and To values.
                RootItem.Items.Add(_customStrikeFilter = new StrikeFilterMenuItem(OnStrikeFilterChanged) { Text = "", FilterType = StrikeFilter.Custom, StaysOpenOnClick = true });
                _customStrikeFilter.PropertyChanged += OnCustomStrikePropertyChanged;
            }

            // A preference only valid for multi-leg (ATM, AboveATM, BelowATM) matches nothing
            // here, so the provisional Ten Strikes selection is kept.
            SelectedItem = RootItem.Items.Where(strikeFilter => strikeFilter is StrikeFilterMenuItem && ((StrikeFilterMenuItem)strikeFilter).FilterType == _preferredStrikeFilter).FirstOrDefault();

            // Records the matched item as the target of SelectDefaultSLOStrikeFilter. It is null
            // when the preference matched no item in this list.
            _defaultSLOStrikeFilter = SelectedItem as StrikeFilterMenuItem;
        }

        /// <summary>
        /// Creates submenu items for use in multileg strategies
        /// </summary>
        public void DisplayMLOStrikeFilters()
        {
            if (_customStrikeFilter != null)
            {
                _customStrikeFilter.PropertyChanged -= OnCustomStrikePropertyChanged;
            }
            // Clearing the field makes OnStrikeFilterChanged skip the custom-field reset while the
            // multi-leg list is shown.
            _customStrikeFilter = null;

            RootItem.Items.Clear();
            RootItem.Items.Add(new StrikeFilterMenuItem(OnStrikeFilterChanged) { Text = "At the Money", FilterType = StrikeFilter.ATM });
            RootItem.Items.Add(new StrikeFilterMenuItem(OnStrikeFilterChanged) { Text = "Above the Money", FilterType = StrikeFilter.AboveATM });
            RootItem.Items.Add(new StrikeFilterMenuItem(OnStrikeFilterChanged) { Text = "Below the Money", FilterType = StrikeFilter.BelowATM });
            RootItem.Items.Add(SelectedItem = _defaultMLOStrikeFilter = new StrikeFilterMenuItem(OnStrikeFilterChanged) { Text = "All Strikes", FilterType = StrikeFilter.All });

            // A single-leg-only preference such as FiveStrikes or Custom matches nothing here,
            // which leaves SelectedItem null.
            SelectedItem = RootItem.Items.Where(strikeFilter => strikeFilter is StrikeFilterMenuItem && ((StrikeFilterMenuItem)strikeFilter).FilterType == _preferredStrikeFilter).FirstOrDefault();

            _defaultMLOStrikeFilter = SelectedItem as StrikeFilterMenuItem;
        }

        public event EventHandler<StrikeFilterChangedEventArgs> StrikeFilterChanged;

        /// <summary>
        /// Event handler for selection of one the submenu items
        /// </summary>
        /// <param name="strikeChangedEventArgs"></param>
        public void OnStrikeFilterChanged(StrikeFilterChangedEventArgs strikeChangedEventArgs)
        {
            // Custom is accepted even when the custom item is already selected, so entering a new
            // range raises the event again.
            if (strikeChangedEventArgs.Strike == StrikeFilter.Custom)
            {
                SelectedItem = _customStrikeFilter;
                // The header shows the custom item's own values. For example, From 100 and To 150
                // give "Strikes from 100 to 150".
                RootItem.Text = string.Format("Strikes from " + SelectedItemAsStrikeMenu.FromStrike + " to " + SelectedItemAsStrikeMenu.ToStrike);
            }
            else if (SelectedItemAsStrikeMenu != null && SelectedItemAsStrikeMenu.FilterType != strikeChangedEventArgs.Strike)
            {
                // A different, non-custom type selects its item and empties the custom range, so
                // the custom fields do not keep an old range.
                SelectedItem = RootItem.Items.Where(strikeFilter => strikeFilter is StrikeFilterMenuItem && ((StrikeFilterMenuItem)strikeFilter).FilterType == strikeChangedEventArgs.Strike).FirstOrDefault();

                if (_customStrikeFilter != null)
                {
                    // The handler is detached during the reset so these assignments cannot reach
                    // OnCustomStrikePropertyChanged and start another filter change.
                    _customStrikeFilter.PropertyChanged -= OnCustomStrikePropertyChanged;
                    _customStrikeFilter.FromStrike = null;
                    _customStrikeFilter.ToStrike = null;
                    _customStrikeFilter.FromStrikeStr = "";
                    _customStrikeFilter.ToStrikeStr = "";
                    _customStrikeFilter.PropertyChanged += OnCustomStrikePropertyChanged;
                }
            }
            else
            {
                // Reselecting the current type, or choosing while no strike item is selected,
                // changes nothing and raises no event.
                return;
            }

            _latestStrike = strikeChangedEventArgs;

            if (StrikeFilterChanged != null)
            {
                StrikeFilterChanged(this, strikeChangedEventArgs);
            }
        }

        /// <summary>
        /// Changes the filter to the last selected filter in the chain
        /// </summary>
        public void SelectDefaultSLOStrikeFilter()
        {
            // Runs through OnStrikeFilterChanged, so nothing is raised if the recorded default
            // type is already selected.
            OnStrikeFilterChanged(new StrikeFilterChangedEventArgs(_defaultSLOStrikeFilter.FilterType));
        }

        /// <summary>
        /// Response to changes in the custom strike filter value.
        /// </summary>
        /// <remarks>If both FromStrike and ToStrike are present and passed validation, they are used.</remarks>
        /// <param name="sender">The custom strike that fired the event</param>
        /// <param name="e">The type of event fired</param>
        private void OnCustomStrikePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the numeric FromStrike and ToStrike changes are handled. The text setters store
            // the text before setting the number, so the text checked here is already current.
            if (e.PropertyName.Equals("FromStrike") || e.PropertyName.Equals("ToStrike"))
            {
                if (string.IsNullOrWhiteSpace(_customStrikeFilter.FromStrikeStr) && string.IsNullOrWhiteSpace(_customStrikeFilter.ToStrikeStr))
                {
                    //Chain is blank. Reset strikes to default range.
                    SelectDefaultSLOStrikeFilter();
                }
                else if (!string.IsNullOrWhiteSpace(_customStrikeFilter.FromStrikeStr) && !string.IsNullOrWhiteSpace(_customStrikeFilter.ToStrikeStr)
                    && _customStrikeFilter.FromStrike.HasValue && _customStrikeFilter.ToStrike.HasValue)
                {
                    // Applies the range only when both texts are filled and both parsed. For
                    // example, typing From 100 and then To 150 raises Custom 100 to 150 once the
                    // second value is set, while one filled box does nothing.
                    OnStrikeFilterChanged(new StrikeFilterChangedEventArgs(_customStrikeFilter.FilterType, _customStrikeFilter.FromStrike.Value, _customStrikeFilter.ToStrike.Value));
                }
            }
        }

        /// <summary>
        /// Getter to get the selected item cast as a StrikeFilterMenuItem
        /// </summary>
        private StrikeFilterMenuItem SelectedItemAsStrikeMenu
        {
            get
            {
                // Returns null when SelectedItem is null or is some other MenuItemData type.
                if (!(SelectedItem is StrikeFilterMenuItem))
                { return null; }
                return SelectedItem as StrikeFilterMenuItem;
            }
        }

        /// <summary>
        /// Selects a strike from the avaiable filter types
        /// </summary>
        /// <param name="filter">The type of filter to select</param>
        public void SelectStrikeFilter(StrikeFilter filter)
        {
            // A filter type not in the current list, such as ATM while the single-leg list is
            // shown, is ignored.
            var retObj = RootItem.Items.Where(strikeFilter => strikeFilter is StrikeFilterMenuItem && ((StrikeFilterMenuItem)strikeFilter).FilterType == filter).FirstOrDefault();
           if(retObj != null){
               retObj.OnClick();
           }
        }
    }

    public class StrikeFilterMenuItem : MenuItemData
    {
        private Action<StrikeFilterChangedEventArgs> selectStrike;
        private double? fromStrike;
        private double? toStrike;
        string _fromStrikeStr;
        string _toStrikeStr;
        private System.Windows.Input.ICommand _selectStrikeCommand;

        public StrikeFilterMenuItem(Action<StrikeFilterChangedEventArgs> selectStrikeAction)
        {
            selectStrike = selectStrikeAction;
            this.UseExplicitValidation = true;
            // The command and OnClick both end in SelectStrike, and the command parameter is
            // ignored.
            _selectStrikeCommand = new Tellevex.Kali.CommonUI.PAL.RelayCommand<object>(SelectStrike);
        }

        /// <summary>
        /// The click action for any menu item
        /// </summary>
        public override void OnClick()
        {
            SelectStrike(null);
        }

        public StrikeFilter FilterType { get; set; }

        private static PropertyChangedEventArgs FromStrikeChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("FromStrike");
        public double? FromStrike
        {
            get
            {
                return fromStrike;
            }
            set
            {
                if (fromStrike != value)
                {
                    if (value != null )
                    {
                        // Values are rounded to three decimals before storing, so 101.23456
                        // becomes 101.235. The change test runs on the unrounded value.
                        fromStrike = Math.Round(value.Value, 3);
                    }
                    else { fromStrike = value; }
                    // Raising FromStrike is what notifies the owning menu of a new custom bound.
                    ClearError("FromStrike");
                    RaisePropertyChanged("FromStrike");
                }
            }
        }

        public string FromStrikeStr
        {
            get { return _fromStrikeStr; }
            set
            {
                // Surrounding spaces are dropped before comparison, so " 100 " counts as the same
                // text as "100".
                value = value.Trim();
                if (_fromStrikeStr != value)
                {
                    _fromStrikeStr = value;
                    if (string.IsNullOrEmpty(value))
                    {
                        // Empty text clears the number. When the other box is empty too, this
                        // makes the owner revert to the SLO default.
                        FromStrike = null;
                        ClearError("FromStrikeStr");
                        RaisePropertyChanged("FromStrikeStr");
                    }
                    else
                    {
                        double fromStrikeValue;
                        // Invariant culture with thousands separators, so "1,250.5" parses as
                        // 1250.5 whatever the user's locale.
                        if (!double.TryParse(value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out fromStrikeValue))
                        {
                            // On any error the new text is kept, but FromStrike keeps its previous
                            // number.
                            SetError("FromStrikeStr", "Enter a valid range");
                        }
                        else
                        {
                            if (fromStrikeValue < 0)
                            {
                                SetError("FromStrikeStr", "Enter a positive value");
                            }
                            else
                            {
                                if (ToStrike.HasValue)
                                {
                                    // From may equal To but not exceed it. For example, From 160
                                    // against To 150 is rejected.
                                    if (fromStrikeValue > ToStrike.Value)
                                    {
                                        SetError("FromStrikeStr", "Enter a valid range");
                                        return;
                                    }
                                }
                                // The number is set before FromStrikeStr is raised, so the owner's
                                // handler runs first.
                                FromStrike = fromStrikeValue;
                                ClearError("FromStrikeStr");
                                RaisePropertyChanged("FromStrikeStr");
                            }
                        }
                    }
                }
            }
        }

        private static PropertyChangedEventArgs ToStrikeChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("ToStrike");
        public double? ToStrike
        {
            get
            {
                return toStrike;
            }
            set
            {
                if (toStrike != value)
                {
                    if (value != null)
                    {
                        toStrike = Math.Round(value.Value, 3);
                    }
                    else { toStrike = value; }
                    ClearError("ToStrike");
                    RaisePropertyChanged("ToStrike");
                }
            }
        }

        public string ToStrikeStr
        {
            get { return _toStrikeStr; }
            set
            {
                // Mirrors FromStrikeStr: the text is trimmed, parsed with the invariant culture,
                // must not be negative, and is checked against FromStrike.
                value = value.Trim();
                if (_toStrikeStr != value)
                {
                    _toStrikeStr = value;
                    if (string.IsNullOrEmpty(value))
                    {
                        ToStrike = null;
                        ClearError("ToStrikeStr");
                        RaisePropertyChanged("ToStrikeStr");
                    }
                    else
                    {
                        double toStrikeValue;
                        if (!double.TryParse(value, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out toStrikeValue))
                        {
                            SetError("ToStrikeStr", "Enter a valid range");
                        }
                        else
                        {
                            if (toStrikeValue < 0)
                            {
                                SetError("ToStrikeStr", "Enter a positive value");
                            }
                            else
                            {
                                if (FromStrike.HasValue)
                                {
                                    // To equal to From is allowed, as in 100 to 100, while To 90
                                    // against From 100 is rejected.
                                    if (toStrikeValue < FromStrike.Value)
                                    {
                                        SetError("ToStrikeStr", "Enter a valid range");
                                        return;
                                    }
                                }
                                ToStrike = toStrikeValue;
                                ClearError("ToStrikeStr");
                                RaisePropertyChanged("ToStrikeStr");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ICommand Data Boundary
        /// </summary>
        public System.Windows.Input.ICommand SelectStrikeCommand { get { return _selectStrikeCommand; } }

        private void SelectStrike(object parameter)
        {
            if (FilterType == StrikeFilter.Custom)
            {
                // A custom item with either bound unset raises nothing, so a half-entered range is
                // not applied.
                if (FromStrike != null && ToStrike != null)
                {
                    selectStrike(new StrikeFilterChangedEventArgs(FilterType, FromStrike.Value, ToStrike.Value));
                }
            }
            else
            {
                // Picking a fixed filter clears any text-entry errors recorded on this item.
                ClearError("FromStrikeStr");
                ClearError("ToStrikeStr");
                selectStrike(new StrikeFilterChangedEventArgs(FilterType));
            }
        }
    }

    public class StrikeFilterChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Non-custom filters carry a 0 to 0 range, so FromStrike and ToStrike are meaningful only
        /// for Custom.
        /// </summary>
        public StrikeFilterChangedEventArgs(StrikeFilter strike) : this(strike, 0, 0)
        {

        }

        public StrikeFilterChangedEventArgs(StrikeFilter strike, double from, double to)
        {
            Strike = strike;
            FromStrike = from;
            ToStrike = to;
        }

        public StrikeFilter Strike { get; private set; }
        public double FromStrike { get; private set; }
        public double ToStrike { get; private set; }
    }
}
