/*
 * Holds the view model for one chart marker that groups one or more Recognia events, and a small
 * menu-item model for saved chart views. The marker's commands plot an event's markup through
 * IndicatorManager, find the plotted descriptors again to modify or delete them, and open detail
 * or learn-more popups; their can-execute checks depend on each event's IsAddedToChart flag and a
 * static details-visible flag. Tooltip hover state is shared by all instances through static
 * fields: the last requester, a lazily created 300 ms DispatcherTimer and a lock object. Tooltip
 * open and close requests go out as RecogniaTooltipSubject messages. IndicatorManager and
 * RecogniaEventMarkupHelper must be assigned before the chart commands do anything, and any change
 * to RecogniaEvents re-raises the derived marker properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Collections.Specialized;
using System.Linq;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.Ralrivik.Commons.Interactivity;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.Ralrivik.Commons.Interactivity.InteractionRequest;
using Tellevex.Ralrivik.Commons.Reactive;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.AdvancedChart.Enums;
using Tellevex.Ralrivik.Commons.Services.Omniture;
using Tellevex.AdvancedChart.Models;
using Tellevex.AdvancedChart.Subjects;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using System.Windows.Threading;

namespace Tellevex.AdvancedChart.ViewModels
{
    /// <summary>
    /// MEF creates a new instance for each import, so every marker gets its own event list and
    /// commands, while the static tooltip fields below stay shared by all of them.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(RecogniaEventViewModel))]
    public class RecogniaEventViewModel : ViewModelBase, IInteraction
    {
        #region private members
        /// <summary>
        /// Guards the assignment of TooltipRequester and the one-time creation of the shared close
        /// timer.
        /// </summary>
        private static object Locker = new object();
        /// <summary>
        /// Instance whose tooltip was last opened; CloseTooltip publishes the close through this
        /// instance's service and then clears it, so only one open tooltip is tracked across all
        /// markers.
        /// </summary>
        private static RecogniaEventViewModel TooltipRequester;
        /// <summary>
        /// Created on the first StartCloseTimer call and shared by all instances; its Tick runs
        /// CloseToolTip, which stops it again, so each start fires at most once.
        /// </summary>
        private static DispatcherTimer CloseTooltipTimer;
        private RecogniaEventModel _selectedRecogniaEvent;
        /// <summary>
        /// Static, so an open details popup on any marker suppresses hover tooltips and disables
        /// ViewDetailsCommand on every marker until the popup's callback clears it.
        /// </summary>
        private static bool IsDetailsVisible { get; set; }
        private InteractionRequest<IInteraction> _viewDetails;
        #endregion

        #region Import and export
        /// <summary>
        /// Set by MEF after construction, so it is still null inside the constructor; LearMoreUrl
        /// and LogOmniture read the "Chart" container from it.
        /// </summary>
        [Import(typeof(IConfigurationService))]
        public IConfigurationService ConfigurationService { get; set; }

        /// <summary>
        /// Carries tooltip, learn-more and Omniture messages; OpenTooltip dereferences it without a
        /// null check, so it must be imported before hover handlers run.
        /// </summary>
        [Import(typeof(ISubjectSubscriptionService))]
        public ISubjectSubscriptionService SubjectSubscriptionService { get; set; }
        #endregion

        #region Constructor
        public RecogniaEventViewModel()
        {
            RecogniaEvents = new ObservableCollection<RecogniaEventModel>();
            // Lets EventIconType, TradeType and the other derived properties notify bindings
            // whenever events are added or removed.
            RecogniaEvents.CollectionChanged += OnRecogniaEventsCollectionChanged;
            AddToChartCommand = new DelegateCommand<RecogniaEventModel>(OnAddToChart, CanExecuteAddToChart);
            ModifyMarkupCommand = new DelegateCommand<RecogniaEventModel>(OnModifyMarkup, CanExecuteModifyMarkup);
            RemoveFromChartCommand = new DelegateCommand<RecogniaEventModel>(OnRemoveFromChart, CanExecuteRemoveFromChart);
            CancelCommand = new DelegateCommand(OnCancel, CanExecuteCancel);
            ViewDetailsCommand = new DelegateCommand<RecogniaEventModel>(OnViewDetailsByPopup, CanViewDetails);
            LearnMoreCommand = new DelegateCommand<RecogniaEventModel>(OnLearnMore, CanLearnMore);
            // ViewDetails serves the icon click path and ViewDetailByPopup serves
            // ViewDetailsCommand; CloseDetails is raised after add, remove and cancel to dismiss
            // whichever is open.
            ViewDetails = new InteractionRequest<IInteraction>();
            ViewDetailByPopup = new InteractionRequest<IInteraction>();
            CloseDetails = new InteractionTrigger();
        }
        #endregion

        #region Properties
        public InteractionRequest<IInteraction> ViewDetails { get; private set; }
        public InteractionRequest<IInteraction> ViewDetailByPopup { get; set; }
        public InteractionTrigger CloseDetails { get; private set; }

        public DelegateCommand<RecogniaEventModel> AddToChartCommand { get; private set; }
        public DelegateCommand<RecogniaEventModel> RemoveFromChartCommand { get; private set; }
        public DelegateCommand<RecogniaEventModel> ModifyMarkupCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand<RecogniaEventModel> ViewDetailsCommand { get; private set; }
        public DelegateCommand<RecogniaEventModel> LearnMoreCommand { get; private set; }
        #endregion

        #region event handlers
        /// <summary>
        /// Sets IsAddedToChart before plotting so both chart commands flip their enabled state at
        /// once, then plots every descriptor the helper generates from the event with the helper's
        /// default parameters.
        /// </summary>
        private void OnAddToChart(RecogniaEventModel evt)
        {
            if (evt == null || IndicatorManager == null || RecogniaEventMarkupHelper == null)
            {
                return;
            }

            evt.IsAddedToChart = true;
            AddToChartCommand.RaiseCanExecuteChanged();
            RemoveFromChartCommand.RaiseCanExecuteChanged();
            List<IndicatorDescriptor> descriptors = RecogniaEventMarkupHelper.GenerateDescriptors(evt, RecogniaEventMarkupHelper.ParamDefaults);
            for (int i = 0; i < descriptors.Count; i++)
            {
                IndicatorDescriptor descriptor = descriptors[i];

                // Only the last descriptor requests a redraw, so the chart repaints once; with
                // three descriptors the flags are false, false, true.
                bool redraw = i == descriptors.Count - 1;

                RecogniaEventMarkupDescriptor recogniaDescriptor = descriptor as RecogniaEventMarkupDescriptor;

                if (recogniaDescriptor != null)
                {
                    // The glyph receives the modify and remove commands so the plotted markup
                    // itself can trigger them for this event; it starts at location (0, 0).
                    RecogniaEventMarkupGlyph glyph = new RecogniaEventMarkupGlyph(
                        recogniaDescriptor,
                        ModifyMarkupCommand,
                        RemoveFromChartCommand)
                    {
                        Location = new GlyphLocation(0.0, 0.0)
                    };

                    recogniaDescriptor.Glyph = glyph;
                    IndicatorManager.PlotIndicator(recogniaDescriptor, redraw);
                }
                else
                {
                    IndicatorManager.PlotIndicator(descriptor, redraw);
                }
            }
            // Dismisses the details view and any tooltip once the markup is on the chart.
            CloseDetails.Raise();
            CloseTooltip();
        }

        private void OnModifyMarkup(RecogniaEventModel evt)
        {
            if (evt == null || IndicatorManager == null || RecogniaEventMarkupHelper == null)
            {
                return;
            }

            // Finds the first plotted markup descriptor whose RecogniaEvent is this same event
            // object; if the event was never plotted nothing is modified.
            IndicatorDescriptor descriptor = IndicatorManager.Descriptors.Where<IndicatorDescriptor>(desc =>
                {
                    RecogniaEventMarkupDescriptor reventDesc = desc as RecogniaEventMarkupDescriptor;
                    return reventDesc != null && reventDesc.RecogniaEvent == evt;
                }).FirstOrDefault<IndicatorDescriptor>();
            if (descriptor != null)
            {
                IndicatorManager.ModifyIndicator(descriptor);
            }
        }

        private void OnRemoveFromChart(RecogniaEventModel evt)
        {
            if (evt == null || IndicatorManager == null || RecogniaEventMarkupHelper == null)
            {
                return;
            }

            evt.IsAddedToChart = false;
            AddToChartCommand.RaiseCanExecuteChanged();
            RemoveFromChartCommand.RaiseCanExecuteChanged();
            // ToList takes a snapshot of the matching descriptors, so deleting them does not alter
            // the sequence being enumerated.
            var removeIndicators = IndicatorManager.Descriptors.Where<IndicatorDescriptor>(desc =>
                {
                    RecogniaEventMarkupDescriptor reventDesc = desc as RecogniaEventMarkupDescriptor;
                    return reventDesc != null && reventDesc.RecogniaEvent == evt;
                }).ToList();
            removeIndicators.ForEach(desc =>
                {
                    IndicatorManager.DeleteIndicator(desc,true);
                });

            CloseDetails.Raise();
            CloseTooltip();
        }

        private void OnCancel()
        {
            CloseDetails.Raise();
        }

        /// <summary>
        /// Closes any tooltip, selects the event and sets the shared details flag before raising
        /// the popup; the callback passed to Raise clears the flag and re-enables
        /// ViewDetailsCommand.
        /// </summary>
        private void OnViewDetailsByPopup(RecogniaEventModel evt)
        {
            CloseToolTip();
            SelectedRecogniaEvent = evt;
            IsDetailsVisible = true;
            ViewDetailsCommand.RaiseCanExecuteChanged();
            ViewDetailByPopup.Raise(this, interaction =>
            {
                IsDetailsVisible = false;
                ViewDetailsCommand.RaiseCanExecuteChanged();
            });
        }

        public void OnMouseEnterToolTip()
        {
            StopCloseTimer();
        }

        /// <summary>
        /// Leaving the tooltip starts the 300 ms close timer; entering the icon or tooltip within
        /// that time stops it, so the pointer can travel between icon and tooltip without the
        /// tooltip closing.
        /// </summary>
        public void OnMouseLeaveToolTip()
        {
            StartCloseTimer();
        }

        /// <summary>
        /// Ignored while a details view is open; otherwise it cancels any pending close before
        /// reopening the tooltip for this marker.
        /// </summary>
        public void OnMouseEnterIcon()
        {
            if (IsDetailsVisible)
            {
                return;
            }
             
            StopCloseTimer();
            OpenTooltip(this);
        }

        public void OnMouseLeaveIcon()
        {
            StartCloseTimer();
        }

        /// <summary>
        /// Repeats the enter logic on every move, so the tooltip reopens for this marker even if
        /// another marker took it over.
        /// </summary>
        public void OnMouseMoveOnIcon()
        {
            if (IsDetailsVisible)
            {
                return;
            }

            StopCloseTimer();
            OpenTooltip(this);
        }

        /// <summary>
        /// Records the requester under the lock before publishing, so a later CloseTooltip closes
        /// through the same instance's service.
        /// </summary>
        private static void OpenTooltip(RecogniaEventViewModel viewModel)
        {
            lock (Locker)
            {
                TooltipRequester = viewModel;
            }

            viewModel.SubjectSubscriptionService.Publish<RecogniaTooltipSubject>(new RecogniaTooltipSubject { IsOpen=true, RecogniaEventViewModel = viewModel });
        }

        /// <summary>
        /// Does nothing when no tooltip has been opened or it was already closed.
        /// </summary>
        private static void CloseTooltip()
        {
            if (TooltipRequester != null)
            {
                TooltipRequester.SubjectSubscriptionService.Publish<RecogniaTooltipSubject>(new RecogniaTooltipSubject { IsOpen=false, RecogniaEventViewModel = null });
                TooltipRequester = null;
            }
        }

        /// <summary>
        /// Its signature matches EventHandler so it can serve as the timer's Tick handler, and the
        /// default arguments let other methods call it directly.
        /// </summary>
        private static void CloseToolTip(object sender = null, EventArgs e = null)
        {
            StopCloseTimer();
            CloseTooltip();
        }

        /// <summary>
        /// Creates the shared timer on first use, then sets the interval and starts it on every
        /// call.
        /// </summary>
        private static void StartCloseTimer()
        {
            if (CloseTooltipTimer == null)
            {
                lock (Locker)
                {
                    CloseTooltipTimer = new DispatcherTimer();
                    CloseTooltipTimer.Tick += CloseToolTip;
                }
            }
            CloseTooltipTimer.Interval = TimeSpan.FromMilliseconds(300);

            CloseTooltipTimer.Start();
        }


        private static void StopCloseTimer()
        {
            if (CloseTooltipTimer != null)
            {
                CloseTooltipTimer.Stop();
            }
        }

        /// <summary>
        /// Lets other code re-evaluate the buttons after state such as IsAddedToChart changes
        /// elsewhere.
        /// </summary>
        public void RefreshCommandCanExecuteState()
        {
            AddToChartCommand.RaiseCanExecuteChanged();
            RemoveFromChartCommand.RaiseCanExecuteChanged();
            ViewDetailsCommand.RaiseCanExecuteChanged();
            LearnMoreCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reads "recogniaLearMoreUrl" from the "Chart" configuration container, returning an empty
        /// string when the service is missing or the value is null or empty.
        /// </summary>
        private string LearMoreUrl
        {
            get
            {
                if (ConfigurationService != null)
                {
                    string eduurl = ConfigurationService.GetContainer("Chart").GetValue("recogniaLearMoreUrl", (string)null);

                    if (!string.IsNullOrEmpty(eduurl))
                    {
                        return eduurl;
                    }
                }

                return string.Empty;
            }
        }

        private void OnLearnMore(RecogniaEventModel evt)
        {
            // Appends the education page path and the event type's DescriptionID to the configured
            // base URL.
            string eduurl = string.Format("{0}/serve.shtml?page=education&eventtypeid={1}&ref=chart&sid={2}", LearMoreUrl, evt.RecogniaEvent.RecogniaEventType.DescriptionID, "YOUR_SITE_ID");
            // Any exception thrown while publishing the popup request is swallowed.
            try
            {
                if (SubjectSubscriptionService != null)
                {
                    SubjectSubscriptionService.Publish(new ShowHtmlPopupSubject { Url = eduurl, ReuqestType = "RECOGNIALEARNMORE" });
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For swing, pattern and major trend studies the event must also have markup with at least
        /// one line or region; for example, a PatternStudies event with zero lines and two regions
        /// can be added if not already on the chart. Other classes only need to be off the chart,
        /// and null is never addable.
        /// </summary>
        private bool CanExecuteAddToChart(RecogniaEventModel evt)
        {
            if (evt != null)
            {
                if (evt.RecogniaEvent.Class == RecogniaEventClass.SwingStudies || evt.RecogniaEvent.Class == RecogniaEventClass.PatternStudies
                    || evt.RecogniaEvent.Class == RecogniaEventClass.MajorTrendStudies)
                {
                    return !evt.IsAddedToChart && evt.RecogniaEvent.Markup != null && (evt.RecogniaEvent.Markup.Lines.Count > 0 || evt.RecogniaEvent.Markup.Regions.Count > 0);
                }
                else
                {
                    return !evt.IsAddedToChart;
                }
                
            }
            return false;
        }

        private bool CanExecuteRemoveFromChart(RecogniaEventModel evt)
        {
            return evt != null && evt.IsAddedToChart;
        }

        private bool CanExecuteModifyMarkup(RecogniaEventModel evt)
        {
            return evt != null && evt.IsAddedToChart;
        }

        private bool CanExecuteCancel()
        {
            return true;
        }

        /// <summary>
        /// Ignores its argument and depends only on the shared details flag.
        /// </summary>
        private bool CanViewDetails(RecogniaEventModel evt)
        {
            return !IsDetailsVisible;
        }

        /// <summary>
        /// Depends on SelectedRecogniaEvent rather than the argument, which is why the selection
        /// setter re-raises this command's state.
        /// </summary>
        private bool CanLearnMore(RecogniaEventModel evt)
        {
            return SelectedRecogniaEvent != null;
        }
        #endregion

        #region Recognia Marker
        /// <summary>
        /// More than one event gives AnticipatedMultiple when none is a technical event and
        /// Multiple otherwise; for example, two events with one technical give Multiple. Exactly
        /// one event uses that event's own icon type, and an empty list gives Others.
        /// </summary>
        public RecogniaEventIconType EventIconType
        {
            get
            {
                if (RecogniaEvents.Count > 1)
                {
                    if (RecogniaEvents.Where<RecogniaEventModel>(evt => evt.RecogniaEvent.IsTechnicalEvent).Count() == 0)
                    {
                        return RecogniaEventIconType.AnticipatedMultiple;
                    }
                    else
                    {
                        return RecogniaEventIconType.Multiple;
                    }
                }
                else if (RecogniaEvents.Count == 1)
                {
                    return RecogniaEvents[0].EventIconType;
                }
                else
                {
                    return RecogniaEventIconType.Others;
                }
            }
        }

        public bool IsAnticipatedMultiple
        {
            get
            {
                return EventIconType == RecogniaEventIconType.AnticipatedMultiple;
            }
        }

        public RecogniaEventTradeType TradeType
        {
            get
            {
                // Neutral unless the marker holds exactly one event.
                return RecogniaEvents.Count == 1 ? RecogniaEvents[0].RecogniaEvent.TradeType : RecogniaEventTradeType.Neutral;
            }
        }

        public bool IsMultipleEvents
        {
            get
            {
                return RecogniaEvents.Count > 1;
            }
        }

        public ObservableCollection<RecogniaEventModel> RecogniaEvents { get; private set; }

        public RecogniaEventModel SelectedRecogniaEvent
        { 
            get
            {
                return _selectedRecogniaEvent;
            }
            // Notifies bindings and refreshes LearnMoreCommand, whose enabled state depends on a
            // selection existing.
            private set
            {
                _selectedRecogniaEvent = value;
                RaisePropertyChanged("SelectedRecogniaEvent");
                LearnMoreCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// A marker with several events ignores the click, one event opens its details, and an
        /// empty marker does nothing.
        /// </summary>
        public void OnClickOnEventIcon()
        {
            if (IsMultipleEvents)
            {
                return;
            }
            if (RecogniaEvents.Count > 0)
            {
                OnViewDetails(RecogniaEvents[0]);
            }
        }

        /// <summary>
        /// Same sequence as OnViewDetailsByPopup but raises ViewDetails, so the two paths can show
        /// different views.
        /// </summary>
        private void OnViewDetails(RecogniaEventModel evt)
        {
            CloseToolTip();
            SelectedRecogniaEvent = evt;
            IsDetailsVisible = true;
            ViewDetailsCommand.RaiseCanExecuteChanged();
            ViewDetails.Raise(this, interaction =>
            {
                IsDetailsVisible = false;
                ViewDetailsCommand.RaiseCanExecuteChanged();
            });
        }
        #endregion

        #region RecogniaPreference
        public RecogniaPreference RecogniaPreference { get; set; }
        #endregion

        #region RecogniaTrendLines
        public RecogniaTrendLines RecogniaTrendLines { get; set; }
        #endregion

        #region Omniture

        public void LogOmniture(string desc)
        {
            // Trims the description and logs it as a button click under the "Technical Analysis"
            // module.
            LogOmniture(desc.Trim(), OmnitureEventType.ButtonClicked, "Technical Analysis");
        }

        /// <summary>
        /// Reads the Omniture URL and application name from the "Chart" container on each call, and
        /// publishes only when the subscription service is set.
        /// </summary>
        private void LogOmniture(string description, OmnitureEventType omnitureEvent, string module)
        {
            if (SubjectSubscriptionService != null)
            {
                SubjectSubscriptionService.Publish(
                    new OmnitureSubject
                    {
                        OmnitureRecord = new OmnitureRecord
                        {
                            Url = ConfigurationService.GetContainer("Chart").GetValue("omniture",(string)null),
                            Page = "SOLVENOR_Chart",
                            Module = module,
                            Event = omnitureEvent,
                            Description = description,
                            Channel =ConfigurationService.GetContainer("Chart").GetValue("applicationName",(string)null)
                        }
                    });
            }
        }
        #endregion

        #region Internal properties

        /// <summary>
        /// Assigned from elsewhere in the assembly; while this or IndicatorManager is null the add,
        /// modify and remove handlers return without effect.
        /// </summary>
        internal RecogniaEventMarkupHelper RecogniaEventMarkupHelper { get; set; }

        internal IndicatorManager IndicatorManager { get; set; }

        #endregion

        #region Private methods
        private void OnRecogniaEventsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every collection change re-raises all four derived properties, whatever kind of
            // change it was.
            RaisePropertyChanged("EventIconType");
            RaisePropertyChanged("IsAnticipatedMultiple");
            RaisePropertyChanged("TradeType");
            RaisePropertyChanged("IsMultipleEvents");
        }


        #endregion
    }

    /// <summary>
    /// Holds the state of one saved chart view's menu entry; every setter except ViewName's raises
    /// PropertyChanged only when the value actually changes.
    /// </summary>
    public class SavedChartViewInfo : ViewModelBase
    {
        private bool _isDefault = false;
        private bool _isMenuCheckable = false;
        private bool _isMenuChecked = false;
        private bool _isMenuEnabled = true;
        private string _viewName;
        private ChartPreference _savedChartView;

        /// <summary>
        /// Of these assignments only IsMenuCheckable differs from its field initializer, so it is
        /// the only one that raises PropertyChanged and leaves new entries checkable.
        /// </summary>
        public SavedChartViewInfo()
        {
            IsDefault = false;
            IsMenuChecked = false;
            IsMenuCheckable = true;
            IsMenuEnabled = true;
        }

        public bool IsDefault
        {
            get
            {
                return _isDefault;
            }
            set
            {
                if (_isDefault != value)
                {
                    _isDefault = value;
                    RaisePropertyChanged("IsDefault");
                }
            }
        }

        public bool IsMenuChecked
        {
            get
            {
                return _isMenuChecked;
            }
            set
            {
                if (_isMenuChecked != value)
                {
                    _isMenuChecked = value;
                    RaisePropertyChanged("IsMenuChecked");
                }
            }
        }

        public bool IsMenuCheckable
        {
            get
            {
                return _isMenuCheckable;
            }
            set
            {
                if (_isMenuCheckable != value)
                {
                    _isMenuCheckable = value;
                    RaisePropertyChanged("IsMenuCheckable");
                }
            }
        }

        public bool IsMenuEnabled
        {
            get
            {
                return _isMenuEnabled;
            }
            set
            {
                if (_isMenuEnabled != value)
                {
                    _isMenuEnabled = value;
                    RaisePropertyChanged("IsMenuEnabled");
                }
            }
        }

        public string ViewName
        {
            get
            {
                return _viewName;
            }
            // Raises PropertyChanged on every assignment, even when the name is unchanged.
            set
            {
                _viewName = value;
                RaisePropertyChanged("ViewName");
            }
        }

        public ChartPreference SavedChartView
        {
            get
            {
                return _savedChartView;
            }

            set
            {
                // Compares with the != operator and notifies only when the new preference differs
                // from the stored one.
                if (_savedChartView != value)
                {
                    _savedChartView = value;
                    RaisePropertyChanged("SavedChartView");
                }
            }
        }

    }
}
