/*
 * Backs the news settings panel, where the user picks which news providers to filter on. The
 * constructor fills AvailableProviders from the news service, then marks each provider's
 * IsSelected flag from the stored comma-separated code string, or turns on select-all when that
 * string is null or empty. UpdatePreference writes the selection back, storing null for select-all
 * or the codes of every flagged available provider, and then sends a request to the preference
 * service. The IsSelected flags on AvailableProviders are the state that the load, restore-default
 * and save paths all share.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.CommonUI.PAL;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NewsSettingsViewModel : Utility.ValidatingObservableObject, ISettingsViewModel
    {
        /// <summary>
        /// These codes are applied by the restore-default command, using the same substring
        /// matching as stored preferences.
        /// </summary>
        private const string _defaultProvidersList = "DU,BW,CN,DE,PZ,MW,DM,CC,KT,MI,PR,RA,ED,FW,DC,IU,DT";
        private INewsService _newsService;
        private IPreferenceService _preferenceService;
        private INewsPreferences _preferences;
        private ICommand _restoreDefaultCommand;
        /// <summary>
        /// When true, the saved preference is null rather than a list of codes, and a null or empty
        /// preference turns this back on at load.
        /// </summary>
        private bool _isSelectAllProviders = false;

        [ImportingConstructor]
        public NewsSettingsViewModel(INewsPreferences newsPreferences, INewsService newsService, IPreferenceService preferenceService)
        {
            _preferenceService = preferenceService;
            _newsService = newsService;
            _preferences = newsPreferences;
            _restoreDefaultCommand = new RelayCommand<object>(OnRestoreDefault); 

            AvailableProviders = new ObservableCollection<IShuttleBoxItem>();
            SelectedProviders = new ObservableCollection<IShuttleBoxItem>();
            // This must run last, because it fills the two collections created just above.
            InitializeNewsPreferences();
        }

        public ObservableCollection<IShuttleBoxItem> AvailableProviders { get; set; }

        public ObservableCollection<IShuttleBoxItem> SelectedProviders { get; set; }        

        public bool IsSelectAllProviders
        {
            get
            { return this._isSelectAllProviders; }
            set
            {
                if (_isSelectAllProviders != value)
                {
                    _isSelectAllProviders = value;
                    RaisePropertyChanged("IsSelectAllProviders");
                }
            }
        }

        public ICommand RestoreDefaultCommand
        {
            get
            {
                return _restoreDefaultCommand;
            }
        }

        private void OnRestoreDefault(object obj)
        {
            IsSelectAllProviders = false;
            // Only the IsSelected flags change here; the SelectedProviders collection itself is
            // left as it was.
            GetSelectedProvidersFromString(_defaultProvidersList);
        }

        protected virtual void InitializeNewsPreferences()
        {
            if (this._preferences != null)
            {
                this.GetProviders();

                if (string.IsNullOrEmpty(this._preferences.ProvidersInPreferences))
                {
                    IsSelectAllProviders = true;
                }
                else
                {
                    GetSelectedProvidersFromString(_preferences.ProvidersInPreferences);
                    // SelectedProviders is replaced with a new collection here, so it only holds
                    // providers that had already been added when GetProviders' callback ran.
                    SelectedProviders = new ObservableCollection<IShuttleBoxItem>(AvailableProviders.Where(shuttleBoxItem => shuttleBoxItem.IsSelected));
                }
            }
        }

        public virtual bool UpdatePreference()
        {
            if (this._preferences != null)
            {
                if (IsSelectAllProviders)
                {
                    // Saving null, rather than a list, lets the next load treat an absent
                    // preference as select all.
                    _preferences.ProvidersInPreferences = null;
                }
                else
                {
                    List<string> providersCodes = new List<string>();
                    // The explicit cast in this foreach throws InvalidCastException if an item in
                    // SelectedProviders is not a NewsWireInfo.
                    foreach (NewsWireInfo newswireInfo in SelectedProviders)
                    {
                        providersCodes.Add(newswireInfo.Code);
                    }
                    // The stored string comes from the IsSelected flags on AvailableProviders, not
                    // from the contents of SelectedProviders.
                    _preferences.ProvidersInPreferences = GetStringFromSelectedProviders();
                }
                Request<object, ResponseWrapper<bool>> setPreferencesRequest = new Request<object, ResponseWrapper<bool>>();
                setPreferencesRequest.Invoke(_preferenceService);
                // True is returned once the request is invoked, whatever the preference service
                // responds.
                return true;
            }
            return false;
        }

        public bool CanApply()
        {
            // Only the SelectedProviders count is checked, so an empty collection blocks applying
            // even when IsSelectAllProviders is true.
            if (SelectedProviders.Count() == 0)
            {
                ATMessageWindow messageWindow = new ATMessageWindow("No news provider selected", "Please select at least one news provider for your filter.", MessageButtonType.OK, MessageIconType.Error);
                messageWindow.ShowDialog();
                return false;
            }
            return true;
        }

        private void GetProviders()
        {
            Request<object, List<NewsWireInfo>> listRequest = new Request<object, List<NewsWireInfo>>(null, response =>
            {
                foreach (NewsWireInfo newsWireInfo in response.Result)
                {
                    AvailableProviders.Add(newsWireInfo);
                }
            });

            _newsService.Execute(listRequest);
        }

        /// <summary>
        /// Update the IsSelected properties on the available providers based on the string.
        /// </summary>
        /// <param name="providersString">Comma seperated newswireInfo codes.</param>
        private void GetSelectedProvidersFromString(string providersString)
        {
            foreach (NewsWireInfo providerInfo in AvailableProviders)
            {
                // This is a substring test against the whole string, not a split on commas. For
                // example, with "DU,BW," the code "DU" matches, and so would any code that appears
                // inside the text.
                providerInfo.IsSelected = providersString.Contains(providerInfo.Code);
            }
        }

        /// <summary>
        /// Generate a comma seperated string from selected providers.
        /// </summary>
        /// <returns>Comma seperated newswire info codes.</returns>
        private string GetStringFromSelectedProviders()
        {
            string providersString = string.Empty;
            foreach (NewsWireInfo availableNewsWireInfo in AvailableProviders)
            {
                if (availableNewsWireInfo.IsSelected)
                {
                    // Each code is followed by a comma, so DU and BW give "DU,BW,". With none
                    // selected the result is an empty string, which the next load reads as select
                    // all.
                    providersString = providersString + availableNewsWireInfo.Code + ",";
                }
            }
            return providersString;
        }
    }
}
