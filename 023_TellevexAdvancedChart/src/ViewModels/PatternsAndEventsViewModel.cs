/*
 * Backs a dialog where the user picks trading horizons and, for each event type, which trend
 * indications to include, kept in two parallel lists: technical and anticipated. Setting
 * RecogniaDataProvider starts loading the event types. When loading finishes, on the UI thread,
 * both info lists are rebuilt, each info's filter is bound to one of eight per-group trend
 * properties, and the infos are sorted into eight grouped collections. Setting RecogniaPreference
 * copies saved choices onto those infos. Apply writes the choices back into that same preference
 * object, then raises CloseWindow. Per-info change handlers keep the "all selected" flags and
 * Apply's enabled state current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Collections.ObjectModel;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.ApplicationFramework;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Interactivity;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
using Tellevex.Ralrivik.Commons.Reactive;
using Tellevex.Ralrivik.Commons.Services.Account;
using Tellevex.Ralrivik.Commons.Services.Omniture;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using Tellevex.AdvancedChart.Subjects;

namespace Tellevex.AdvancedChart.ViewModels
{
    /// <summary>
    /// NonShared creation gives each import a new instance, so two dialogs never share selections,
    /// horizons or loaded event lists.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(PatternsAndEventsViewModel))]
    public class PatternsAndEventsViewModel : ViewModelBase, IInteraction, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// These eight group filters all start at Both. They are the binding sources set up in the
        /// constructor, so changing one pushes its value into the filter of every info of that
        /// group.
        /// </summary>
        private RecogniaEventTrendIndications _technicalClassicTrendIndication = RecogniaEventTrendIndications.Both;
        private RecogniaEventTrendIndications _technicalIndicatorsTrendIndication = RecogniaEventTrendIndications.Both;
        private RecogniaEventTrendIndications _technicalOscillatorsTrendIndication = RecogniaEventTrendIndications.Both;
        private RecogniaEventTrendIndications _technicalShortTermTrendIndication = RecogniaEventTrendIndications.Both;

        private RecogniaEventTrendIndications _anticipatedClassicTrendIndication = RecogniaEventTrendIndications.Both;
        private RecogniaEventTrendIndications _anticipatedIndicatorsTrendIndication = RecogniaEventTrendIndications.Both;
        private RecogniaEventTrendIndications _anticipatedOscillatorsTrendIndication = RecogniaEventTrendIndications.Both;
        private RecogniaEventTrendIndications _anticipatedShortTermTrendIndication = RecogniaEventTrendIndications.Both;

        /// <summary>
        /// Empty until the provider finishes loading; it is then replaced by the provider's list,
        /// and RegenerateEventTypeInfos builds the info lists from it.
        /// </summary>
        private RecogniaEventTypes _recogniaEventTypes = new RecogniaEventTypes();
        private RecogniaEventTradingHorizon _tradingHorizon;
        /// <summary>
        /// The object OnApply writes the user's choices into. It is replaced through
        /// RecogniaPreference and mutated in place by UpdateRecongniaPreference.
        /// </summary>
        private RecogniaPreference _recogniaPreference = new RecogniaPreference();
        /// <summary>
        /// Scratch object that CanExecuteApply refills from the current UI state on every query, so
        /// it can be compared with InitialRecogniaPreference. It is never handed out.
        /// </summary>
        private RecogniaPreference _currentRecogniaPreference = new RecogniaPreference();
        private bool _isBusy;
        private bool _isNothingSelected;
        private bool _isTechnicalAnalysisOpened;

        private IRecogniaDataProvider _recogniaDataProvider;

        /// <summary>
        /// Maps an event class to a binding onto one of this object's per-group trend properties.
        /// Indicator and Indicator2 share the Classic property, and a class missing from the map
        /// gets no filter binding.
        /// </summary>
        private Dictionary<RecogniaEventClass, Binding> _anticipatedTrendIndicationBindings;
        private Dictionary<RecogniaEventClass, Binding> _technicalTrendIndicationBindings;

        public InteractionTrigger CloseWindow { get; private set; }

        [Import(typeof(IConfigurationService), AllowDefault = true)]
        public IConfigurationService ConfigurationService { get; set; }

        [Import(typeof(ISubjectSubscriptionService))]
        public ISubjectSubscriptionService SubjectSubscriptionService { get; set; }

        /// <summary>
        /// With AllowDefault the import may stay null; IsActiveTrader then reports false.
        /// </summary>
        [Import(RequiredCreationPolicy = CreationPolicy.Shared, AllowDefault = true)]
        public IUserInfo UserInfo { get; set; }

        /// <summary>
        /// Static choice lists shared by every instance and filled once by the static constructor.
        /// The second list adds Others to the three common choices.
        /// </summary>
        public static ObservableCollection<RecogniaEventTrendIndications> TrendIndications { get; private set; }

        public static ObservableCollection<RecogniaEventTrendIndications> TrendIndicationsWithOthers { get; private set; }

        /// <summary>
        /// Full lists holding one info per usable event type. OnApply and UpdateRecongniaPreference
        /// read these, while the eight grouped collections are per-class views of the same info
        /// objects.
        /// </summary>
        public List<RecogniaEventTypeInfo> TechnicalEventTypeInfos { get; private set; }
        public List<RecogniaEventTypeInfo> AnticipatedEventTypeInfos { get; private set; }

        /// <summary>
        /// Set by OnApply to flag that the applied choices would select nothing. The change
        /// notification is raised on every set, even when the value stays the same.
        /// </summary>
        public bool IsNothingSelected
        {
            get { return _isNothingSelected; }
            set
            {
                if (_isNothingSelected != value)
                {
                    _isNothingSelected = value;
                }
                RaisePropertyChanged("IsNothingSelected");
            }
        }

        /// <summary>
        /// While this is false, CanExecuteApply enables Apply without comparing against
        /// InitialRecogniaPreference.
        /// </summary>
        public bool IsTechnicalAnalysisOpened
        {
            get { return _isTechnicalAnalysisOpened; }
            set
            {
                if (_isTechnicalAnalysisOpened != value)
                {
                    _isTechnicalAnalysisOpened= value;
                }
                RaisePropertyChanged("IsTechnicalAnalysisOpened");
            }
        }
        /// <summary>
        /// Only consulted by InitializeRecogniaPreference, to allow the configured select-all
        /// default. It must be set before RecogniaPreference to have any effect.
        /// </summary>
        public bool IsTechnicalAnalysisNeverOpened { get; set; }

        /// <summary>
        /// Baseline for CanExecuteApply: once technical analysis has been opened, Apply stays
        /// disabled until the current choices differ from this preference.
        /// </summary>
        public RecogniaPreference InitialRecogniaPreference { get; set; }

        /// <summary>
        /// Assigning a new, non-null instance copies its horizon and selections into the view
        /// state. The selections are matched against infos that already exist, so assign it after
        /// the event types have loaded. If it is assigned earlier, the lists are empty and only the
        /// trading horizon is taken over.
        /// </summary>
        internal RecogniaPreference RecogniaPreference
        {
            get { return _recogniaPreference; }
            set
            {
                // A null assignment is ignored and keeps the previous preference and view state.
                if (value == null)
                {
                    return;
                }
                if (_recogniaPreference != value)
                {
                    _recogniaPreference = value;
                    RaisePropertyChanged("RecogniaPreference");

                    InitializeRecogniaPreference();
                }
            }
        }

        /// <summary>
        /// The trading horizon is copied every time. If the preference holds any selections, each
        /// info takes the trend indication of the selection with the same ID, and infos without a
        /// match keep whatever they had. With no selections at all, the configured select-all
        /// default may apply instead.
        /// </summary>
        private void InitializeRecogniaPreference()
        {
            TradingHorizon = _recogniaPreference.TradingHorizon;

            // For example, one saved technical selection {ID 5, Bearish} and no anticipated ones
            // still take this branch. Only the technical info with ID 5 changes, and the
            // anticipated loop finds no matches.
            if (_recogniaPreference.SelectedTechnicalEvents.Count > 0 || _recogniaPreference.SelectedAnticipatedEvents.Count > 0)
            {
                TechnicalEventTypeInfos.ForEach(info =>
                    {
                        RecogniaEventTypeSelectionInfo technicalSelection = _recogniaPreference.SelectedTechnicalEvents.FirstOrDefault(selection => selection.ID == info.EventType.ID);
                        if (technicalSelection != null)
                        {
                            info.SelectedTrendIndication = technicalSelection.TrendIndication;
                        }
                    });

                AnticipatedEventTypeInfos.ForEach(info =>
                    {
                        RecogniaEventTypeSelectionInfo anticipatedSelection = _recogniaPreference.SelectedAnticipatedEvents.FirstOrDefault(selection => selection.ID == info.EventType.ID);
                        if (anticipatedSelection != null)
                        {
                            info.SelectedTrendIndication = anticipatedSelection.TrendIndication;
                        }
                    });
            }
            else
            {
                // Reads the "SelectedAllPatternsAndEvents" flag from the "Recognia" configuration
                // container, with false as the default when it is absent.
                bool isSelectAll = ConfigurationService.GetContainer("Recognia").GetValue("SelectedAllPatternsAndEvents", false);
                if (isSelectAll && IsTechnicalAnalysisNeverOpened)
                {
                    // Each of these three setters goes through TradingHorizon, so all three
                    // horizon bits end up set and the horizon notifications fire.
                    IsShortTermSelected = isSelectAll;
                    IsIntermediateTermSelected = isSelectAll;
                    IsLongTermSelected = isSelectAll;
                    // Sets IsAllSelected to true on every info in both full lists, hidden or not.
                    TechnicalEventTypeInfos.ToList().ForEach(info => info.IsAllSelected = isSelectAll);
                    AnticipatedEventTypeInfos.ToList().ForEach(info => info.IsAllSelected = isSelectAll);
                }
            }
        }

        /// <summary>
        /// True only when UserInfo, its EntitlementInfo and DirectedTrading are all present and
        /// true. It decides whether event type ID 2000 is loaded and whether anticipated selections
        /// count in OnApply.
        /// </summary>
        public bool IsActiveTrader
        {
            get { return UserInfo != null && UserInfo.EntitlementInfo != null && UserInfo.EntitlementInfo.DirectedTrading; }
        }

        public bool DialogResult { get; private set; }

        /// <summary>
        /// True from construction until loading succeeds or fails. Every change re-queries Apply,
        /// which stays disabled while this is true.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    RaisePropertyChanged("IsBusy");
                    ApplyCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Assigning a different, non-null provider starts InitializeEventTypes with a success
        /// callback and a failure callback. Both callbacks clear IsBusy. Only a successful load
        /// that yields a non-null list rebuilds the infos and fills the grouped collections.
        /// </summary>
        internal IRecogniaDataProvider RecogniaDataProvider
        {
            get { return _recogniaDataProvider; }
            set
            {
                if (_recogniaDataProvider != value)
                {
                    _recogniaDataProvider = value;

                    RaisePropertyChanged("RecogniaDataProvider");

                    if (_recogniaDataProvider != null)
                    {
                        _recogniaDataProvider.InitializeEventTypes(
                            () =>
                            {
                                // Marshalled to the UI thread because the work creates bound
                                // infos, sets WPF bindings on them and changes observable
                                // collections the view is bound to.
                                DispatcherHelper.ExecuteOnUiThread(() =>
                                {
                                    // If the provider reports no event types, the existing lists
                                    // are kept and only the busy state is cleared.
                                    if (_recogniaDataProvider.RecogniaEventTypes != null)
                                    {
                                        _recogniaEventTypes = _recogniaDataProvider.RecogniaEventTypes;

                                        // The rebuild must come before the grouping, because
                                        // UpdateEventsCollections distributes whatever is in the
                                        // two full lists at that moment.
                                        RegenerateEventTypeInfos();

                                        UpdateEventsCollections();
                                    }
                                    IsBusy = false;
                                });
                            },
                            (error) =>
                            {
                                // On failure nothing is rebuilt. The dialog stays with the lists
                                // it had, and IsBusy is cleared so Apply can be queried again.
                                DispatcherHelper.ExecuteOnUiThread(() =>
                                {
                                    IsBusy = false;
                                });
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Technical infos grouped by event class for display, filled by UpdateEventsCollections.
        /// </summary>
        public ObservableCollection<RecogniaEventTypeInfo> TechnicalClassicEvents { get; private set; }
        public ObservableCollection<RecogniaEventTypeInfo> TechnicalShortTermEvents { get; private set; }
        public ObservableCollection<RecogniaEventTypeInfo> TechnicalOscillatorEvents { get; private set; }
        public ObservableCollection<RecogniaEventTypeInfo> TechnicalIndicatorEvents { get; private set; }

        /// <summary>
        /// Through the binding, the new value flows into the filter of each Indicator and
        /// Indicator2 technical info. The matching "all selected" flag is re-raised so the view
        /// re-reads it after the filter change.
        /// </summary>
        public RecogniaEventTrendIndications TechnicalClassicTrendIndication
        {
            get { return _technicalClassicTrendIndication; }
            set
            {
                if (_technicalClassicTrendIndication != value)
                {
                    _technicalClassicTrendIndication = value;
                    RaisePropertyChanged("TechnicalClassicTrendIndication");
                    RaisePropertyChanged("IsAllTechnicalClassicEventsSelected");
                }
            }
        }

        public RecogniaEventTrendIndications TechnicalShortTermTrendIndication
        {
            get { return _technicalShortTermTrendIndication; }
            set
            {
                if (_technicalShortTermTrendIndication != value)
                {
                    _technicalShortTermTrendIndication = value;
                    RaisePropertyChanged("TechnicalShortTermTrendIndication");
                    RaisePropertyChanged("IsAllTechnicalShortTermEventsSelected");
                }
            }
        }

        public RecogniaEventTrendIndications TechnicalOscillatorsTrendIndication
        {
            get { return _technicalOscillatorsTrendIndication; }
            set
            {
                if (_technicalOscillatorsTrendIndication != value)
                {
                    _technicalOscillatorsTrendIndication = value;
                    RaisePropertyChanged("TechnicalOscillatorsTrendIndication");
                    RaisePropertyChanged("IsAllTechnicalOscillatorEventsSelected");
                }
            }
        }

        public RecogniaEventTrendIndications TechnicalIndicatorsTrendIndication
        {
            get { return _technicalIndicatorsTrendIndication; }
            set
            {
                if (_technicalIndicatorsTrendIndication != value)
                {
                    _technicalIndicatorsTrendIndication = value;
                    RaisePropertyChanged("TechnicalIndicatorsTrendIndication");
                    RaisePropertyChanged("IsAllTechnicalIndicatorEventsSelected");
                }
            }
        }

        /// <summary>
        /// The getter is true when no visible info is unselected or undetermined, so an empty or
        /// fully hidden group reads true. For example, visible infos with true, true and null read
        /// false. The setter gives every visible info that differs, or is null, the new value;
        /// hidden infos are left unchanged.
        /// </summary>
        public bool IsAllTechnicalClassicEventsSelected
        {
            get
            {
                return TechnicalClassicEvents.Where(info => info.IsVisible && (info.IsSelected == null || !info.IsSelected.Value)).Count() <= 0;
            }
            set
            {
                TechnicalClassicEvents.Where(info => info.IsVisible && (!info.IsSelected.HasValue || info.IsSelected.Value != value)).ToList().ForEach(info => info.IsSelected = value);
                RaisePropertyChanged("IsAllTechnicalClassicEventsSelected");
            }
        }

        public bool IsAllTechnicalShortTermEventsSelected
        {
            get
            {
                return TechnicalShortTermEvents.Where(info => info.IsVisible && (info.IsSelected == null || !info.IsSelected.Value)).Count() <= 0;
            }
            set
            {
                TechnicalShortTermEvents.Where(info => info.IsVisible && (!info.IsSelected.HasValue || info.IsSelected.Value != value)).ToList().ForEach(info => info.IsSelected = value);
                RaisePropertyChanged("IsAllTechnicalShortTermEventsSelected");
            }
        }

        public bool IsAllTechnicalOscillatorEventsSelected
        {
            get
            {
                return TechnicalOscillatorEvents.Where(info => info.IsVisible && (info.IsSelected == null || !info.IsSelected.Value)).Count() <= 0;
            }
            set
            {
                TechnicalOscillatorEvents.Where(info => info.IsVisible && (!info.IsSelected.HasValue || info.IsSelected.Value != value)).ToList().ForEach(info => info.IsSelected = value);
                RaisePropertyChanged("IsAllTechnicalOscillatorEventsSelected");
            }
        }

        public bool IsAllTechnicalIndicatorEventsSelected
        {
            get
            {
                return TechnicalIndicatorEvents.Where(info => info.IsVisible && (info.IsSelected == null || !info.IsSelected.Value)).Count() <= 0;
            }
            set
            {
                TechnicalIndicatorEvents.Where(info => info.IsVisible && (!info.IsSelected.HasValue || info.IsSelected.Value != value)).ToList().ForEach(info => info.IsSelected = value);
                RaisePropertyChanged("IsAllTechnicalIndicatorEventsSelected");
            }
        }

        /// <summary>
        /// True when every info in the full technical list reports IsAllSelected, and true for an
        /// empty list. Unlike the group flags, hidden infos count as well.
        /// </summary>
        public bool IsAllTechnicalEventsSelected
        {
            get { return TechnicalEventTypeInfos.Where(info => !info.IsAllSelected).Count() <= 0; }
        }

        /// <summary>
        /// Anticipated infos grouped by event class. They are separate objects from the technical
        /// infos of the same types, so the two sides select independently.
        /// </summary>
        public ObservableCollection<RecogniaEventTypeInfo> AnticipatedClassicEvents { get; private set; }
        public ObservableCollection<RecogniaEventTypeInfo> AnticipatedShortTermEvents { get; private set; }
        public ObservableCollection<RecogniaEventTypeInfo> AnticipatedOscillatorEvents { get; private set; }
        public ObservableCollection<RecogniaEventTypeInfo> AnticipatedIndicatorEvents { get; private set; }

        /// <summary>
        /// Feeds the filter binding of each Indicator and Indicator2 anticipated info, and
        /// re-raises the matching "all selected" flag for the view.
        /// </summary>
        public RecogniaEventTrendIndications AnticipatedClassicTrendIndication
        {
            get { return _anticipatedClassicTrendIndication; }
            set
            {
                if (_anticipatedClassicTrendIndication != value)
                {
                    _anticipatedClassicTrendIndication = value;
                    RaisePropertyChanged("AnticipatedClassicTrendIndication");
                    RaisePropertyChanged("IsAllAnticipatedClassicEventsSelected");
                }
            }
        }

        public RecogniaEventTrendIndications AnticipatedShortTermTrendIndication
        {
            get { return _anticipatedShortTermTrendIndication; }
            set
            {
                if (_anticipatedShortTermTrendIndication != value)
                {
                    _anticipatedShortTermTrendIndication = value;
                    RaisePropertyChanged("AnticipatedShortTermTrendIndication");
                    RaisePropertyChanged("IsAllAnticipatedShortTermEventsSelected");
                }
            }
        }

        public RecogniaEventTrendIndications AnticipatedOscillatorsTrendIndication
        {
            get { return _anticipatedOscillatorsTrendIndication; }
            set
            {
                if (_anticipatedOscillatorsTrendIndication != value)
                {
                    _anticipatedOscillatorsTrendIndication = value;
                    RaisePropertyChanged("AnticipatedOscillatorsTrendIndication");
                    RaisePropertyChanged("IsAllAnticipatedOscillatorEventsSelected");
                }
            }
        }

        public RecogniaEventTrendIndications AnticipatedIndicatorsTrendIndication
        {
            get { return _anticipatedIndicatorsTrendIndication; }
            set
            {
                if (_anticipatedIndicatorsTrendIndication != value)
                {
                    _anticipatedIndicatorsTrendIndication = value;
                    RaisePropertyChanged("AnticipatedIndicatorsTrendIndication");
                    RaisePropertyChanged("IsAllAnticipatedIndicatorEventsSelected");
                }
            }
        }

        /// <summary>
        /// Same rule as the technical group flags, applied to the visible anticipated classic
        /// infos. Only visible infos are read or changed.
        /// </summary>
        public bool IsAllAnticipatedClassicEventsSelected
        {
            get
            {
                return AnticipatedClassicEvents.Where(info => info.IsVisible && (info.IsSelected == null || !info.IsSelected.Value)).Count() <= 0;
            }
            set
            {
                AnticipatedClassicEvents.Where(info => info.IsVisible && (!info.IsSelected.HasValue || info.IsSelected.Value != value)).ToList().ForEach(info => info.IsSelected = value);
                RaisePropertyChanged("IsAllAnticipatedClassicEventsSelected");
            }
        }

        public bool IsAllAnticipatedShortTermEventsSelected
        {
            get
            {
                return AnticipatedShortTermEvents.Where(info => info.IsVisible && (info.IsSelected == null || !info.IsSelected.Value)).Count() <= 0;
            }
            set
            {
                AnticipatedShortTermEvents.Where(info => info.IsVisible && (!info.IsSelected.HasValue || info.IsSelected.Value != value)).ToList().ForEach(info => info.IsSelected = value);
                RaisePropertyChanged("IsAllAnticipatedShortTermEventsSelected");
            }
        }

        public bool IsAllAnticipatedOscillatorEventsSelected
        {
            get
            {
                return AnticipatedOscillatorEvents.Where(info => info.IsVisible && (info.IsSelected == null || !info.IsSelected.Value)).Count() <= 0;
            }
            set
            {
                AnticipatedOscillatorEvents.Where(info => info.IsVisible && (!info.IsSelected.HasValue || info.IsSelected.Value != value)).ToList().ForEach(info => info.IsSelected = value);
                RaisePropertyChanged("IsAllAnticipatedOscillatorEventsSelected");
            }
        }

        public bool IsAllAnticipatedIndicatorEventsSelected
        {
            get
            {
                return AnticipatedIndicatorEvents.Where(info => info.IsVisible && (info.IsSelected == null || !info.IsSelected.Value)).Count() <= 0;
            }
            set
            {
                AnticipatedIndicatorEvents.Where(info => info.IsVisible && (!info.IsSelected.HasValue || info.IsSelected.Value != value)).ToList().ForEach(info => info.IsSelected = value);
                RaisePropertyChanged("IsAllAnticipatedIndicatorEventsSelected");
            }
        }

        /// <summary>
        /// True when every anticipated info reports IsAllSelected, including hidden ones; an empty
        /// list reads true.
        /// </summary>
        public bool IsAllAnticipatedEventsSelected
        {
            get { return AnticipatedEventTypeInfos.Where(info => !info.IsAllSelected).Count() <= 0; }
        }

        /// <summary>
        /// Reads or writes a single bit of TradingHorizon. For example, with ShortTerm|LongTerm,
        /// setting this to false leaves LongTerm. Writing through TradingHorizon is what raises the
        /// notifications for all three flags.
        /// </summary>
        public bool IsShortTermSelected
        {
            get { return TradingHorizon.HasFlag(RecogniaEventTradingHorizon.ShortTerm); }
            set
            {
                if (value)
                {
                    TradingHorizon |= RecogniaEventTradingHorizon.ShortTerm;
                }
                else
                {
                    TradingHorizon &= ~RecogniaEventTradingHorizon.ShortTerm;
                }
            }
        }

        public bool IsLongTermSelected
        {
            get { return TradingHorizon.HasFlag(RecogniaEventTradingHorizon.LongTerm); }
            set
            {
                if (value)
                {
                    TradingHorizon |= RecogniaEventTradingHorizon.LongTerm;
                }
                else
                {
                    TradingHorizon &= ~RecogniaEventTradingHorizon.LongTerm;
                }
            }
        }

        public bool IsIntermediateTermSelected
        {
            get { return TradingHorizon.HasFlag(RecogniaEventTradingHorizon.IntermediateTerm); }
            set
            {
                if (value)
                {
                    TradingHorizon |= RecogniaEventTradingHorizon.IntermediateTerm;
                }
                else
                {
                    TradingHorizon &= ~RecogniaEventTradingHorizon.IntermediateTerm;
                }
            }
        }

        /// <summary>
        /// One change re-raises all three per-horizon flags and re-queries Apply. None means no
        /// horizon is chosen, which OnApply treats as nothing selected.
        /// </summary>
        public RecogniaEventTradingHorizon TradingHorizon
        {
            get { return _tradingHorizon; }
            set
            {
                if (_tradingHorizon != value)
                {
                    _tradingHorizon = value;
                    RaisePropertyChanged("TradingHorizon");
                    RaisePropertyChanged("IsShortTermSelected");
                    RaisePropertyChanged("IsIntermediateTermSelected");
                    RaisePropertyChanged("IsLongTermSelected");
                    ApplyCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public DelegateCommand ApplyCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        public DelegateCommand SelectAllAnticipatedEventsCommand { get; private set; }
        public DelegateCommand SelectAllTechnicalEventsCommand { get; private set; }

        /// <summary>
        /// Runs once per application domain, before any instance is created, so the static choice
        /// lists are ready for binding.
        /// </summary>
        static PatternsAndEventsViewModel()
        {
            TrendIndications = new ObservableCollection<RecogniaEventTrendIndications>()
            {
                RecogniaEventTrendIndications.Both,
                RecogniaEventTrendIndications.Bullish,
                RecogniaEventTrendIndications.Bearish
            };

            TrendIndicationsWithOthers = new ObservableCollection<RecogniaEventTrendIndications>()
            {
                RecogniaEventTrendIndications.Both,
                RecogniaEventTrendIndications.Bullish,
                RecogniaEventTrendIndications.Bearish,
                RecogniaEventTrendIndications.Others
            };
        }

        /// <summary>
        /// Creates every collection empty, then the commands, the close trigger and the binding
        /// maps. Event types arrive later through RecogniaDataProvider.
        /// </summary>
        public PatternsAndEventsViewModel()
        {
            TechnicalClassicEvents = new ObservableCollection<RecogniaEventTypeInfo>();
            TechnicalShortTermEvents = new ObservableCollection<RecogniaEventTypeInfo>();
            TechnicalOscillatorEvents = new ObservableCollection<RecogniaEventTypeInfo>();
            TechnicalIndicatorEvents = new ObservableCollection<RecogniaEventTypeInfo>();

            AnticipatedClassicEvents = new ObservableCollection<RecogniaEventTypeInfo>();
            AnticipatedShortTermEvents = new ObservableCollection<RecogniaEventTypeInfo>();
            AnticipatedOscillatorEvents = new ObservableCollection<RecogniaEventTypeInfo>();
            AnticipatedIndicatorEvents = new ObservableCollection<RecogniaEventTypeInfo>();

            TechnicalEventTypeInfos = new List<RecogniaEventTypeInfo>();
            AnticipatedEventTypeInfos = new List<RecogniaEventTypeInfo>();

            SelectAllTechnicalEventsCommand = new DelegateCommand(OnSelectAllTechnicalEvents);
            SelectAllAnticipatedEventsCommand = new DelegateCommand(OnSelectAllAnticipatedEvents);

            // The commands must exist before IsBusy is set below, because the IsBusy setter calls
            // ApplyCommand.RaiseCanExecuteChanged.
            ApplyCommand = new DelegateCommand(OnApply, CanExecuteApply);
            CancelCommand = new DelegateCommand(OnCancel, CanExecuteCancel);

            CloseWindow = new InteractionTrigger();
            DialogResult = false;
            // Apply starts disabled until the event types have been loaded or the load has failed.
            IsBusy = true;

            // Each binding has this view model as its Source. The same Binding object is applied
            // to every info of its class in RegenerateEventTypeInfos.
            _technicalTrendIndicationBindings = new Dictionary<RecogniaEventClass, Binding>()
            {
                {RecogniaEventClass.Indicator, new Binding("TechnicalClassicTrendIndication") {Source = this}},
                {RecogniaEventClass.Indicator2, new Binding("TechnicalClassicTrendIndication") {Source = this}},
                {RecogniaEventClass.ShortTermPattern, new Binding("TechnicalShortTermTrendIndication") {Source = this}},
                {RecogniaEventClass.Oscillator, new Binding("TechnicalOscillatorsTrendIndication") {Source = this}},
                {RecogniaEventClass.Overlay, new Binding("TechnicalIndicatorsTrendIndication") {Source = this}}
            };

            _anticipatedTrendIndicationBindings = new Dictionary<RecogniaEventClass, Binding>()
            {
                {RecogniaEventClass.Indicator, new Binding("AnticipatedClassicTrendIndication") {Source = this}},
                {RecogniaEventClass.Indicator2, new Binding("AnticipatedClassicTrendIndication") {Source = this}},
                {RecogniaEventClass.ShortTermPattern, new Binding("AnticipatedShortTermTrendIndication") {Source = this}},
                {RecogniaEventClass.Oscillator, new Binding("AnticipatedOscillatorsTrendIndication") {Source = this}},
                {RecogniaEventClass.Overlay, new Binding("AnticipatedIndicatorsTrendIndication") {Source = this}}
            };
        }

        /// <summary>
        /// Logs the action, works out IsNothingSelected, writes the choices into
        /// _recogniaPreference, and closes the dialog with DialogResult true. The dialog closes
        /// even when nothing is selected; IsNothingSelected only flags that case for whoever reads
        /// the result.
        /// </summary>
        private void OnApply()
        {
            LogOmniture("Apply", OmnitureEventType.Action, "Technical Analysis");

            bool isSelectedTechnicalEvents = TechnicalEventTypeInfos.Where(info => info.SelectedTrendIndication != RecogniaEventTrendIndications.None).Count() > 0;
            bool isSelectedAnticipatedEvents = AnticipatedEventTypeInfos.Where(info => info.SelectedTrendIndication != RecogniaEventTrendIndications.None).Count() > 0;

            // For example, horizon ShortTerm with no technical selection and an anticipated
            // selection gives false for an active trader and true for anyone else. Horizon None
            // gives true whatever is selected.
            if (TradingHorizon == RecogniaEventTradingHorizon.None || (!isSelectedTechnicalEvents && (!IsActiveTrader || !isSelectedAnticipatedEvents)))
            {
                IsNothingSelected = true;
            }
            else
            {
                IsNothingSelected = false;
            }

            // Mutates the very instance assigned through RecogniaPreference, so any holder of that
            // reference sees the applied choices.
            UpdateRecongniaPreference(_recogniaPreference);

            // DialogResult is set before the close is raised, so a handler of CloseWindow reads
            // true.
            DialogResult = true;

            CloseWindow.Raise();
        }

        /// <summary>
        /// Closes without touching the preference, so the assigned RecogniaPreference keeps its
        /// earlier contents.
        /// </summary>
        private void OnCancel()
        {
            DialogResult = false;
            CloseWindow.Raise();
        }

        private bool CanExecuteApply()
        {
            // Apply is disabled while the event types are loading.
            if (IsBusy)
            {
                return false;
            }
            // Before technical analysis has been opened, Apply is otherwise enabled, so the
            // first-time defaults can be accepted unchanged.
            if (!IsTechnicalAnalysisOpened)
            {
                return true;
            }
            // Refills the scratch preference from the current horizon and selections.
            // IsRecongniaPreferencesDifferent then decides whether Apply is enabled, which is why
            // every selection or horizon change re-queries ApplyCommand.
            UpdateRecongniaPreference(_currentRecogniaPreference);
            return _currentRecogniaPreference.IsRecongniaPreferencesDifferent(InitialRecogniaPreference);
        }

        private bool CanExecuteCancel()
        {
            return true;
        }

        /// <summary>
        /// Toggle: if every technical info is already fully selected, all are cleared; otherwise
        /// all are selected. Two clicks on a partly selected list first select everything, then
        /// clear everything.
        /// </summary>
        private void OnSelectAllTechnicalEvents()
        {
            bool isAllSelected = IsAllTechnicalEventsSelected;

            TechnicalEventTypeInfos.ToList().ForEach(info => info.IsAllSelected = !isAllSelected);
        }

        /// <summary>
        /// Same toggle for the anticipated list, decided by IsAllAnticipatedEventsSelected before
        /// any info changes.
        /// </summary>
        private void OnSelectAllAnticipatedEvents()
        {
            bool isAllSelected = IsAllAnticipatedEventsSelected;

            AnticipatedEventTypeInfos.ToList().ForEach(info => info.IsAllSelected = !isAllSelected);
        }

        /// <summary>
        /// Publishes an OmnitureSubject only when the subscription service was imported. The URL
        /// and channel come from the "omniture" and "applicationName" keys of the "Chart"
        /// configuration container, each null when absent.
        /// </summary>
        private void LogOmniture(string description, OmnitureEventType omnitureEvent, string module)
        {
            if (SubjectSubscriptionService != null)
            {
                SubjectSubscriptionService.Publish<OmnitureSubject>(new OmnitureSubject
                {
                    OmnitureRecord = new OmnitureRecord
                    {
                        Url =  ConfigurationService.GetContainer("Chart").GetValue<string>("omniture", null),
                        Page = "SOLVENOR_Chart",
                        Module = module,
                        Event = omnitureEvent,
                        Description = description,
                        Channel = ConfigurationService.GetContainer("Chart").GetValue<string>("applicationName", null)
                    }
                });
            }
        }

        /// <summary>
        /// Overwrites the horizon and rebuilds both selection lists from scratch. Clearing first
        /// ensures that a deselected event disappears. For example, technical infos with Bullish,
        /// None and Both yield two entries, each holding the ID and its indication.
        /// </summary>
        private void UpdateRecongniaPreference(RecogniaPreference recogniaPreference)
        {
            recogniaPreference.TradingHorizon = TradingHorizon;

            recogniaPreference.SelectedTechnicalEvents.Clear();
            recogniaPreference.SelectedTechnicalEvents.AddRange(TechnicalEventTypeInfos.Where(info => info.SelectedTrendIndication != RecogniaEventTrendIndications.None).Select(info => new RecogniaEventTypeSelectionInfo() { ID = info.EventType.ID, TrendIndication = info.SelectedTrendIndication }).ToList());

            recogniaPreference.SelectedAnticipatedEvents.Clear();
            recogniaPreference.SelectedAnticipatedEvents.AddRange(AnticipatedEventTypeInfos.Where(info => info.SelectedTrendIndication != RecogniaEventTrendIndications.None).Select(info => new RecogniaEventTypeSelectionInfo() { ID = info.EventType.ID, TrendIndication = info.SelectedTrendIndication }).ToList());
        }

        /// <summary>
        /// Discards the old infos and builds new ones from _recogniaEventTypes. Each usable type
        /// gets two separate info objects, one for the technical list and one for the anticipated
        /// list, each bound to its own side's group filter.
        /// </summary>
        private void RegenerateEventTypeInfos()
        {
            if (_recogniaEventTypes != null)
            {
                // Handlers are detached before the lists are cleared, so discarded infos stop
                // notifying this view model.
                TechnicalEventTypeInfos.ForEach(info => info.PropertyChanged -= OnTechnicalEventTypeInfoPropertyChanged);
                AnticipatedEventTypeInfos.ForEach(info => info.PropertyChanged -= OnAnticipatedEventTypeInfoPropertyChanged);
                TechnicalEventTypeInfos.Clear();
                AnticipatedEventTypeInfos.Clear();
                _recogniaEventTypes.ForEach(type =>
                {
                    // Types whose own trend indication is None are never shown or selectable.
                    if (type.TrendIndication != RecogniaEventTrendIndications.None)
                    {
                        // Event type ID 2000 is kept only for active traders. The check happens at
                        // load time, so a later change to UserInfo does not add or remove it.
                        if (IsActiveTrader || type.ID != 2000)
                        {
                            RecogniaEventTypeInfo info = new RecogniaEventTypeInfo(type);
                            // A class without a mapped binding keeps the info's own default filter
                            // but is still added to the list.
                            if (_technicalTrendIndicationBindings.ContainsKey(type.Class))
                            {
                                BindingOperations.SetBinding(info, RecogniaEventTypeInfo.TrendIndicationFilterProperty, _technicalTrendIndicationBindings[type.Class]);
                            }
                            TechnicalEventTypeInfos.Add(info);
                            info = new RecogniaEventTypeInfo(type);
                            if (_anticipatedTrendIndicationBindings.ContainsKey(type.Class))
                            {
                                BindingOperations.SetBinding(info, RecogniaEventTypeInfo.TrendIndicationFilterProperty, _anticipatedTrendIndicationBindings[type.Class]);
                            }
                            AnticipatedEventTypeInfos.Add(info);
                        }
                    }
                });

                // Handlers are attached only after both lists are fully built, so no change raised
                // while the lists are being built reaches the handlers.
                TechnicalEventTypeInfos.ForEach(info => info.PropertyChanged += OnTechnicalEventTypeInfoPropertyChanged);
                AnticipatedEventTypeInfos.ForEach(info => info.PropertyChanged += OnAnticipatedEventTypeInfoPropertyChanged);
            }
        }

        /// <summary>
        /// Adds each info to the grouped collection for its class, on top of whatever those
        /// collections already hold. A class outside the switch is in no group, but it stays in the
        /// full lists that Apply reads.
        /// </summary>
        private void UpdateEventsCollections()
        {
            TechnicalEventTypeInfos.ForEach(info =>
                {
                    switch (info.EventType.Class)
                    {
                        case RecogniaEventClass.Indicator:
                        case RecogniaEventClass.Indicator2:
                            TechnicalClassicEvents.Add(info);
                            break;
                        case RecogniaEventClass.ShortTermPattern:
                            TechnicalShortTermEvents.Add(info);
                            break;
                        case RecogniaEventClass.Oscillator:
                            TechnicalOscillatorEvents.Add(info);
                            break;
                        case RecogniaEventClass.Overlay:
                            TechnicalIndicatorEvents.Add(info);
                            break;
                    }
                });

            AnticipatedEventTypeInfos.ForEach(info =>
            {
                switch (info.EventType.Class)
                {
                    case RecogniaEventClass.Indicator:
                    case RecogniaEventClass.Indicator2:
                        AnticipatedClassicEvents.Add(info);
                        break;
                    case RecogniaEventClass.ShortTermPattern:
                        AnticipatedShortTermEvents.Add(info);
                        break;
                    case RecogniaEventClass.Oscillator:
                        AnticipatedOscillatorEvents.Add(info);
                        break;
                    case RecogniaEventClass.Overlay:
                        AnticipatedIndicatorEvents.Add(info);
                        break;
                }
            });
        }

        /// <summary>
        /// Reacts to IsSelected changes, or to a null or empty name meaning all properties changed.
        /// It re-raises the flag for the info's group, the overall flag, and re-queries Apply.
        /// </summary>
        private void OnAnticipatedEventTypeInfoPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RecogniaEventTypeInfo info = sender as RecogniaEventTypeInfo;
            if (info != null && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "IsSelected"))
            {
                switch (info.EventType.Class)
                {
                    case RecogniaEventClass.Indicator:
                    case RecogniaEventClass.Indicator2:
                        RaisePropertyChanged("IsAllAnticipatedClassicEventsSelected");
                        break;
                    case RecogniaEventClass.ShortTermPattern:
                        RaisePropertyChanged("IsAllAnticipatedShortTermEventsSelected");
                        break;
                    case RecogniaEventClass.Oscillator:
                        RaisePropertyChanged("IsAllAnticipatedOscillatorEventsSelected");
                        break;
                    case RecogniaEventClass.Overlay:
                        RaisePropertyChanged("IsAllAnticipatedIndicatorEventsSelected");
                        break;
                }
                RaisePropertyChanged("IsAllAnticipatedEventsSelected");
                ApplyCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Technical counterpart of the handler above. Other property changes on an info are
        /// ignored.
        /// </summary>
        private void OnTechnicalEventTypeInfoPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RecogniaEventTypeInfo info = sender as RecogniaEventTypeInfo;
            if (info != null && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "IsSelected"))
            {
                switch (info.EventType.Class)
                {
                    case RecogniaEventClass.Indicator:
                    case RecogniaEventClass.Indicator2:
                        RaisePropertyChanged("IsAllTechnicalClassicEventsSelected");
                        break;
                    case RecogniaEventClass.ShortTermPattern:
                        RaisePropertyChanged("IsAllTechnicalShortTermEventsSelected");
                        break;
                    case RecogniaEventClass.Oscillator:
                        RaisePropertyChanged("IsAllTechnicalOscillatorEventsSelected");
                        break;
                    case RecogniaEventClass.Overlay:
                        RaisePropertyChanged("IsAllTechnicalIndicatorEventsSelected");
                        break;
                }
                RaisePropertyChanged("IsAllTechnicalEventsSelected");
                ApplyCommand.RaiseCanExecuteChanged();
            }
        }

        #region IPartImportsSatisfiedNotification Members

        /// <summary>
        /// Called once the container has set the imports. IsActiveTrader is re-raised because
        /// UserInfo may have arrived after the view first read it.
        /// </summary>
        public void OnImportsSatisfied()
        {
            RaisePropertyChanged("IsActiveTrader");
        }

        #endregion
    }
}
