using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Tellevex.AdvancedChart.Behaviors;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.AdvancedChart.Extensions;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.Services;
using Tellevex.AdvancedChart.Subjects;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.Ralrivik.Commons.Reactive;

namespace Tellevex.AdvancedChart.ViewModels
{
    /// <summary>
    /// The tabs of the chart tool: one <see cref="AdvancedChartViewModel"/> per tab, the saved view
    /// the tabs show, and the actions on the selected tab. A view's preferences give one tab each.
    /// The user's saved views are loaded once the imports are in.
    /// </summary>
    [Export(typeof(ITabChartViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TabChartViewModel : ViewModelValidationBase, ITabChartViewModel, IPartImportsSatisfiedNotification
    {
        private readonly AdvancedChartViewModelCollection _tabs = new AdvancedChartViewModelCollection();
        private readonly ChartViewVisibility _chartViewVisibility = new ChartViewVisibility();
        private AdvancedChartViewModel _selectedAdvancedChartViewModel;
        private ChartPreference _currentView;
        private ChartPreferences _preferences = new ChartPreferences();
        private bool _hideTabForOneTab;
        private int _maxTabs = 10;
        private ISubjectSubscriptionService _subjectSubscriptionService;

        public TabChartViewModel()
        {
            _currentView = new ChartPreference();
            SaveCurrentViewCommand = new DelegateCommand(SaveCurrentView);
        }

        [Import(AllowDefault = true)]
        public IChartPreferencesService ChartPreferencesService { get; set; }

        [Import(typeof(IConfigurationService), AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        /// <summary>
        /// Opens the save dialog for the view the tabs show.
        /// </summary>
        public DelegateCommand SaveCurrentViewCommand { get; private set; }

        /// <summary>
        /// The charts of the tabs publish their changes and user actions for themselves; they are
        /// handed on as this tab chart's, which is what the tool hosting it follows.
        /// </summary>
        [Import(typeof(ISubjectSubscriptionService))]
        public ISubjectSubscriptionService SubjectSubscriptionService
        {
            get { return _subjectSubscriptionService; }
            set
            {
                _subjectSubscriptionService = value;
                value.GetEvent<AdvancedChartChangedSubject>()
                    .Where(change => _tabs.Contains(change.AdvancedChartViewModel as AdvancedChartViewModel))
                    .Subscribe(change => value.Publish(new ChartChangedSubject
                    {
                        ChangeType = change.ChangeType,
                        TabChartViewModel = this,
                        AdvancedChartViewModel = change.AdvancedChartViewModel
                    }));
                value.GetEvent<AdvancedChartUserActionSubject>()
                    .Where(action => _tabs.Contains(action.AdvancedChartViewModel as AdvancedChartViewModel))
                    .Subscribe(action => value.Publish(new UserActionSubject
                    {
                        TabChartViewModel = this,
                        ActionType = action.ActionType,
                        MenuType = action.MenuType,
                        MenuItemType = action.MenuItemType
                    }));
            }
        }

        /// <summary>
        /// Makes the chart of a new tab; by default the container's export of the chart view
        /// model.
        /// </summary>
        public Func<AdvancedChartViewModel> CreateChart { get; set; }

        /// <summary>
        /// The tabs as the tab control binds them.
        /// </summary>
        public AdvancedChartViewModelCollection Tabs
        {
            get { return _tabs; }
        }

        public IList<IAdvancedChartViewModel> AdvancedChartViewModels
        {
            get { return _tabs.Cast<IAdvancedChartViewModel>().ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Setting a view gives one tab per preference of the view and applies each preference to
        /// its tab; tabs beyond the view's preferences are removed. Read, the view holds the tabs'
        /// chart states as they are now, so that what is saved is what is shown.
        /// </summary>
        public ChartPreference CurrentView
        {
            get
            {
                _currentView.Preferences = _tabs.Select(tab => tab.CurrentChartState).ToList();
                return _currentView;
            }
            set
            {
                _currentView = value ?? new ChartPreference();
                ApplyView(_currentView);
                RaisePropertyChanged("CurrentView");
            }
        }

        public ChartPreferences Preferences
        {
            get { return _preferences; }
            set
            {
                _preferences = value ?? new ChartPreferences();
                RaisePropertyChanged("Preferences");
            }
        }

        public IAdvancedChartViewModel SelectedAdvancedChartViewModel
        {
            get
            {
                if (_selectedAdvancedChartViewModel == null && _tabs.Count == 0)
                {
                    AddTab();
                }
                return _selectedAdvancedChartViewModel;
            }
            set
            {
                var chart = value as AdvancedChartViewModel;
                if (chart != null && _tabs.Contains(chart) && chart != _selectedAdvancedChartViewModel)
                {
                    _selectedAdvancedChartViewModel = chart;
                    RaisePropertyChanged("SelectedAdvancedChartViewModel");
                    RaisePropertyChanged("Symbol");
                }
            }
        }

        public string Symbol
        {
            get { return _selectedAdvancedChartViewModel == null ? string.Empty : _selectedAdvancedChartViewModel.Symbol; }
        }

        public bool HideTabForOneTab
        {
            get { return _hideTabForOneTab; }
            set
            {
                if (_hideTabForOneTab != value)
                {
                    _hideTabForOneTab = value;
                    RaisePropertyChanged("HideTabForOneTab");
                }
            }
        }

        public IChartViewVisibility ChartViewVisibility
        {
            get { return _chartViewVisibility; }
        }

        public int MaxTabs
        {
            get { return _maxTabs; }
            set
            {
                if (_maxTabs != value)
                {
                    _maxTabs = value;
                    RaisePropertyChanged("MaxTabs");
                }
            }
        }

        public void Refresh()
        {
            _tabs.ToList().ForEach(tab => tab.Refresh());
        }

        public void Clear()
        {
            _tabs.ToList().ForEach(tab => tab.Clear());
        }

        /// <summary>
        /// A tool opened without a saved view has no tab yet: it gets one for the symbol.
        /// </summary>
        public void RequestData(string symbol)
        {
            if (_tabs.Count == 0)
            {
                AddTab();
            }
            _tabs.ToList().ForEach(tab => tab.RequestData(symbol));
            RaisePropertyChanged("Symbol");
        }

        public void RemoveTab(IAdvancedChartViewModel viewModel)
        {
            RemoveTab(_tabs.IndexOf(viewModel as AdvancedChartViewModel));
        }

        /// <summary>
        /// The last tab is never removed; the tab before a removed selected tab becomes the
        /// selected one.
        /// </summary>
        public void RemoveTab(int index)
        {
            if (index < 0 || index >= _tabs.Count || _tabs.Count <= 1)
            {
                return;
            }

            var tab = _tabs[index];
            _tabs.RemoveAt(index);
            tab.Clear();
            if (tab == _selectedAdvancedChartViewModel)
            {
                _selectedAdvancedChartViewModel = null;
                SetActiveTab(Math.Max(0, index - 1));
            }
            RaisePropertyChanged("AdvancedChartViewModels");
        }

        /// <summary>
        /// Adds a tab at the index (at the end for -1) and selects it; returns its index, or -1
        /// when MaxTabs tabs are open already.
        /// </summary>
        public int AddTab(int index = -1)
        {
            if (_tabs.Count >= MaxTabs)
            {
                return -1;
            }

            var chart = CreateChart != null ? CreateChart() : (AdvancedChartViewModel)ServiceManager.GetInstance<IAdvancedChartViewModel>();
            // Each chart streams its ticks through the shared provider and has its own Recognia
            // provider, whose event caches are per chart.
            chart.StreamingDataProvder = ServiceManager.GetInstance<IStreamingDataProvider>();
            chart.RecogniaDataProvider = ServiceManager.GetInstance<IRecogniaDataProvider>();
            if (index < 0 || index > _tabs.Count)
            {
                index = _tabs.Count;
            }
            _tabs.Insert(index, chart);
            SetActiveTab(index);
            RaisePropertyChanged("AdvancedChartViewModels");
            return index;
        }

        public void SetActiveTab(int index)
        {
            if (index >= 0 && index < _tabs.Count)
            {
                SelectedAdvancedChartViewModel = _tabs[index];
            }
        }

        public void Print()
        {
            var chart = SelectedAdvancedChartViewModel as AdvancedChartViewModel;
            if (chart != null)
            {
                chart.ChartViewInteractions._print.Raise();
            }
        }

        public void Export(Stream fileStream, ExportFileType fileType)
        {
            if (SelectedAdvancedChartViewModel != null)
            {
                SelectedAdvancedChartViewModel.Export(fileStream, fileType);
            }
        }

        /// <summary>
        /// Shows the saved view of that name; an unknown name leaves the current view.
        /// </summary>
        public void ApplyPreference(string name)
        {
            var view = Preferences == null ? null : Preferences.FindView(name);
            if (view != null)
            {
                Preferences.LastUsedViewName = view.ViewName;
                CurrentView = view;
            }
        }

        public void RestoreSystemDefaultView()
        {
            CurrentView = new ChartPreference();
        }

        public void SaveAsImage()
        {
            var chart = SelectedAdvancedChartViewModel as AdvancedChartViewModel;
            if (chart != null)
            {
                chart.ChartViewInteractions.SaveAsImage.Raise(
                    new SaveAsImageActionParameter { TimeStamp = chart.GenerateMarketTimeStampForSaveAsImage() }, interaction => { });
            }
        }

        public void OnImportsSatisfied()
        {
            if (ChartPreferencesService != null && ConfigurationService != null)
            {
                var chart = ConfigurationService.GetContainer("Chart");
                var request = new ChartPreferencesRequest
                {
                    PreferenceType = ChartPreferenceType.All,
                    PreferenceRequest = new Ralrivik.Commons.Services.Preferences.PreferenceRequest
                    {
                        Version = chart.GetValue<string>("applicationVersion", "3.0"),
                        ApplicationName = chart.GetValue<string>("applicationName", "YOUR_APPLICATION_NAME"),
                        EndPoint = chart.GetValue<string>("oltxURL", null)
                    }
                };
                ChartPreferencesService.Load(request,
                    response => DispatcherHelper.ExecuteOnUiThread(() => Preferences = response.Preferences), error => { });
            }
        }

        /// <summary>
        /// The save dialog works on the view as shown, the saved views and the selected tab; it
        /// is raised through the selected chart, whose view shows it.
        /// </summary>
        private void SaveCurrentView()
        {
            var chart = (AdvancedChartViewModel)SelectedAdvancedChartViewModel;
            var saveViewModel = ServiceManager.GetInstance<ChartSaveViewModel>();
            saveViewModel.CurrentView = CurrentView;
            saveViewModel.Preferences = Preferences;
            saveViewModel.SelectedTabIndex = _tabs.IndexOf(chart);
            saveViewModel.SavedViewItems = new ObservableCollection<SavedChartViewInfo>();
            Preferences.ChartViews.ForEach(view => saveViewModel.SavedViewItems.Add(view, false, view.ViewName == Preferences.DefaultViewName));
            if (saveViewModel.SavedViewItems.Count == 0)
            {
                saveViewModel.SavedViewItems.AddNoViewsSaved();
            }
            saveViewModel.InitializeSaveView();
            chart.ChartViewInteractions.SaveCurrentView.Raise(saveViewModel, interaction => { });
        }

        private void ApplyView(ChartPreference view)
        {
            var preferences = view.Preferences.Count > 0 ? view.Preferences : new List<Preference> { new Preference() };
            while (_tabs.Count < preferences.Count && AddTab() >= 0)
            {
            }
            while (_tabs.Count > preferences.Count)
            {
                RemoveTab(_tabs.Count - 1);
            }

            for (var i = 0; i < _tabs.Count; i++)
            {
                _tabs[i].ApplyPreference(preferences[i], view.SaveOptions);
            }
            HideTabForOneTab = !view.ShowTabHeader;
            SetActiveTab(0);
        }
    }
}
