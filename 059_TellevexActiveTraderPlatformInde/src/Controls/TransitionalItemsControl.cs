namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    #region Usings

    using System;
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Kali.CommonUI.PAL;

    #endregion

    /// <summary>
    /// A control that displays a single item from the <see cref="ItemsSource"/> with a Fade-In Fade-Out transition and
    /// the ability to manually and automatically move between items using a set of custom navigational buttons.
    /// </summary>
    public class TransitionalItemsControl : ContentControl
    {
        #region Constants and Fields

        /// <summary>
        /// The <see cref="ItemsSource"/> property definition.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource",
            typeof(IList),
            typeof(TransitionalItemsControl),
            new PropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// The <see cref="ItemTemplateSelector"/> property definition.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateSelectorProperty = DependencyProperty.Register(
            "ItemTemplateSelector",
            typeof(IDataTemplateSelector),
            typeof(TransitionalItemsControl),
            new PropertyMetadata(null));

        /// <summary>
        /// The <see cref="SelectedItem"/> property definition.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(TransitionalItemsControl), new PropertyMetadata(null));

        /// <summary>
        /// The <see cref="TransitionDuration"/> property definition.
        /// </summary>
        public static readonly DependencyProperty TransitionDurationProperty = DependencyProperty.Register(
            "TransitionDuration",
            typeof(Duration),
            typeof(TransitionalItemsControl),
            new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(650.0f))));

        /// <summary>
        /// The <see cref="Introduction"/> property definition.
        /// </summary>
        public static readonly DependencyProperty IntroductionProperty = DependencyProperty.Register(
            "Introduction",
            typeof(object),
            typeof(TransitionalItemsControl),
            new PropertyMetadata(null, OnIntroductionChanged));

        /// <summary>
        /// Interval the auto transition will be completed in, last slide.
        /// </summary>
        private const int LastSlideAutoTransitionInterval = 35;

        /// <summary>
        /// Interval the auto transition will be completed in, all slides except last one.
        /// </summary>
        private int DefaultAutoTransitionInterval = 25;

        /// <summary>
        /// The index of the currently <see cref="SelectedItem"/>.
        /// </summary>
        private int _currentItemIndex;

        /// <summary>
        /// The container that holds the navigation controls at the bottom of the photos.
        /// </summary>
        private Grid _navigationContainer;

        /// <summary>
        /// Used to determine whether the navigation buttons will be initially displayed.  This is here because
        /// the <see cref="_navigationContainer"/> is initialized in the OnApplyTemplate() method which is called
        /// after the <see cref="TransitionalItemsControl"/> has been initialized.
        /// </summary>
        private bool _displayNavigationContainerOnInitialLoad;

        /// <summary>
        /// Used to automatically switch the item after a fixed amount of time.
        /// </summary>
        private DispatcherTimer _autoTransitionTimer;

        /// <summary>
        /// Whether the control should automatically transition between slides on an interval..
        /// </summary>
        private bool _isAutoTransitionEnabled;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref = "TransitionalItemsControl" /> class.
        /// </summary>
        public TransitionalItemsControl()
        {
            // WPF looks up the default style and template keyed to this type.
            DefaultStyleKey = typeof(TransitionalItemsControl);
            _autoTransitionTimer = new DispatcherTimer();
            _autoTransitionTimer.Interval = TimeSpan.FromSeconds(DefaultAutoTransitionInterval);
            _autoTransitionTimer.Tick += OnAutoTransitionTimerTick;
            _isAutoTransitionEnabled = true;
            // The commands are plain properties with no change notification, so they are created
            // here, before the template's bindings read them.
            InitializeCommands();
            Loaded += OnTransitionalItemsControlLoaded;
            Unloaded += OnTransitionalItemsControlUnloaded;
        }

        /// <summary>
        ///   Called on Loaded event for TransitionalItemsControl
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        private void OnTransitionalItemsControlLoaded(object sender, RoutedEventArgs e)
        {
            // The timer starts on load even while the introduction is shown, so the first tick
            // after 25 s moves from the introduction to item 0. Until a navigation sets the
            // Interval again, ticks use the 25 s from the constructor.
            _autoTransitionTimer.Tick -= OnAutoTransitionTimerTick;
            _autoTransitionTimer.Tick += OnAutoTransitionTimerTick;
            Unloaded -= OnTransitionalItemsControlUnloaded;
            Unloaded += OnTransitionalItemsControlUnloaded;
            _autoTransitionTimer.Start();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the collection of items that the control should display.
        /// </summary>
        /// <value>
        /// The items source.
        /// </value>
        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the item template selector, used to specify the way in which an item in the <see cref="ItemsSource"/> is to displayed.
        /// </summary>
        /// <value>
        /// The template selector.
        /// </value>
        public IDataTemplateSelector ItemTemplateSelector
        {
            get { return (IDataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetValue(ItemTemplateSelectorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected item in the items source.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the introduction - shown upon initialization of the control.
        /// </summary>
        /// <value>
        /// The introduction.
        /// </value>
        public object Introduction
        {
            get { return GetValue(IntroductionProperty); }
            set { SetValue(IntroductionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the transition duration - how long it takes for the control to move between elements.
        /// </summary>
        /// <value>
        /// The transition duration.
        /// </value>
        public Duration TransitionDuration
        {
            get { return (Duration)GetValue(TransitionDurationProperty); }
            set { SetValue(TransitionDurationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the next item command - fired when the "next slide" button is pushed.
        /// </summary>
        /// <value>
        /// The next item command.
        /// </value>
        public ICommand NextItemCommand { get; set; }

        /// <summary>
        /// Gets or sets the previous item command - fired when the "previous slide" button is pushed.
        /// </summary>
        /// <value>
        /// The previous item command.
        /// </value>
        public ICommand PreviousItemCommand { get; set; }

        /// <summary>
        /// Gets or sets the select item command.
        /// </summary>
        /// <value>
        /// The select item command.
        /// </value>
        public ICommand SelectItemCommand { get; set; }

        /// <summary>
        /// Gets or sets the pause auto transition command.
        /// </summary>
        /// <value>
        /// The pause auto transition command.
        /// </value>
        public ICommand PauseAutoTransitionCommand { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _navigationContainer = GetTemplateChild("NavigationContainer") as Grid;
            if (_navigationContainer != null)
            {
                // This applies the visibility requested by property-changed handlers that ran
                // before the template existed.
                ToggleNavigationContainerVisibility(_displayNavigationContainerOnInitialLoad);
            }

            if (Introduction != null)
            {
                // When an introduction is set, it is the selected item once the template is
                // applied.
                SelectedItem = Introduction;
            }

            base.OnApplyTemplate();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the <see cref="ItemsSource"/> has changed.
        /// </summary>
        /// <param name="sender">The instance of the <see cref="TransitionalItemsControl"/>.</param>
        /// <param name="e">The instance containing the event data.</param>
        private static void OnItemsSourceChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var transitionalItemsControl = sender as TransitionalItemsControl;
            // While an introduction is set, a new ItemsSource does not change what is shown. The
            // introduction stays on screen with navigation hidden, the index is kept, and
            // SelectedItem is not changed.
            if (transitionalItemsControl.Introduction != null)
            {
                transitionalItemsControl.Content = new TransitionalItem(transitionalItemsControl.ItemTemplateSelector)
                {
                    Content = transitionalItemsControl.Introduction
                };
                transitionalItemsControl.ToggleNavigationContainerVisibility(false);
                return;
            }

            if (e.NewValue != null && e.NewValue is IList)
            {
                var itemsSource = e.NewValue as IList;
                // An empty list without an introduction leaves Content and SelectedItem as they
                // were.
                if (itemsSource.Count > 0)
                {
                    var transitionalItem =
                        new TransitionalItem(transitionalItemsControl.ItemTemplateSelector)
                        {
                            Content = itemsSource[0]
                        };
                    transitionalItemsControl.Content = transitionalItem;
                    transitionalItemsControl._currentItemIndex = 0;
                    transitionalItemsControl.SelectedItem = itemsSource[0];
                    transitionalItemsControl.ToggleNavigationContainerVisibility(true);
                }
            }
        }

        /// <summary>
        /// Called when [introduction changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnIntroductionChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var transitionalItemsControl = sender as TransitionalItemsControl;
            // This replaces the shown content at once, with no fade, and hides the navigation.
            var transitionalItem =
                new TransitionalItem(transitionalItemsControl.ItemTemplateSelector)
                {
                    Content = e.NewValue
                };
            transitionalItemsControl.Content = transitionalItem;
            transitionalItemsControl.SelectedItem = e.NewValue;
            transitionalItemsControl.ToggleNavigationContainerVisibility(false);
        }

        /// <summary>
        /// Initializes the commands used on the control.
        /// </summary>
        private void InitializeCommands()
        {
            NextItemCommand = new RelayCommand<object>(SelectNextItem, x => true);
            PreviousItemCommand = new RelayCommand<object>(SelectPreviousItem, x => true);
            SelectItemCommand = new RelayCommand<object>(SelectSlide, x => true);
            PauseAutoTransitionCommand = new RelayCommand<object>(StopAutoTransition, x => true);
        }

        /// <summary>
        /// Stops the auto transition.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void StopAutoTransition(object parameter = null)
        {
            _autoTransitionTimer.Stop();
            _isAutoTransitionEnabled = false;
        }

        /// <summary>
        /// To select a slide corresponding to one of the numbered buttons.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void SelectSlide(object parameter)
        {
            if (parameter == null)
            {
                return;
            }

            // IndexOf returns the first match, so with duplicate items the earliest one is shown.
            // Null or unknown parameters are ignored.
            var index = ItemsSource.IndexOf(parameter);

            if (index < 0)
            {
                return;
            }

            _currentItemIndex = index;
            SelectedItem = ItemsSource[_currentItemIndex];
            // Picking a slide pauses auto-advance for good, the same as the pause command.
            StopAutoTransition();
            _autoTransitionTimer.Interval = AutoTransitionInterval;

            var element = new TransitionalItem(ItemTemplateSelector) { Content = SelectedItem };
            BeginTransition(element);
        }

        /// <summary>
        /// Gets the auto transition interval according to selected slide index
        /// </summary>
        /// <value>The auto transition interval.</value>
        private TimeSpan AutoTransitionInterval
        {
            get
            {
                // With 4 items, index 3 gives 35 s and indices 0 to 2 give 25 s. This reads
                // ItemsSource.Count, so ItemsSource must be set.
                double autoTransitionInterval =
                    _currentItemIndex == ItemsSource.Count - 1 ? LastSlideAutoTransitionInterval : DefaultAutoTransitionInterval;
                return TimeSpan.FromSeconds(autoTransitionInterval);
            }
        }

        /// <summary>
        /// Selects the next item in the item source and displays it.  If there is no next item, then the first item
        /// in the item source will be displayed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void SelectNextItem(object parameter)
        {
            if (ItemsSource == null || ItemsSource.Count == 0)
            {
                return;
            }

            if (_currentItemIndex + 1 <= ItemsSource.Count - 1)
            {
                _currentItemIndex++;
            }
            else
            {
                _currentItemIndex = 0;
            }

            // With an introduction, the introduction sits in the cycle between the last item and
            // the first. For example, with three items the order is intro, 0, 1, 2, intro, 0.
            // Leaving the introduction always lands on item 0, whatever the index holds.
            if (Introduction != null && SelectedItem == Introduction)
            {
                _currentItemIndex = 0;
                SelectedItem = ItemsSource[_currentItemIndex];
            }
            else if (_currentItemIndex == 0 && Introduction != null && SelectedItem != Introduction)
            {
                SelectedItem = Introduction;
            }
            else
            {
                SelectedItem = ItemsSource[_currentItemIndex];
            }

            // Stopping here keeps the countdown from running during the fade. The new Interval
            // takes effect when BeginTransition restarts the timer.
            _autoTransitionTimer.Stop();
            _autoTransitionTimer.Interval = AutoTransitionInterval;

            var element = new TransitionalItem(ItemTemplateSelector) { Content = SelectedItem };
            BeginTransition(element);
        }

        /// <summary>
        /// Selects the previous item in the item source and displays it.  If there is no previous item, then the first
        /// item in the item source will be displayed.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void SelectPreviousItem(object parameter)
        {
            if (ItemsSource == null || ItemsSource.Count == 0)
            {
                return;
            }

            if (_currentItemIndex - 1 >= 0)
            {
                _currentItemIndex--;
            }
            else
            {
                _currentItemIndex = 0;
            }

            // Previous does not wrap: the index stays at 0. With an introduction, Previous from
            // item 1 shows item 0, Previous from item 0 shows the introduction, and Previous from
            // the introduction falls to the else branch and shows item 0.
            if (_currentItemIndex == 0 &&
                Introduction != null &&
                SelectedItem != Introduction)
            {
                // Both sides are typed object, so this is reference equality. Value-type items
                // boxed on each read may never match, in which case item 0 never steps back to the
                // introduction.
                if (ItemsSource[0] == SelectedItem)
                {
                    SelectedItem = Introduction;    
                }
                else
                {
                    SelectedItem = ItemsSource[_currentItemIndex];
                }
            }
            else
            {
                SelectedItem = ItemsSource[_currentItemIndex];
            }

            _autoTransitionTimer.Stop();
            _autoTransitionTimer.Interval = AutoTransitionInterval;

            var element = new TransitionalItem(ItemTemplateSelector) { Content = SelectedItem };
            BeginTransition(element);
        }

        /// <summary>
        /// Toggles the visibility of the navigation container.  The visibility is toggleable based on various conditions
        /// (e.g. if the introduction is being shown then the navigation container will not be shown).
        /// </summary>
        /// <param name="isVisible">if set to <c>true</c> the navigation container will be shown.</param>
        private void ToggleNavigationContainerVisibility(bool isVisible)
        {
            // Before OnApplyTemplate finds the container, the request is stored and replayed
            // there. The last call made before the template wins.
            if (_navigationContainer == null)
            {
                _displayNavigationContainerOnInitialLoad = isVisible;
                return;
            }

            if (isVisible)
            {
                _navigationContainer.Visibility = Visibility.Visible;
                return;
            }

            _navigationContainer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Performs the transition between two item source objects.
        /// </summary>
        /// <param name="element">The element to transition between.</param>
        private void BeginTransition(FrameworkElement element)
        {
            var oldElement = Content as FrameworkElement;
            // Each fade lasts TransitionDuration, so with the 650 ms default a switch takes about
            // 1.3 s: fade-out first, then fade-in.
            var oldElementAnimation =
                CreateFadeAnimation(
                    oldElement,
                    new DoubleAnimation
                    {
                        From = 1.0f,
                        To = 0.0f,
                        Duration = TransitionDuration
                    });

            var newElementAnimation =
                CreateFadeAnimation(
                    element,
                    new DoubleAnimation
                    {
                        From = 0.0f,
                        To = 1.0f,
                        Duration = TransitionDuration
                    });

            // Update the content once complete with the new element.
            oldElementAnimation.Completed += (o, i) =>
            {
                // Content is swapped only after the fade-out completes. The new element is then
                // faded in from 0 opacity.
                Content = element;

                // The timer restarts only for real items, so auto-advance halts on the
                // introduction until the user navigates, including after wrapping from the last
                // item. The new slide's countdown starts here, once the old element has faded out,
                // not when the navigation was requested.
                if (SelectedItem != Introduction)
                {
                    _autoTransitionTimer.Start();
                }

                newElementAnimation.Begin();

                if (Introduction != null && Introduction == SelectedItem)
                {
                    ToggleNavigationContainerVisibility(false);
                }
                else
                {
                    ToggleNavigationContainerVisibility(true);
                }
            };

            oldElementAnimation.Begin();
        }

        /// <summary>
        /// Creates the fade out animation.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="animation">The animation.</param>
        /// <returns>A <see cref="Storyboard"/> with the fade animation.</returns>
        private Storyboard CreateFadeAnimation(FrameworkElement element, Timeline animation)
        {
            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            // Both fades animate the element's Opacity. Each element gets its own storyboard so
            // the fade-in can begin from the fade-out's Completed handler.
            Storyboard.SetTarget(animation, element);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
            return storyboard;
        }

        /// <summary>
        /// Called when the auto transition timer's interval has elapsed.
        /// </summary>
        /// <param name="sender">The dispatcher timer.</param>
        /// <param name="e">The instance containing the event data.</param>
        private void OnAutoTransitionTimerTick(object sender, EventArgs e)
        {
            // Ticks are ignored once paused, even though BeginTransition may restart the timer.
            // Only the constructor sets this flag to true, so auto-advance never resumes for the
            // life of the control.
            if (_isAutoTransitionEnabled)
            {
                SelectNextItem(null);
            }
        }

        /// <summary>
        /// Called when the visual surface is unloaded
        /// Unsubscribing events to release memory
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Instance containing event data.</param>
        private void OnTransitionalItemsControlUnloaded(object sender, RoutedEventArgs e)
        {
            if (_autoTransitionTimer != null)
            {
                // After this, timer ticks no longer reach the control. The handler also removes
                // itself, so it runs once per load.
                _autoTransitionTimer.Stop();
                _autoTransitionTimer.Tick -= OnAutoTransitionTimerTick;
            }

            Unloaded -= OnTransitionalItemsControlUnloaded;
        }

        #endregion
    }
}
