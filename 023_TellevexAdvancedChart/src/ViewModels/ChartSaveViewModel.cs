namespace Tellevex.AdvancedChart.ViewModels
{
    using Common.Enums;
    using Tellevex.AdvancedChart.Common.Models;
    using Tellevex.AdvancedChart.Enums;
    using Tellevex.AdvancedChart.Extensions;
    using Tellevex.AdvancedChart.Models;
    using Tellevex.AdvancedChart.Services;
    using Tellevex.AdvancedChart.Subjects;
    using Tellevex.Ralrivik.Commons;
    using Tellevex.Ralrivik.Commons.Extensions;
    using Tellevex.Ralrivik.Commons.Interactivity;
    using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
    using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
    using Tellevex.Ralrivik.Commons.Reactive;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    /// This class implements chart Save view
    /// </summary>
    [Export(typeof(ChartSaveViewModel))]
    public class ChartSaveViewModel : ViewModelValidationBase, IInteraction
    {
        private string _currentViewName;

        private bool _isDefaultViewChecked;
        private SaveOptions _saveOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartSaveViewModel"/> class.
        /// </summary>
        public ChartSaveViewModel()
        {
            // -1 means no tab is selected. InitializeSaveIndicators then matches no tab, and
            // SaveCurrentView falls back to the first tab.
            SelectedTabIndex = -1;

            _currentViewName = string.Empty;
            _isDefaultViewChecked = false;

            _saveOptions = new SaveOptions();

            CloseWindow = new InteractionTrigger();
            ShowMessageBox = new InteractionTrigger();
        }

        #region Properties

        /// <summary>
        /// Gets ShowMessageBox
        /// </summary>
        public InteractionTrigger ShowMessageBox { get; private set; }

        /// <summary>
        /// Gets CloseWindow
        /// </summary>
        public InteractionTrigger CloseWindow { get; private set; }

        /// <summary>
        /// Gets or sets the current view.
        /// </summary>
        /// <value>The current view.</value>
        public ChartPreference CurrentView { get; set; }

        /// <summary>
        /// Gets or sets the preferences.
        /// </summary>
        /// <value>The preferences.</value>
        public ChartPreferences Preferences { get; set; }

        /// <summary>
        /// Gets or sets the chart preferences service.
        /// </summary>
        /// <value>The chart preferences service.</value>
        [Import(RequiredCreationPolicy = CreationPolicy.Shared, AllowDefault = true)]
        public IChartPreferencesService ChartPreferencesService { get; set; }

        /// <summary>
        /// Gets or sets the configuration service.
        /// </summary>
        /// <value>The configuration service.</value>
        [Import(RequiredCreationPolicy = CreationPolicy.Shared, AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        /// <summary>
        /// Gets or sets the name of the current view.
        /// </summary>
        /// <value>The name of the current view.</value>
        public string CurrentViewName
        {
            get
            {
                return this._currentViewName;
            }

            set
            {
                if (this._currentViewName != value)
                {
                    this._currentViewName = value;
                    this.RaisePropertyChanged("CurrentViewName");
                    // IsSaveEnabled is derived from the name, so the button state must be
                    // refreshed with it.
                    this.RaisePropertyChanged("IsSaveEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether default view is checked
        /// </summary>
        public bool IsDefaultViewChecked
        {
            get
            {
                return this._isDefaultViewChecked;
            }

            set
            {
                if (this._isDefaultViewChecked != value)
                {
                    this._isDefaultViewChecked = value;

                    this.RaisePropertyChanged("IsDefaultViewChecked");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether save button is enabled
        /// </summary>
        public bool IsSaveEnabled
        {
            // Empty or whitespace-only names cannot be saved.
            get { return !string.IsNullOrWhiteSpace(CurrentViewName); }
        }

        /// <summary>
        /// Gets or sets the save options.
        /// </summary>
        /// <value>The save options.</value>
        public SaveOptions SaveOptions
        {
            get
            {
                return this._saveOptions;
            }

            private set
            {
                if (this._saveOptions != null)
                {
                    this._saveOptions = value;
                    this.RaisePropertyChanged("SaveOptions");
                }
            }
        }

        /// <summary>
        /// Gets or sets the saved view items.
        /// </summary>
        /// <value>The saved view items.</value>
        internal System.Collections.ObjectModel.ObservableCollection<SavedChartViewInfo> SavedViewItems { get; set; }

        internal string PreferenceChangePublisherId { get; set; }

        /// <summary>
        /// Gets or sets the index of the selected tab.
        /// </summary>
        public int SelectedTabIndex { get; set; }

        /// <summary>
        /// Gets or sets the subject subscription service.
        /// </summary>
        /// <value>The subject subscription service.</value>
        [Import(typeof(ISubjectSubscriptionService))]
        public ISubjectSubscriptionService SubjectSubscriptionService { get; set; }

        /// <summary>
        /// Gets a value indicating whether save indicators checkbox is enabled
        /// </summary>
        public bool IsSaveIndicatorsEnabled { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called when save button is clicked
        /// </summary>
        public void OnSave()
        {
            // The name match is exact and case-sensitive. A match goes through overwrite
            // confirmation instead of saving at once. SavedViewItems must be set before this runs.
            SavedChartViewInfo viewInfo = (from item in SavedViewItems where item.ViewName == CurrentViewName select item).FirstOrDefault();

            if (viewInfo != null)
            {
                string message = string.Format("A saved view called {0} already exists.\nDo you want to replace it?", CurrentViewName);

                // Nothing is saved here. Saving and closing happen in ViewAlreadyExistsCallback,
                // and only after the user answers.
                ShowMessageBox.Raise(new MessageBoxEventArgs("VIEW ALREADY EXISTS", message, MessageBoxButtons.Yes | MessageBoxButtons.No, MessageBoxIcon.Question, ViewAlreadyExistsCallback));
            }
            else
            {
                // Save runs before close, so the window closes only after the view is stored and
                // the change is published.
                SaveCurrentView();
                CloseWindow.Raise();
            }
        }

        /// <summary>
        /// Called when cancel button is clicked
        /// </summary>
        public void OnCancel()
        {
            CloseWindow.Raise();
        }

        /// <summary>
        /// Initializes the save view.
        /// </summary>
        public void InitializeSaveView()
        {
            if (this.CurrentView == null)
            {
                this.CurrentView = new ChartPreference();
            }

            // Copies into the existing instance rather than replacing it, so bindings to
            // SaveOptions keep seeing the same object.
            this._saveOptions.CopyFrom(this.CurrentView.SaveOptions);

            // The system default view name is never offered as a save name. The field stays empty,
            // which keeps Save disabled until the user types a name.
            if (this.CurrentView.ViewName != ChartPreference.SystemDefaltViewName)
            {
                this.CurrentViewName = this.CurrentView.ViewName;
            }

            this.IsDefaultViewChecked = this.SavedViewItems.IsDefaultView(this.CurrentView);

            // When nothing but the placeholder is saved, the first real view becomes the default.
            // This overrides the value set just above.
            if (this.SavedViewItems.IsNoChartViewSaved())
            {
                this.IsDefaultViewChecked = true;
            }

            // Runs after CopyFrom, so the selected tab's point-and-figure check overrides the
            // copied SaveIndicators value.
            this.InitializeSaveIndicators();
        }

        /// <summary>
        /// Initializes the save indicators.
        /// </summary>
        private void InitializeSaveIndicators()
        {
            List<Preference> prefs = this.CurrentView.Preferences;
            int prefCount = prefs.Count;
            // Equivalent to a bounds-checked prefs[SelectedTabIndex]. If the index is out of
            // range, nothing changes and IsSaveIndicatorsEnabled keeps its previous value, which
            // starts as false.
            for (int i = 0; i < prefCount; i++)
            {
                if (this.SelectedTabIndex == i)
                {
                    // For point-and-figure charts, indicators are not saved and the checkbox is
                    // disabled.
                    bool isPnfChart = prefs[i].ChartSettings.IsPnFChart;
                    this._saveOptions.SaveIndicators = !isPnfChart;
                    this.IsSaveIndicatorsEnabled = !isPnfChart;
                    this.RaisePropertyChanged("IsSaveIndicatorsEnabled");
                    break;
                }
            }
        }

        /// <summary>
        /// Save current view
        /// </summary>
        private void SaveCurrentView()
        {
            ChartPreference newPreference = new ChartPreference();
            newPreference.CopyFrom(this.CurrentView, this.SaveOptions);
            newPreference.ViewName = this.CurrentViewName;

            // With tab headers hidden only one tab is visible, so only that tab is kept. Example:
            // 3 tabs with SelectedTabIndex 2 saves only the third tab. With index -1 or 5, the
            // first tab is saved.
            if (!newPreference.ShowTabHeader && newPreference.Preferences.Count > 1)
            {
                Preference tabPreference = newPreference.Preferences[0];

                if (this.SelectedTabIndex >= 0 && this.SelectedTabIndex < newPreference.Preferences.Count)
                {
                    tabPreference = newPreference.Preferences[this.SelectedTabIndex];
                }

                newPreference.Preferences.Clear();

                newPreference.Preferences.Add(tabPreference);
            }

            // Renames the live view too, so it now carries the name it was saved under.
            this.CurrentView.ViewName = newPreference.ViewName;

            // If the only item in the saved items is none view, then it needs to be removed as we are going to save a valid view.
            if (this.SavedViewItems.IsNoChartViewSaved())
            {
                // Must run before Add, or the placeholder would stay beside the new view.
                this.SavedViewItems.Clear();
            }

            // Runs on the copy, so the live view's trend-line preferences are left as they were.
            this.ProcessPreferenceForPnFChart(newPreference);

            // Returns the entry as stored, which carries the default flag used below.
            var newSavedViewInfo = this.SavedViewItems.Add(newPreference, true, this.IsDefaultViewChecked, includeViewName: true, includeIsDefault: true);

            this.SavePreference(newSavedViewInfo);
        }

        /// <summary>
        /// Processes the preference for pn f chart.
        /// </summary>
        /// <param name="newPreference">The new preference.</param>
        private void ProcessPreferenceForPnFChart(ChartPreference newPreference)
        {
            // If the chart is PnF chart, then preferences for Recognia trendlines should clear for all tabs.
            List<Preference> preferences = newPreference.Preferences;

            foreach (Preference preference in preferences)
            {
                if (preference.ChartSettings.IsPnFChart)
                {
                    preference.RecogniaPreference.Reset();
                }
            }
        }

        /// <summary>
        /// Saves the preference.
        /// </summary>
        /// <param name="savedViewInfo">Saved view info.</param>
        private void SavePreference(SavedChartViewInfo savedViewInfo)
        {
            // Without the service nothing is persisted or published. The in-memory list already
            // holds the new view, and the window still closes.
            if (this.ChartPreferencesService == null)
            {
                return;
            }

            // Rebuilds the whole collection from SavedViewItems, so the persisted list mirrors it,
            // including a replaced entry.
            this.Preferences.ChartViews.Clear();
            this.SavedViewItems.ToList().ForEach(viewInfo => this.Preferences.ChartViews.Add(viewInfo.SavedChartView));
            this.Preferences.LastUsedViewName = savedViewInfo.ViewName;

            if (savedViewInfo.IsDefault)
            {
                this.Preferences.DefaultViewName = savedViewInfo.ViewName;
                this.ChartPreferencesService.Save(this.GetPreferenceRequest(ChartPreferenceType.ChartViewsCollection | ChartPreferenceType.LastUsedViewName | ChartPreferenceType.DefaultViewName));
                this.PublishPreferenceChangeEvent(savedViewInfo.SavedChartView, savedViewInfo.ViewName, true);
            }
            else
            {
                // Unchecking default on the view that was the default clears the default name.
                // Saving some other view as non-default leaves the existing default untouched.
                if (this.Preferences.DefaultViewName == savedViewInfo.ViewName)
                {
                    this.Preferences.DefaultViewName = string.Empty;
                    this.ChartPreferencesService.Save(this.GetPreferenceRequest(ChartPreferenceType.ChartViewsCollection | ChartPreferenceType.LastUsedViewName | ChartPreferenceType.DefaultViewName));
                    // An empty default name signals that no default view is set.
                    this.PublishPreferenceChangeEvent(savedViewInfo.SavedChartView, string.Empty, true);
                }
                else
                {
                    this.ChartPreferencesService.Save(this.GetPreferenceRequest(ChartPreferenceType.ChartViewsCollection | ChartPreferenceType.LastUsedViewName));
                    this.PublishPreferenceChangeEvent(savedViewInfo.SavedChartView, string.Empty, false);
                }
            }
        }

        /// <summary>
        /// Publishes the preference change event.
        /// </summary>
        /// <param name="preference">The preference.</param>
        /// <param name="defaultViewName">Name of the default view.</param>
        /// <param name="includeDefaultName">if set to <c>true</c> [include default name].</param>
        private void PublishPreferenceChangeEvent(ChartPreference preference, string defaultViewName, bool includeDefaultName)
        {
            if (this.SubjectSubscriptionService != null)
            {
                // Every event carries the new view and the last-used name. PublisherId lets
                // receivers recognise events raised by this instance.
                var preferenceChanged = new PreferenceChangedSubject
                {
                    PreferenceChangeType = PreferenceChangeType.LastUsedViewNameChanged | PreferenceChangeType.NewSavedChart,
                    NewSavedChart = preference,
                    LastUsedViewName = preference.ViewName,
                    PublisherId = this.PreferenceChangePublisherId
                };

                // The default name and its change flag are added only when the default actually
                // changed.
                if (includeDefaultName)
                {
                    preferenceChanged.DefaultViewName = defaultViewName;
                    preferenceChanged.PreferenceChangeType = preferenceChanged.PreferenceChangeType | PreferenceChangeType.DefaultViewNameChanged;
                }

                this.SubjectSubscriptionService.Publish(preferenceChanged);
            }
        }

        private void ViewAlreadyExistsCallback(MessageBoxResult result)
        {
            // Any answer other than Yes saves nothing and leaves the dialog open, so the user can
            // pick another name.
            if (result == MessageBoxResult.Yes)
            {
                this.SaveCurrentView();
                this.CloseWindow.Raise();
            }
        }

        /// <summary>
        /// Gets the preference request.
        /// </summary>
        /// <param name="prefType">Type of the pref.</param>
        /// <returns>Returns the chart preference request.</returns>
        private ChartPreferencesRequest GetPreferenceRequest(ChartPreferenceType prefType)
        {
            // Values come from the "Chart" container, with the given defaults when a key is
            // absent. The endpoint is null if unset. This is only reached when
            // ChartPreferencesService is present.
            var request = new ChartPreferencesRequest
            {
                PreferenceType = prefType,
                Preferences = this.Preferences,
                PreferenceRequest = new Ralrivik.Commons.Services.Preferences.PreferenceRequest
                {
                    Version = this.ConfigurationService.GetContainer("Chart").GetValue<string>("applicationVersion", "3.0"),
                    ApplicationName = this.ConfigurationService.GetContainer("Chart").GetValue<string>("applicationName", "YOUR_APPLICATION_NAME"),
                    EndPoint = this.ConfigurationService.GetContainer("Chart").GetValue<string>("oltxURL", null)
                }
            };

            return request;
        }

        #endregion
    }
}
