/*
 * Holds the editable alert settings for a settings screen: pop-up, sound and tone settings for six
 * alert categories, a list of delivery destinations, and commands to open a browser and preview
 * tones. Construction copies the saved category settings and asks the alert service for the
 * available destinations. The callback then merges that answer with the saved selections into
 * AlertDestinations. UpdatePreference reverses the flow, writing the categories and selected
 * destinations back into the shared preferences object before invoking the preference service.
 * Tone previews run on the thread pool against a single SoundPlayer.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Alerts.Properties;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.CommonUI.PAL;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;
using System.Windows.Input;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AlertSettingsViewModel : ValidatingObservableObject, ISettingsViewModel
    {
        /// <summary>
        /// The three platform names below are folded into one destination whose address is this
        /// string, and a saved destination with this address is how that entry is recognised as
        /// selected on reload.
        /// </summary>
        private const string ActiveTraderPlatformDestination = "Active Trader Pro/ActiveTraderPro.com";
        private const string ActiveTraderDestination = "Active Trader Pro and Active Trader Pro.com";
        private const string ActiveTraderProDestination = "Active Trader Pro";
        private const string ActiveTraderWebDestination = "ActiveTraderPro.com";
        private readonly IPreferenceService _preferenceService;
        private readonly IAlertPreferences _alertPreferences;
        private readonly IAlertService _alertService;
        /// <summary>
        /// Backing list for AlertDestinations; this class only ever replaces it whole, so each
        /// rebuild raises a single notification.
        /// </summary>
        private List<AlertDestination> _alertDestinations;
        private ICommand _launchBrowserCommand;
        /// <summary>
        /// Created in InitializePopUpPreferences and left null when there are no preferences, in
        /// which case Play returns without doing anything.
        /// </summary>
        private SoundPlayer _soundPlayer;
        private ICommand _previewSoundCommand;

        /// <summary>
        /// MEF sets property imports such as Logger, SessionModelData and LaunchBrowser only after
        /// this constructor returns, so nothing reached from InitializePreferences may use them.
        /// </summary>
        [ImportingConstructor]
        public AlertSettingsViewModel(IAlertPreferences alertPreferences, IPreferenceService preferenceService, IAlertService alertService)
        {
            _alertPreferences = alertPreferences;
            _preferenceService = preferenceService;
            _alertService = alertService;
            // These names are the values Play switches on. A name added here without a matching
            // case in Play would replay whatever stream the player last held.
            AlertTones = new List<string> { "Ding", "Chime", "Gong", "Buzzer", "Whistle" };
            // Starts empty so bindings see a list before the destination request answers.
            AlertDestinations = new List<AlertDestination>();
            InitializePreferences();
        }

        [Import]
        public SessionModel SessionModelData { get; set; }

        [Import]
        public Lazy<ILog> Logger { get; set; }

        [Import(typeof(IOpenBrowserCommand))]
        public ICommand LaunchBrowser { get; set; }

        /// <summary>
        /// Reads the imported SessionModelData, so it is only valid once MEF has set that property.
        /// </summary>
        public bool IsPopupSettingVisible
        {
            get { return SessionModelData.ProductId == ProductId.ActiveTrader; }
        }

        public AlertSettings PriceAlertSettings { get; set; }

        public AlertSettings TradeAlertSettings { get; set; }

        public AlertSettings AccountAlertSettings { get; set; }

        public AlertSettings NewsAlertSettings { get; set; }

        public AlertSettings EducationAlertSettings { get; set; }

        public AlertSettings SystemAlertSettings { get; set; }

        public List<string> AlertTones { get; private set; }

        public List<AlertDestination> AlertDestinations
        {
            get { return _alertDestinations; }
            private set
            {
                _alertDestinations = value;
                RaisePropertyChanged("AlertDestinations");
            }
        }

        public ICommand LaunchBrowserCommand
        {
            get
            {
                // Built once on first read. The endpoint string is wrapped in a Context under the
                // key "endpoint" and passed to the imported LaunchBrowser command.
                return _launchBrowserCommand ??
                       (_launchBrowserCommand = new RelayCommand<string>((endPoint) =>
                       {
                           var context = new Context();
                           context["endpoint"] = endPoint;
                           LaunchBrowser.Execute(context);
                       }));
            }
        }

        /// <summary>
        /// Without preferences this does nothing, leaving AlertDestinations empty and every
        /// category setting null. Otherwise the category settings are copied first, and then
        /// destinations are requested with a null payload and filled in by
        /// OnAlertDestinationRequestComplete.
        /// </summary>
        private void InitializePreferences()
        {
            if (_alertPreferences != null)
            {
                InitializePopUpPreferences();
                var request = new Request<object, ResponseWrapper<List<AlertDestination>>>(null,
                    OnAlertDestinationRequestComplete);
                request.Invoke(_alertService);
            }
        }

        /// <summary>
        /// Returns false only when there are no preferences. Otherwise it returns true whatever
        /// happens to the save request, because that request is sent without a callback.
        /// </summary>
        public bool UpdatePreference()
        {
            if (_alertPreferences != null)
            {
                UpdatePopUpPreferences();
                if (_alertPreferences.AlertDestinations != null)
                {
                    _alertPreferences.AlertDestinations.Clear();
                    _alertPreferences.AlertDestinations = null;
                }

                // Only selected destinations are stored. The merged platform entry is stored with
                // the platform address, which is exactly what OnAlertDestinationRequestComplete
                // checks for on the next load.
                _alertPreferences.AlertDestinations = new List<AlertDestinationData>();
                foreach (var alertDestination in AlertDestinations)
                {
                    if (alertDestination.IsSelected)
                    {
                        _alertPreferences.AlertDestinations.Add(new AlertDestinationData
                        {
                            Name = alertDestination.Name,
                            Address = alertDestination.Address,
                            Format = alertDestination.Format,
                            DestinationType = alertDestination.DestinationType,
                            IsSelected = alertDestination.IsSelected
                        });
                    }
                }
                var request = new Request<object, ResponseWrapper<bool>>();
                request.Invoke(_preferenceService);
                return true;
            }
            return false;
        }

        /// <summary>
        /// No validation blocks applying, so these settings are always accepted.
        /// </summary>
        public bool CanApply()
        {
            return true;
        }

        /// <summary>
        /// Builds the destination list from the service's answer, folding the three platform
        /// destinations into one entry and marking selections from saved preferences. For example,
        /// a response of "Active Trader Pro", "ActiveTraderPro.com" and one other destination
        /// yields two entries. The first is named "Active Trader Pro" and carries the platform
        /// address. A null response leaves the list unchanged.
        /// </summary>
        private void OnAlertDestinationRequestComplete(Response<object, ResponseWrapper<List<AlertDestination>>> response)
        {
            if (response != null)
            {
                var isPlatformDestinationAdded = false;
                // Null and empty saved lists behave differently: null takes the default branch
                // below, where the platform entry is selected, while an empty list leaves every
                // destination unselected.
                var wrappedSavedDestinations = _alertPreferences.AlertDestinations;
                var destinations = new List<AlertDestination>();
                if (wrappedSavedDestinations != null)
                {
                    foreach(var destination in response.Result.Response)
                    {
                        if(destination.Name.Equals(ActiveTraderDestination) || destination.Name.Equals(ActiveTraderProDestination) || destination.Name.Equals(ActiveTraderWebDestination))
                        {
                            // The platform entry is selected when any saved destination has the
                            // platform address, whatever name the service uses. The first matching
                            // response item supplies the entry's name, type and format, and later
                            // matches only set isPlatformDestinationAdded again.
                            destination.IsSelected = wrappedSavedDestinations.Any(d => d.Address.Equals(ActiveTraderPlatformDestination));
                            if(!isPlatformDestinationAdded)
                            {
                                destinations.Add(new AlertDestination
                                                        {
                                                            Name = destination.Name,
                                                            Address = ActiveTraderPlatformDestination,
                                                            DestinationType = destination.DestinationType,
                                                            Format = destination.Format,
                                                            IsSelected = destination.IsSelected
                                                        });
                            }
                            isPlatformDestinationAdded = true;
                        }
                        else
                        {
                            // Other destinations are matched to saved ones by name, not by
                            // address.
                            destination.IsSelected = wrappedSavedDestinations.Any(d => d.Name.Equals(destination.Name));
                            destinations.Add(new AlertDestination(destination));
                        }
                    }
                }
                else
                {
                    foreach (var destination in response.Result.Response)
                    {
                        if (destination.Name.Equals(ActiveTraderDestination) || destination.Name.Equals(ActiveTraderProDestination) || destination.Name.Equals(ActiveTraderWebDestination))
                        {
                            // With nothing saved, the platform entry defaults to selected.
                            destination.IsSelected = true;
                            if (!isPlatformDestinationAdded)
                            {
                                destinations.Add(new AlertDestination
                                {
                                    Name = destination.Name,
                                    Address = ActiveTraderPlatformDestination,
                                    DestinationType = destination.DestinationType,
                                    Format = destination.Format,
                                    IsSelected = destination.IsSelected
                                });  
                            }
                            isPlatformDestinationAdded = true;
                        }
                        else
                        {
                            // Other destinations keep the IsSelected value the service sent.
                            destinations.Add(new AlertDestination(destination));
                        }
                    }
                }
                // Assigning through the setter raises the change notification for the whole list.
                AlertDestinations = destinations;
            }
        }

        public ICommand PreviewSoundCommand
        {
            // Built once on first read; its parameter is a tone name from AlertTones.
            get { return _previewSoundCommand ?? (_previewSoundCommand = new RelayCommand<string>(param => Play(param))); }
        }

        /// <summary>
        /// Picks the resource stream for the tone and plays it on a pool thread. "Chime" maps to
        /// the Chimes resource. An unknown name leaves stream null, so the player's previous
        /// stream, if it has one, plays again.
        /// </summary>
        private void Play(string mode)
        {
            try
            {
                if (_soundPlayer == null) return;

                Stream stream = null;
                switch (mode)
                {
                    case "Ding":
                        stream = Resources.Ding;
                        break;
                    case "Buzzer":
                        stream = Resources.Buzzer;
                        break;
                    case "Chime":
                        stream = Resources.Chimes;
                        break;
                    case "Gong":
                        stream = Resources.Gong;
                        break;
                    case "Whistle":
                        stream = Resources.Whistle;
                        break;
                }
                // PlaySync runs on a pool thread so the UI does not block. Exceptions raised there
                // are logged inside the work item.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        // Holding the lock across both the stream swap and PlaySync keeps one
                        // preview from replacing the stream while another is still playing.
                        lock (_soundPlayer)
                        {
                            if (stream != null) _soundPlayer.Stream = stream;
                            _soundPlayer.PlaySync();
                        }
                    }
                    catch (Exception exception)
                    {
                        // Logger is an import, so this relies on MEF having set it by the time a
                        // preview runs.
                        Logger.Value.Error("Error playing sound", exception);
                    }
                });
            }
            catch (Exception exception)
            {
                Logger.Value.Error("Error playing sound", exception);
            }
        }

        /// <summary>
        /// Each category's AlertSettings is built from the saved settings object.
        /// UpdatePopUpPreferences later writes pop-up, sound and tone back to it field by field.
        /// </summary>
        private void InitializePopUpPreferences()
        {
            // The player is shared across previews, so previews take turns on it.
            _soundPlayer = new SoundPlayer();
            if (_alertPreferences != null)
            {
                PriceAlertSettings = new AlertSettings(_alertPreferences.PriceAlertSettings);
                TradeAlertSettings = new AlertSettings(_alertPreferences.TradeAlertSettings);
                AccountAlertSettings = new AlertSettings(_alertPreferences.AccountAlertSettings);
                NewsAlertSettings = new AlertSettings(_alertPreferences.NewsAlertSettings);
                EducationAlertSettings = new AlertSettings(_alertPreferences.EducationAlertSettings);
                SystemAlertSettings = new AlertSettings(_alertPreferences.SystemAlertSettings);
            }
        }

        /// <summary>
        /// Copies only IsPopUpSelected, IsSoundSelected and SelectedTone for each of the six
        /// categories. It depends on InitializePopUpPreferences having created the view model's
        /// settings objects.
        /// </summary>
        private void UpdatePopUpPreferences()
        {
            if (_alertPreferences != null)
            {
                _alertPreferences.PriceAlertSettings.IsPopUpSelected = PriceAlertSettings.IsPopUpSelected;
                _alertPreferences.PriceAlertSettings.IsSoundSelected = PriceAlertSettings.IsSoundSelected;
                _alertPreferences.PriceAlertSettings.SelectedTone = PriceAlertSettings.SelectedTone;
                _alertPreferences.TradeAlertSettings.IsPopUpSelected = TradeAlertSettings.IsPopUpSelected;
                _alertPreferences.TradeAlertSettings.IsSoundSelected = TradeAlertSettings.IsSoundSelected;
                _alertPreferences.TradeAlertSettings.SelectedTone = TradeAlertSettings.SelectedTone;
                _alertPreferences.AccountAlertSettings.IsPopUpSelected = AccountAlertSettings.IsPopUpSelected;
                _alertPreferences.AccountAlertSettings.IsSoundSelected = AccountAlertSettings.IsSoundSelected;
                _alertPreferences.AccountAlertSettings.SelectedTone = AccountAlertSettings.SelectedTone;
                _alertPreferences.NewsAlertSettings.IsPopUpSelected = NewsAlertSettings.IsPopUpSelected;
                _alertPreferences.NewsAlertSettings.IsSoundSelected = NewsAlertSettings.IsSoundSelected;
                _alertPreferences.NewsAlertSettings.SelectedTone = NewsAlertSettings.SelectedTone;
                _alertPreferences.EducationAlertSettings.IsPopUpSelected = EducationAlertSettings.IsPopUpSelected;
                _alertPreferences.EducationAlertSettings.IsSoundSelected = EducationAlertSettings.IsSoundSelected;
                _alertPreferences.EducationAlertSettings.SelectedTone = EducationAlertSettings.SelectedTone;
                _alertPreferences.SystemAlertSettings.IsPopUpSelected = SystemAlertSettings.IsPopUpSelected;
                _alertPreferences.SystemAlertSettings.IsSoundSelected = SystemAlertSettings.IsSoundSelected;
                _alertPreferences.SystemAlertSettings.SelectedTone = SystemAlertSettings.SelectedTone;
            }
        }
    }
}
