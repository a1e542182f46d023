/*
 * Cycles the pages of a FixedElementList found inside PART_ItemsControl's visual tree, either
 * directly on each DispatcherTimer tick or through a disappear, next page, appear storyboard
 * chain. A tick that finds both storyboards begins the disappearing animation. Its completion
 * advances the page and begins the appearing animation, whose completion calls StartTimer again.
 * Mouse hover, an open context menu, the StopTickerTimer property, a power suspend and a display
 * settings change all pause this cycle and later resume it. Flags kept across these paths
 * (_isMouseOverTickerItem, _timerStoppedDuringAnimation, _timerStoppedBeforeControlLoaded) decide
 * whether an animation completion or a StartTimer call actually restarts it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Microsoft.Win32;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// Interaction logic for TickerContent.xaml
    /// </summary>
    public partial class TickerContent
    {
        #region Consts & Fields

        private const string PARTLIST_NAME = "PART_FixedList";
        /// <summary>
        /// Resource keys looked up in the constructor; a missing key or a resource that is not a
        /// Storyboard leaves the matching field null.
        /// </summary>
        private const string APPEARINGANIMATION_NAME = "AppearingAnimation";
        private const string DISAPPEARINGANIMATION_NAME = "DisappearingAnimation";
        private const string SHOWIMMEDATEANIMATION_NAME = "ShowImmediateAnimation";
        private RoutedEventHandler _partItemsControlLoadedHandler;
        /// <summary>
        /// Set once PART_ItemsControl has loaded; before that, StopTimer only records a request and
        /// DataContextChanged does not restart the timer.
        /// </summary>
        private bool _isItemsControlLoaded;
        /// <summary>
        /// Set when StopTimer runs before the items control has loaded, so that the next StartTimer
        /// skips starting the timer once and then clears the flag.
        /// </summary>
        private bool _timerStoppedBeforeControlLoaded;
        /// <summary>
        /// Set when StopTimer finds a storyboard running, so that OnAppearingAnimationCompleted
        /// skips one restart instead of resuming the ticker the user paused.
        /// </summary>
        private bool _timerStoppedDuringAnimation;
        /// <summary>
        /// Set only after the matching storyboard has been begun, so StopTimer calls
        /// GetCurrentState only on storyboards that have a clock.
        /// </summary>
        private bool _animationAssignedAppearing;
        private bool _animationAssignedDisappearing;
        private Storyboard _appearingAnimation;
        private Storyboard _disappearingAnimation;
        private Storyboard _showImmediateAnimation;
        private FixedElementList _partFixedList;
        private DispatcherTimer _timer;
        /// <summary>
        /// Also set by StopTimerManually, so a manual or suspend stop blocks the animation
        /// completions in the same way as hover does.
        /// </summary>
        private bool _isMouseOverTickerItem;
        private object _timerLock = new object();
        private object _animationChangeLock = new object();
        /// <summary>
        /// Non-null only between a display settings change starting and RestorePlaneAnimation
        /// running; RestorePlaneAnimation uses null to ignore a second restore.
        /// </summary>
        private DispatcherTimer _resolutionChangeTimer;
        private ILog _logger;
        #endregion

        public TickerContent()
        {
            InitializeComponent();
            _partItemsControlLoadedHandler = OnPartItemsControlLoaded;

            //InitializeTimer
            _timer = new DispatcherTimer();
            // The interval is PagingDelay in milliseconds, truncated to int: the default 5000.0
            // gives 5 seconds, and 2500.7 would give 2500 ms.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, (int)PagingDelay);
            _timer.Tick += OnTimerCallback;
            // Starts ticking before the template is loaded; StartTimer and StopTimer later gate it
            // on the data and the load state.
            _timer.Start();

            //Hook events
            if (Resources.Contains(APPEARINGANIMATION_NAME))
            {
                // When either of these storyboards is null, OnTimerCallback pages directly without
                // animating.
                _appearingAnimation = Resources[APPEARINGANIMATION_NAME] as Storyboard;
                if (_appearingAnimation != null)
                {
                    _appearingAnimation.Completed += OnAppearingAnimationCompleted;
                }
            }

            if (Resources.Contains(DISAPPEARINGANIMATION_NAME))
            {
                _disappearingAnimation = Resources[DISAPPEARINGANIMATION_NAME] as Storyboard;
                if (_disappearingAnimation != null)
                {
                    _disappearingAnimation.Completed += OnDisappearingAnimationCompleted;
                }
            }

            if (Resources.Contains(SHOWIMMEDATEANIMATION_NAME))
            {
                // Only begun on pause; no completion handler is attached.
                _showImmediateAnimation = Resources[SHOWIMMEDATEANIMATION_NAME] as Storyboard;
            }

            // The handler is kept in a field so OnPartItemsControlLoaded can detach this exact
            // delegate after its first run.
            PART_ItemsControl.Loaded += _partItemsControlLoadedHandler;
            DataContextChanged += OnTickerContentDataContextChanged;
            Unloaded += OnTickerContentUnloaded;
            Loaded += OnTickerContentLoaded;
            // SystemEvents events are static, so these subscriptions are dropped in
            // OnTickerContentUnloaded and attached again in OnTickerContentLoaded.
            SystemEvents.DisplaySettingsChanging += new EventHandler(OnSystemEventsDisplaySettingsChanging);
            SystemEvents.DisplaySettingsChanged += new EventHandler(OnSystemEventsDisplaySettingsChanged);
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(OnSystemEventsPowerModeChanged);
            _logger = ClassFactory.CreateInstance<ILog>();

        }

        protected void MenuBase_Opened(Object sender, RoutedEventArgs e)
        {

        }

        [Category("Common Properties")]
        [Description("The paging delay.")]
        public double PagingDelay
        {
            get
            {
                return (double)GetValue(PagingDelayProperty);
            }
            set
            {
                SetValue(PagingDelayProperty, value);
            }
        }

        /// <summary>
        /// Delay between pages in milliseconds, default 5000; a change goes through
        /// RefreshTimerTimout.
        /// </summary>
        public static readonly DependencyProperty PagingDelayProperty =
      DependencyProperty.Register("PagingDelay", typeof(double), typeof(TickerContent),
      new PropertyMetadata(5000.0, new PropertyChangedCallback(OnPagingDelayChanged)));

        protected static void OnPagingDelayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TickerContent control = (TickerContent)d;
            control.RefreshTimerTimout();
        }

        [Category("My PropertyCategory")]
        [Description("My property description")]
        public bool StopTickerTimer
        {
            get
            {
                return (bool)GetValue(StopTickerTimerProperty);
            }
            set
            {
                SetValue(StopTickerTimerProperty, value);
            }
        }

        /// <summary>
        /// True pauses the ticker as StopTimerManually does; false resumes it through
        /// StartTimerManually. OnMouseLeave also reads it so that leaving the control does not undo
        /// a stop made here.
        /// </summary>
        public static readonly DependencyProperty StopTickerTimerProperty =
      DependencyProperty.Register("StopTickerTimer", typeof(bool), typeof(TickerContent),
      new PropertyMetadata(false, new PropertyChangedCallback(OnStopTickerTimerChanged)));

        protected static void OnStopTickerTimerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TickerContent control = (TickerContent)d;
            if ((bool)e.NewValue)
            {
                control.StopTimerManually();
            }
            else
            {
                control.StartTimerManually();
            }

        }

        /// <summary>
        /// Applies a new PagingDelay, restarting the timer only if it was running, so a change made
        /// while paused does not resume paging.
        /// </summary>
        private void RefreshTimerTimout()
        {
            var wasEnabled = _timer.IsEnabled;
            if (wasEnabled)
            {
                _timer.Stop();
            }
            _timer.Interval = new TimeSpan(0, 0, 0, 0, (int)PagingDelay);
            if (wasEnabled)
            {
                _timer.Start();
            }
        }

        /// <summary>
        /// Starts the timer only outside design mode, with no item context menu open, and with at
        /// least one item in DataContext.
        /// </summary>
        public void StartTimer()
        {
            //if design mode, don't do anything;
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if (IsContextChildMenuOpen())
            {
                return;
            }

            //prevent the timer from being started if our ticket doesn't have any element visible.

            lock (_timerLock)
            {
                ICollection dataContextAsCollection = DataContext as ICollection;
                // A non-empty ICollection skips the enumeration. Anything else, including an empty
                // collection, is counted by enumerating it, so a lazy sequence of 3 items passes.
                // A null or non-enumerable DataContext returns without starting.
                if (dataContextAsCollection == null || dataContextAsCollection != null && dataContextAsCollection.Count < 1)
                {
                    var dataContextAsIEnumerable = DataContext as IEnumerable;
                    if (dataContextAsIEnumerable == null)
                    {
                        return;
                    }
                    var enumerator = dataContextAsIEnumerable.GetEnumerator();
                    if (enumerator == null)
                    {
                        return;
                    }
                    var count = 0;
                    while (enumerator.MoveNext())
                    {
                        count++;
                    }

                    if (count < 1)
                    {
                        return;
                    }
                }
                // This consumes a stop made before load: the first StartTimer after it leaves the
                // timer off and clears the flag, and the next call starts it.
                if (!_timerStoppedBeforeControlLoaded)
                {
                    _timer.Start();
                }
                _timerStoppedBeforeControlLoaded = false;
            }

        }

        /// <summary>
        /// Pauses paging under _timerLock: it stops the timer if it is running, and otherwise notes
        /// whether a storyboard is mid-play so the animation chain stops after it.
        /// </summary>
        public void StopTimer()
        {
            lock (_timerLock)
            {

                if (!_isItemsControlLoaded)
                {
                    _timerStoppedBeforeControlLoaded = true;
                    return;
                }
                if (_timer.IsEnabled)
                {
                    _timer.Stop();
                }
                else
                {
                    // A disabled timer can mean an animation is running. Exceptions from
                    // GetCurrentState are swallowed and leave the storyboard counted as not
                    // playing.
                    bool animationIsPlaying = false;
                    try
                    {
                        if (_animationAssignedAppearing)
                        {
                            animationIsPlaying |= (_appearingAnimation.GetCurrentState() == ClockState.Active);
                        }
                    }
                    catch { }
                    try
                    {
                        if (!animationIsPlaying && _animationAssignedDisappearing)
                        {
                            animationIsPlaying |= ((_disappearingAnimation.GetCurrentState() == ClockState.Active));
                        }
                    }
                    catch { }


                    if (animationIsPlaying)
                    {
                        _timerStoppedDuringAnimation = true;
                    }
                }
            }
        }

        /// <summary>
        /// Marshals itself onto the list's dispatcher thread before paging, because
        /// FixedElementList must be touched on its own thread.
        /// </summary>
        private void GotoNextPageAndStartTimer()
        {
            if (!_partFixedList.Dispatcher.CheckAccess())
            {
                _partFixedList.Dispatcher.BeginInvoke(new System.Action(() => GotoNextPageAndStartTimer()));
            }
            else
            {
                _partFixedList.GotoNextPage();
                StartTimer();
            }
        }

        /// <summary>
        /// Checks the generated item containers; an index whose container is not generated, or
        /// whose content is not a FrameworkElement, is skipped. Stops at the first open menu.
        /// </summary>
        private bool IsContextChildMenuOpen()
        {
            bool isMenuOpen = false;

            for (var i = 0; i < PART_ItemsControl.Items.Count; i++)
            {
                //translate indexator
                var tickerElement = PART_ItemsControl.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
                if (tickerElement != null)
                {
                    //get element control from within DataTemplate

                    var control = tickerElement.Content as FrameworkElement;

                    if (control != null)
                    {

                        //finally we can access contextMenu property
                        if (control.ContextMenu != null)
                        {
                            isMenuOpen |= control.ContextMenu.IsOpen;
                            if (isMenuOpen)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return isMenuOpen;
        }

        /// <summary>
        /// Marshals to the storyboard's dispatcher, then begins the disappearing animation only
        /// when the list reports a nonzero LastPage; with LastPage 0 the tick does nothing.
        /// </summary>
        private void StartDisappearingAnimation()
        {
            if (!_appearingAnimation.Dispatcher.CheckAccess())
            {
                _appearingAnimation.Dispatcher.BeginInvoke(new System.Action(() => StartDisappearingAnimation()));
            }
            else
            {
                if (_partFixedList != null)
                {
                    if (_partFixedList.LastPage != 0)
                    {
                        _disappearingAnimation.Begin();
                        _animationAssignedDisappearing = true;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T, checking each child
        /// before recursing into it; returns null when none exists.
        /// </summary>
        private static T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            T child = default(T);

            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < numVisuals; i++)
            {
                var visualChild = VisualTreeHelper.GetChild(parent, i);
                child = visualChild as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(visualChild);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Runs once: it detaches itself, marks the control loaded, finds the FixedElementList in
        /// the template and watches its LastPage so that page count changes call StartTimer.
        /// </summary>
        private void OnPartItemsControlLoaded(object sender, RoutedEventArgs e)
        {
            PART_ItemsControl.Loaded -= _partItemsControlLoadedHandler;
            _isItemsControlLoaded = true;
            _partFixedList = GetVisualChild<FixedElementList>(PART_ItemsControl);
            if (_partFixedList != null)
            {
                var descriptor = DependencyPropertyDescriptor.FromProperty(FixedElementList.LastPageProperty, typeof(FixedElementList));
                descriptor.AddValueChanged(_partFixedList, OnLastPageChanged);
            }

            StartTimer();
        }

        private void OnLastPageChanged(object sender, EventArgs e)
        {
            StartTimer();
        }

        /// <summary>
        /// Pages directly when either storyboard is missing; otherwise the animation chain advances
        /// the page.
        /// </summary>
        private void OnTimerCallback(object sender, EventArgs e)
        {
            if (_appearingAnimation == null || _disappearingAnimation == null)
            {
                GotoNextPageAndStartTimer();
            }
            else
            {
                StartDisappearingAnimation();
            }

        }

        /// <summary>
        /// The page changes while the content is hidden. The appearing animation, and with it the
        /// restart, is skipped while _isMouseOverTickerItem is set.
        /// </summary>
        private void OnDisappearingAnimationCompleted(object sender, EventArgs e)
        {
            _partFixedList.GotoNextPage();

            if (!_isMouseOverTickerItem)
            {
                _appearingAnimation.Begin();
                _animationAssignedAppearing = true;
            }
        }

        /// <summary>
        /// Ends the chain by calling StartTimer, unless StopTimer ran during the animation (one
        /// restart is skipped and the flag is cleared) or the pointer or a manual stop holds it.
        /// </summary>
        private void OnAppearingAnimationCompleted(object sender, EventArgs e)
        {
            if (_timerStoppedDuringAnimation)
            {
                _timerStoppedDuringAnimation = false;
                return;
            }
            if (!_isMouseOverTickerItem)
            {
                StartTimer();
            }
        }

        /// <summary>
        /// Hover pauses paging and plays ShowImmediateAnimation to bring the content into view.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            _isMouseOverTickerItem = true;
            StopTimer();
            _showImmediateAnimation.Begin();

        }

        /// <summary>
        /// The hover flag is cleared only when StopTickerTimer is false, so a manual stop still
        /// holds after the mouse leaves.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (!this.StopTickerTimer)
            {
                _isMouseOverTickerItem = false;
                StartTimer();
            }


        }

        /// <summary>
        /// Marks the control as held (the same flag as hover) and stops the timer directly, without
        /// the loaded or animation checks in StopTimer.
        /// </summary>
        public void StopTimerManually()
        {
            _isMouseOverTickerItem = true;
            _timer.Stop();
            _showImmediateAnimation.Begin();
        }

        protected void StartTimerManually()
        {
            _isMouseOverTickerItem = false;
            StartTimer();
        }

        /// <summary>
        /// New items may make a previously empty ticker eligible to page; ignored until the items
        /// control has loaded.
        /// </summary>
        private void OnTickerContentDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_isItemsControlLoaded)
            {
                StartTimer();
            }
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            StopTimer();
        }

        /// <summary>
        /// Resumes only if the pointer has left, since hovering keeps the ticker paused.
        /// </summary>
        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            base.OnContextMenuClosing(e);
            if (!IsMouseOver)
            {
                StartTimer();
            }
        }


        /// <summary>
        /// Detaches every subscription that could keep the control alive or fire while it is off
        /// screen; OnTickerContentLoaded attaches them again.
        /// </summary>
        private void OnTickerContentUnloaded(object sender, RoutedEventArgs e)
        {
            if (_timer != null)
            {
                _timer.Tick -= OnTimerCallback;
            }

            if (_appearingAnimation != null)
            {
                _appearingAnimation.Completed -= OnAppearingAnimationCompleted;
            }

            if (_disappearingAnimation != null)
            {
                _disappearingAnimation.Completed -= OnDisappearingAnimationCompleted;
            }
            DataContextChanged -= OnTickerContentDataContextChanged;
            if (_partFixedList != null)
            {
                DependencyPropertyDescriptor.FromProperty(FixedElementList.LastPageProperty, typeof(FixedElementList)).RemoveValueChanged(_partFixedList, OnLastPageChanged);
            }

            SystemEvents.DisplaySettingsChanging -= OnSystemEventsDisplaySettingsChanging;
            SystemEvents.DisplaySettingsChanged -= OnSystemEventsDisplaySettingsChanged;
            SystemEvents.PowerModeChanged -= OnSystemEventsPowerModeChanged;

            // Loaded stays attached, so reloading the control reaches OnTickerContentLoaded and
            // that handler re-adds this one.
            Unloaded -= OnTickerContentUnloaded;
        }

        /// <summary>
        /// Attaches again the subscriptions removed on unload; each is removed first so it is
        /// never attached twice.
        /// </summary>
        private void OnTickerContentLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding avoids a double subscription when Loaded fires while the
            // first-time subscriptions from the constructor are still attached.
            _timer.Tick -= OnTimerCallback;
            _timer.Tick += OnTimerCallback;
            if (_appearingAnimation != null)
            {
                _appearingAnimation.Completed -= OnAppearingAnimationCompleted;
                _appearingAnimation.Completed += OnAppearingAnimationCompleted;
            }
            if (_disappearingAnimation != null)
            {
                _disappearingAnimation.Completed -= OnDisappearingAnimationCompleted;
                _disappearingAnimation.Completed += OnDisappearingAnimationCompleted;
            }
            DataContextChanged -= OnTickerContentDataContextChanged;
            DataContextChanged += OnTickerContentDataContextChanged;
            if (_partFixedList != null)
            {
                var descriptor = DependencyPropertyDescriptor.FromProperty(FixedElementList.LastPageProperty, typeof(FixedElementList));
                descriptor.RemoveValueChanged(_partFixedList, OnLastPageChanged);
                descriptor.AddValueChanged(_partFixedList, OnLastPageChanged);
            }
            SystemEvents.DisplaySettingsChanging -= OnSystemEventsDisplaySettingsChanging;
            SystemEvents.DisplaySettingsChanging += OnSystemEventsDisplaySettingsChanging;
            SystemEvents.DisplaySettingsChanged -= OnSystemEventsDisplaySettingsChanged;
            SystemEvents.DisplaySettingsChanged += OnSystemEventsDisplaySettingsChanged;
            SystemEvents.PowerModeChanged -= OnSystemEventsPowerModeChanged;
            SystemEvents.PowerModeChanged += OnSystemEventsPowerModeChanged;
            Unloaded -= OnTickerContentUnloaded;
            Unloaded += OnTickerContentUnloaded;
        }

        /// <summary>
        /// Suspend stops paging and removes the plane element from planeGrid; Resume re-adds it and
        /// restarts, returning early when the plane is already present.
        /// </summary>
        private void OnSystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            lock (_animationChangeLock)
            {
                if (e.Mode == PowerModes.Suspend)
                {

                    StopTimerManually();
                    if (planeGrid != null && plane != null)
                    {
                        planeGrid.Children.Remove(plane);
                    }

                    plane.Visibility = System.Windows.Visibility.Collapsed;
                    _logger.Debug("OnSystemEventsPowerModeChanged : PowerModes.Suspend called");
                }
                else if (e.Mode == PowerModes.Resume)
                {
                    if (planeGrid.Children.Contains(plane))
                    {
                        return;
                    }

                    if (planeGrid != null && plane != null)
                    {
                        planeGrid.Children.Add(plane);
                    }
                    plane.Visibility = System.Windows.Visibility.Visible;
                    StartTimerManually();
                    _logger.Debug("OnSystemEventsPowerModeChanged : PowerModes.Resume called");
                }
            }
        }

        /// <summary>
        /// Pauses paging and removes the plane during a display change, then arms a 3-second
        /// fallback so RestorePlaneAnimation runs even if DisplaySettingsChanged does not arrive.
        /// </summary>
        private void OnSystemEventsDisplaySettingsChanging(object sender, EventArgs e)
        {
            _logger.Debug("OnSystemEventsDisplaySettingsChanging event called");
            lock (_animationChangeLock)
            {
                StopTimerManually();
                if (planeGrid != null && plane != null)
                {
                    planeGrid.Children.Remove(plane);
                }
                plane.Visibility = System.Windows.Visibility.Collapsed;
                 
                _resolutionChangeTimer = new DispatcherTimer();
                _resolutionChangeTimer.Interval = new TimeSpan(0, 0, 0, 3, 0);
                _resolutionChangeTimer.Tick += OnResolutionChangeTimerCallback;
                _resolutionChangeTimer.Start();
            }

        }

        private void OnSystemEventsDisplaySettingsChanged(object sender, EventArgs e)
        {
            _logger.Debug("OnSystemEventsDisplaySettingsChanged event called");
            RestorePlaneAnimation();

        }

        private void OnResolutionChangeTimerCallback(object sender, EventArgs e)
        {
            RestorePlaneAnimation();
        }

        /// <summary>
        /// Whichever comes first, DisplaySettingsChanged or the 3-second fallback, restores the
        /// plane. It clears _resolutionChangeTimer, so the later call finds null and returns. A
        /// Changed event with no preceding Changing also returns here.
        /// </summary>
        private void RestorePlaneAnimation()
        {
            lock (_animationChangeLock)
            {
                if (_resolutionChangeTimer != null)
                {

                    _resolutionChangeTimer.Stop();
                    _resolutionChangeTimer.Tick -= OnResolutionChangeTimerCallback;
                    _resolutionChangeTimer = null;
                }
                else
                {
                    return;
                }
                if (planeGrid != null && plane != null)
                {
                    // A plane already present means it was restored elsewhere, so the method
                    // returns without restarting the timer.
                    if (planeGrid.Children.Contains(plane))
                    {
                        return;
                    }
                    planeGrid.Children.Add(plane);
                }
                plane.Visibility = System.Windows.Visibility.Visible;
                StartTimerManually();
            }

        }
    }
}
