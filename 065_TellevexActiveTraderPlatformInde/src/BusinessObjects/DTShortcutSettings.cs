using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The keyboard shortcuts (presets) of the directed-trade ticket for stocks or for options, as
    /// the settings pane edits them: the saved presets, the one selected, the order it fills in
    /// and the routes offered. InitializePresets reads them from the preferences, UpdatePreferences
    /// writes them back.
    /// </summary>
    public class DTShortcutSettings : ObservableObject
    {
        private readonly IDirectedTradePreferences _preferences;
        private readonly bool _isOption;
        private ObservableCollection<PresetType> _presets = new ObservableCollection<PresetType>();
        private PresetType _selectedPreset;

        public DTShortcutSettings(IDirectedTradePreferences preferences, bool isOption)
        {
            _preferences = preferences;
            _isOption = isOption;
            DirectedTrade = new Trade(isOption ? Trade.TradeCategoryTypes.DirectedOption : Trade.TradeCategoryTypes.DirectedEquity, false);
        }

        /// <summary>The order a preset fills in; its CurrentMarketplaceData are the routes offered.</summary>
        public Trade DirectedTrade { get; private set; }

        public List<MarketplaceData> DefaultRouteList { get; set; }

        public List<MarketplaceData> NASDAQRouteList { get; set; }

        public List<MarketplaceData> NYSERouteList { get; set; }

        public List<MarketplaceData> AMEXRouteList { get; set; }

        public ObservableCollection<PresetType> Presets
        {
            get { return _presets; }
        }

        public PresetType SelectedPreset
        {
            get { return _selectedPreset; }
            set
            {
                _selectedPreset = value;
                RaisePropertyChanged("SelectedPreset");
                RaisePropertyChanged("SelectedPresetType");
            }
        }

        /// <summary>"" for a shortcut not yet saved, "C" for a custom preset, "D" for a fixed (default) one.</summary>
        public string SelectedPresetType
        {
            get
            {
                if (_selectedPreset == null || _selectedPreset.PresetKey == null || string.IsNullOrEmpty(_selectedPreset.PresetKey.Code))
                {
                    return string.Empty;
                }
                return _selectedPreset.PresetKey.Code == "C" ? "C" : "D";
            }
        }

        /// <summary>Loads the saved presets of this kind (stocks or options) from the preferences.</summary>
        public void InitializePresets()
        {
            _presets.Clear();
            var saved = _isOption ? _preferences.DirectedTradePresetListForOptions : _preferences.DirectedTradePresetList;
            if (saved != null)
            {
                foreach (var preset in saved)
                {
                    _presets.Add(preset);
                }
            }
            SelectedPreset = _presets.FirstOrDefault();
            RaisePropertyChanged("Presets");
        }

        /// <summary>Writes the edited presets back into the shared preferences (saved by the caller).</summary>
        public void UpdatePreferences()
        {
            var presets = new ObservableCollection<PresetType>(_presets);
            if (_isOption)
            {
                _preferences.DirectedTradePresetListForOptions = presets;
            }
            else
            {
                _preferences.DirectedTradePresetList = presets;
            }
        }
    }
}
