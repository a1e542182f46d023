#define CODE_ANALYSIS

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

    /// <summary>
    /// Expiration date control.
    /// </summary>
    public partial class ExpirationDateControl : UserControl, IDisposable {
        /// <summary>
        /// Current strategy
        /// </summary>
        public static readonly DependencyProperty CurrentStrategyProperty = DependencyProperty.Register(
            "CurrentStrategy",
            typeof(OptionStrategy),
            typeof(ExpirationDateControl),
            new PropertyMetadata(OptionStrategy.Single, OnCurrentStrategyPropertyChanged));

        /// <summary>
        /// Command property
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(ExpirationDateControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Command parameter property
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter",
            typeof(object),
            typeof(ExpirationDateControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Near-far dates property
        /// </summary>
        public static readonly DependencyProperty NearFarDatesProperty = DependencyProperty.Register(
            "NearFarDates",
            typeof(NearFarDates),
            typeof(ExpirationDateControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Display symbol
        /// </summary>
        public static readonly DependencyProperty DisplaySymbolProperty = DependencyProperty.Register(
            "DisplaySymbol",
            typeof(string),
            typeof(ExpirationDateControl),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Expiration dates
        /// </summary>
        public static readonly DependencyProperty ExpirationDatesProperty = DependencyProperty.Register(
            "ExpirationDates",
            typeof(ObservableCollection<ExpirationData>),
            typeof(ExpirationDateControl),
            new PropertyMetadata(null, OnExpirationDateChanged));

        /// <summary>
        /// Repeat button for iterating left through expiration dates
        /// </summary>
        private RepeatButton DecreaseButton;

        /// <summary>
        /// Repeat button for iterating right through expiration dates
        /// </summary>
        private RepeatButton IncreaseButton;

        /// <summary>
        /// Near-far controls initialized flag
        /// </summary>
        private bool nearFarControlsInitialized;

        /// <summary>
        /// Near-far control
        /// </summary>
        private FarNearUserControl FarNear1;

        /// <summary>
        /// Near-far control
        /// </summary>
        private FarNearUserControl FarNear2;

        /// <summary>
        /// Load near far flag
        /// </summary>
        private bool loadNearFarControls;

        /// <summary>
        /// Checkbox Focus index
        /// </summary>
        private int _iFocus;

        /// <summary>
        /// UIElement the near-far controls can be dragged across
        /// </summary>
        private UIElement uie;

        /// <summary>
        /// Initializes a new instance of the ExpirationDateControl class
        /// </summary>
        public ExpirationDateControl() {
            // The markers are created once and reused. They are moved between item grids and
            // LayoutRoot instead of being recreated.
            this.InitializeComponent();

            this.FarNear1 = new FarNearUserControl();
            this.FarNear2 = new FarNearUserControl();
            this.FarNear1.Name = "FarNear1";
            this.FarNear2.Name = "FarNear2";
            this.FarNear1.MouseLeftButtonUp += this.FarNear_MouseLeftButtonUp;
            this.FarNear2.MouseLeftButtonUp += this.FarNear_MouseLeftButtonUp;
            this.FarNear1.MouseLeftButtonDown += this.FarNear_MouseLeftButtonDown;
            this.FarNear2.MouseLeftButtonDown += this.FarNear_MouseLeftButtonDown;
            this.FarNear1.MouseMove += this.FarNear_MouseMove;
            this.FarNear2.MouseMove += this.FarNear_MouseMove;
            this.itemsControl.LayoutUpdated += this.ItemsControl_LayoutUpdated;
            this.GotFocus += this.ExpirationDateControl_GotFocus;
            this.itemsControl.Loaded += this.itemsControl_Loaded;
        }

        /// <summary>
        /// Items control loaded event
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void itemsControl_Loaded(object sender, RoutedEventArgs e) {
            // The ScrollViewer is the reference element for the bounds of markers and checkboxes
            // when a marker is dropped.
            this.uie = this.itemsControl.GetChildObjects<ScrollViewer>().FirstOrDefault();
            // The markers are raised above the item content so they draw on top of the checkboxes.
            System.Windows.Controls.Panel.SetZIndex(this.FarNear1, 2);
            System.Windows.Controls.Panel.SetZIndex(this.FarNear2, 2);
        }

        /// <summary>
        /// Initialize near far controls
        /// </summary>
        public void InitializeNearFarControls() {
            // Near-far markers are placed only when all of these hold: at least two items, a
            // near-far strategy has been requested (loadNearFarControls), and the markers are not
            // already placed. Callers clear nearFarControlsInitialized first when they want a
            // re-placement.
            if (this.itemsControl.Items != null && this.itemsControl.Items.Count >= 2 && !this.nearFarControlsInitialized && this.loadNearFarControls) {
                Grid nearParent = null;
                Grid farParent = null;
                List<CheckBox> checkboxes = this.itemsControl.GetChildObjects<CheckBox>().ToList();
                
                // Saved near and far dates are matched to checkboxes by calendar Date only. If
                // neither saved date is set, the first two checkboxes are used instead.
                if (this.NearFarDates.nearDate != null && this.NearFarDates.farDate != null) {
                    //Find checkboxes that are initially covered
                    foreach (CheckBox checkbox in checkboxes) {
                        if (checkbox.DataContext is ExpirationData) {
                            ExpirationData exp = checkbox.DataContext as ExpirationData;
                            if (exp.Date == this.NearFarDates.nearDate.Date) {
                                // The marker is added to the item's template grid, named
                                // "ExpirationItemGrid" in the XAML, so it overlays that checkbox.
                                // Renaming the grid breaks every lookup in this class.
                                nearParent = checkbox.FindNamedParent<Grid>("ExpirationItemGrid");
                                this.FarNear1.CheckBoxCovered = checkbox;
                            } else if (exp.Date == this.NearFarDates.farDate.Date) {
                                farParent = checkbox.FindNamedParent<Grid>("ExpirationItemGrid");
                                this.FarNear2.CheckBoxCovered = checkbox;
                            }
                        }
                    }
                } else if (checkboxes != null && checkboxes.Count >= 2) {
                    //Default checkboxes to be covered are checkboxes with indices 0 and 1
                    nearParent = checkboxes[0].FindNamedParent<Grid>("ExpirationItemGrid");
                    this.FarNear1.CheckBoxCovered = checkboxes[0];
                    farParent = checkboxes[1].FindNamedParent<Grid>("ExpirationItemGrid");
                    this.FarNear2.CheckBoxCovered = checkboxes[1];
                }

                // Both markers need a target grid. If either date has no realized checkbox, the
                // flag stays false, and ItemsControl_LayoutUpdated calls this method again after
                // later layouts until both are found.
                if (nearParent != null && farParent != null) {
                    this.nearFarControlsInitialized = true;
                    // A marker may still sit in the grid of a previous item. Remove it from that
                    // parent first, because a WPF element can have only one visual parent and Add
                    // would otherwise throw.
                    Grid parentContainer1 = this.FarNear1.FindNamedParent<Grid>("ExpirationItemGrid");
                    Grid parentContainer2 = this.FarNear2.FindNamedParent<Grid>("ExpirationItemGrid");

                    //Remove controls from existing parents if already added
                    if (parentContainer1 != null) {
                        parentContainer1.Children.Remove(this.FarNear1);
                    }
                    if (parentContainer2 != null) {
                        parentContainer2.Children.Remove(this.FarNear2);
                    }

                    //Default far-near controls to be near and far, respectively
                    this.FarNear1.ControlState = FarNearUserControl.FarNearState.Near;
                    this.FarNear2.ControlState = FarNearUserControl.FarNearState.Far;

                    if (!nearParent.Children.Contains(this.FarNear1)) {
                        nearParent.Children.Add(this.FarNear1);
                    }
                    if (!farParent.Children.Contains(this.FarNear2)) {
                        farParent.Children.Add(this.FarNear2);
                    }

                    this.FarNear1.Visibility = Visibility.Visible;
                    this.FarNear2.Visibility = Visibility.Visible;

                    foreach (CheckBox checkbox in checkboxes) {
                        // While the markers are shown, the checkboxes ignore the mouse, so dates
                        // can only be chosen by dragging the markers.
                        // OnCurrentStrategyPropertyChanged and ChangeStrategy turn hit testing
                        // back on.
                        checkbox.IsHitTestVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets near-far controls initialized flag
        /// </summary>
        public bool NearFarControlsInitialized {
            get {
                return this.nearFarControlsInitialized;
            }
            set {
                this.nearFarControlsInitialized = value;
            }
        }

        /// <summary>
        /// Gets or sets near-far dates
        /// </summary>
        public NearFarDates NearFarDates {
            get {
                return (NearFarDates)GetValue(NearFarDatesProperty);
            }
            set {
                SetValue(NearFarDatesProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets control's current option strategy
        /// </summary>
        public OptionStrategy CurrentStrategy {
            get {
                return (OptionStrategy)GetValue(CurrentStrategyProperty);
            }
            set {
                OptionStrategy oldStrategy = (OptionStrategy)GetValue(CurrentStrategyProperty);
                // The setter calls ChangeStrategy only when the value differs. A binding writes
                // through SetValue and skips this wrapper, so that path is handled by
                // OnCurrentStrategyPropertyChanged.
                if (oldStrategy != value) {
                    ChangeStrategy(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets control's current display symbol
        /// </summary>
        public string DisplaySymbol {
            get {
                return (string)GetValue(DisplaySymbolProperty);
            }
            set {
                string oldSymbol = (string)GetValue(DisplaySymbolProperty);
                if (oldSymbol != value) {
                    SetValue(DisplaySymbolProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets control's current expiration dates
        /// </summary>
        public ObservableCollection<ExpirationData> ExpirationDates {
            get {
                return (ObservableCollection<ExpirationData>)GetValue(ExpirationDatesProperty);
            }
            set {
                ObservableCollection<ExpirationData> oldDates = (ObservableCollection<ExpirationData>)GetValue(ExpirationDatesProperty);
                if (oldDates != value) {
                    SetValue(ExpirationDatesProperty, value);
                }
            }
        }

        /// <summary>
        /// Handles current strategy property changed event
        /// </summary>
        /// <param name="source">Dependency object whose property changed</param>
        /// <param name="e">Dependency property changed event arguments</param>
        private static void OnCurrentStrategyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ExpirationDateControl control = source as ExpirationDateControl;
            OptionStrategy newStrategy = (OptionStrategy)e.NewValue;

            //Get control's checkboxes
            IEnumerable<CheckBox> checkboxes = control.itemsControl.GetChildObjects<CheckBox>();
            
            // This duplicates the logic in ChangeStrategy so that it also runs when the value
            // arrives through a binding or style. Here the item borders are reset as well.
            if (newStrategy.IsFarNear()) {
                //Load near-far controls if near-far strategy is to be set
                control.loadNearFarControls = true;
                control.nearFarControlsInitialized = false;
                control.InitializeNearFarControls();
            } else {
                //Remove near-far controls if control's current strategy is not near-far and reset control's checkboxes and highlighted strikes
                control.loadNearFarControls = false;
                IEnumerable<Border> borders = control.itemsControl.GetChildObjects<Border>();
                foreach (Border border in borders) {
                    // The item border is recognised only by its template margin (-1,0,1,0). If
                    // that margin changes in the XAML, these borders are no longer reset.
                    if (border.Margin == new Thickness(-1, 0, 1, 0)) {
                        border.BorderThickness = new Thickness(1, 1, 1, 1);
                    }
                }
                foreach (CheckBox checkbox in checkboxes) {
                    checkbox.IsHitTestVisible = true;
                }
                control.nearFarControlsInitialized = false;

                RemoveNearFarControls(control);
            }
        }

        /// <summary>
        /// Remove near-far controls
        /// </summary>
        /// <param name="control">Expiration date control</param>
        private static void RemoveNearFarControls(ExpirationDateControl control) {
            if (control.itemsControl.Items != null) {
                control.FarNear1.Visibility = Visibility.Collapsed;
                control.FarNear2.Visibility = Visibility.Collapsed;

                Grid parentContainer1 = control.FarNear1.FindNamedParent<Grid>("ExpirationItemGrid");
                Grid parentContainer2 = control.FarNear2.FindNamedParent<Grid>("ExpirationItemGrid");
                if (parentContainer1 != null) {
                    parentContainer1.Children.Remove(control.FarNear1);
                }
                if (parentContainer2 != null) {
                    parentContainer2.Children.Remove(control.FarNear2);
                }

                control.FarNear1.CheckBoxCovered = null;
                control.FarNear2.CheckBoxCovered = null;
            }
        }

        /// <summary>
        /// Handles expiration date property change event
        /// </summary>
        /// <param name="source">Dependency object whose property changed</param>
        /// <param name="e">Dependency property changed event arguments</param>
        private static void OnExpirationDateChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            ExpirationDateControl control = source as ExpirationDateControl;
            if (control != null) {
                OptionStrategy newStrategy = control.CurrentStrategy;
                // Only these two strategies are handled here, not every IsFarNear strategy. Dates
                // are pushed to the view model without executing the command.
                if (newStrategy == OptionStrategy.CoveredNear || newStrategy == OptionStrategy.CalendarSpread) {
                    //Load near-far controls if near-far strategy is to be set
                    control.loadNearFarControls = true;
                    control.nearFarControlsInitialized = false;
                    control.InitializeNearFarControls();
                    // Passing false means that replacing the item collection updates the start and
                    // end dates but never fires Command.
                    control.UpdateNearFarDates(false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the command associated with the current instance
        /// </summary>
        public ICommand Command {
            get {
                return (ICommand)GetValue(CommandProperty);
            }
            set {
                SetValue(CommandProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets object associated with command
        /// </summary>
        public object CommandParameter {
            get {
                return GetValue(CommandParameterProperty);
            }
            set {
                SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Date checkbox click event, fires a command with checkbox DataContext
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void CheckBox_Click(object sender, RoutedEventArgs e) {
            // In multi-leg strategies, the other selections are cleared before Command runs, so
            // only the clicked date stays selected.
            if (this.CurrentStrategy.IsMultiLegOptionStrategy()) {
                this.ChangeMultiLegExpirationDate(sender);
            }

            if (this.Command == null) {
                return;
            }

            // Command receives the clicked item's ExpirationData, whether it was just checked or
            // unchecked.
            ExpirationData ed = (sender as FrameworkElement).DataContext as ExpirationData;
            this.Command.Execute(ed);
        }

        /// <summary>
        /// Items control layout updated event, initializes near-far controls after layout has been updated for checkbox sizing purposes
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void ItemsControl_LayoutUpdated(object sender, EventArgs e) {
            // Checkbox containers exist only after the items have been generated and laid out.
            // This handler retries initialization on each layout pass until two checkboxes exist
            // and both markers are placed.
            if (this.loadNearFarControls && !this.nearFarControlsInitialized) {
                List<CheckBox> checkboxes = this.itemsControl.GetChildObjects<CheckBox>().ToList();
                if (checkboxes.Count > 1) {
                    this.InitializeNearFarControls();
                }
            }
        }

        /// <summary>
        /// Repeat button loaded event
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void HorizontalSmallDecrease_Loaded(object sender, RoutedEventArgs e) {
            this.DecreaseButton = sender as RepeatButton;
        }

        /// <summary>
        /// Repeat button loaded event
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void HorizontalSmallIncrease_Loaded(object sender, RoutedEventArgs e) {
            this.IncreaseButton = sender as RepeatButton;
        }

        /// <summary>
        /// Scroll bar size changed event
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void HorizontalScrollBar_SizeChanged(object sender, SizeChangedEventArgs e) {
            ScrollBar sb = sender as ScrollBar;
            // When the scroll bar is resized, the viewport changes, so both arrows are
            // re-evaluated.
            ScrollViewer sv = sb.FindParent<ScrollViewer>();
            this.CheckButtonState(sv);
        }

        /// <summary>
        /// Click handler for button that moves expiration data left
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void HorizontalSmallDecrease_Click(object sender, RoutedEventArgs e) {
            RepeatButton btn = sender as RepeatButton;
            ScrollViewer sv = btn.FindParent<ScrollViewer>();
            FrameworkElement el = (FrameworkElement)this.itemsControl.ItemContainerGenerator.ContainerFromIndex(0);
            if (el != null) {
                double scrollAmount = el.ActualWidth;
                // Each click scrolls by the first item's width less 12 px. For example, with a 70
                // px item the offset changes by 58. UpdateLayout makes the offsets current before
                // the arrow states are checked.
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset - scrollAmount + 12);
                sv.UpdateLayout();

                // Disable left arrow when we've reached the beginning. 
                if (!(sv.ScrollableWidth > 0 && sv.HorizontalOffset > 0)) {
                    this.DecreaseButton.IsEnabled = false;
                }
                // Enable right arrow.
                this.IncreaseButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Click handler for button that moves expiration data right
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void HorizontalSmallIncrease_Click(object sender, RoutedEventArgs e) {
            FrameworkElement el = (FrameworkElement)this.itemsControl.ItemContainerGenerator.ContainerFromIndex(0);
            if (el != null) {
                double scrollAmount = el.ActualWidth;
                ScrollViewer sv = this.IncreaseButton.FindParent<ScrollViewer>();
                // This mirrors the left step: item width less 12 px. The right arrow is disabled
                // once offset plus viewport width reaches the extent width.
                sv.ScrollToHorizontalOffset(sv.HorizontalOffset + scrollAmount - 12);
                sv.UpdateLayout();

                // Disable right arrow when we've reached the end.
                if (!((sv.ScrollableWidth > 0) && (sv.HorizontalOffset + sv.ViewportWidth < sv.ExtentWidth))) {
                    this.IncreaseButton.IsEnabled = false;
                }
                // Enable left arrow.
                this.DecreaseButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Checkbox loaded event
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e) {
            CheckBox cb = sender as CheckBox;

            if (cb != null) {
                // Each time a checkbox is loaded, the keyboard focus index goes back to the first
                // checkbox. This includes containers re-created when the items change.
                this._iFocus = 0;
                // The handler is removed again in CheckBox_Unloaded, so a reloaded checkbox does
                // not get it twice.
                cb.KeyDown += this.Checkbox_KeyDown;
            }

            ScrollViewer sv = cb.FindParent<ScrollViewer>();
            if (sv != null) {
                this.CheckButtonState(sv);
            }
        }

        /// <summary>
        /// Checkbox unloaded event
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void CheckBox_Unloaded(object sender, RoutedEventArgs e) {
            CheckBox cb = sender as CheckBox;

            if (cb != null) {
                cb.KeyDown -= this.Checkbox_KeyDown;
            }
        }

        /// <summary>
        /// Checkbox key down event
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void Checkbox_KeyDown(object sender, KeyEventArgs e) {
            List<CheckBox> checkBoxes = this.itemsControl.GetChildObjects<CheckBox>().ToList();
            
            if (checkBoxes == null || checkBoxes.Count == 0) {
                return;
            }

            //Left { Decrease Focus }
            //Right { Increase Focus }
            if ((this._iFocus < checkBoxes.Count) && (checkBoxes[this._iFocus] == (CheckBox)sender)) {
                if (e.Key == Key.Left || e.Key == Key.Up) {
                    this._iFocus--;
                    // The index is clamped to the range 0 to Count-1, so arrow keys stop at either
                    // end instead of wrapping.
                    if (this._iFocus < 0) {
                        this._iFocus = 0;
                    }
                }
                //Up { Decrease Focus }
                //Down { Increase Focus }
                else if (e.Key == Key.Right || e.Key == Key.Down) {
                    this._iFocus++;
                    if (this._iFocus >= checkBoxes.Count) {
                        this._iFocus = checkBoxes.Count - 1;
                    }
                }
                // Enter or space toggles the active checkbox.
                else if (e.Key == Key.Return || e.Key == Key.Space) {
                    // IsChecked is flipped directly, which updates IsSelected through the two-way
                    // binding but does not raise Click or execute Command.
                    checkBoxes[this._iFocus].IsChecked = !checkBoxes[this._iFocus].IsChecked;
                }
            }

            checkBoxes[this._iFocus].Focus();
        }

        /// <summary>
        /// Near far control mouse move event
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void FarNear_MouseMove(object sender, MouseEventArgs e) {
            FarNearUserControl control = sender as FarNearUserControl;
            if (control.IsDragging) {
                ScrollViewer sv = this.itemsControl.GetChildObjects<ScrollViewer>().First();

                // Bounds of entire item control
                Point pointRelativeToWindow = control.TransformToVisual(this.uie).Transform(new Point(0, 0));
                Rect controlBoundsContainer = new Rect(pointRelativeToWindow.X, pointRelativeToWindow.Y, control.ActualWidth, control.ActualHeight);

                List<CheckBox> checkboxes = this.LayoutRoot.GetChildObjects<CheckBox>().ToList();
                if (checkboxes.Count > 0) {
                    Point firstCheckboxPoint = checkboxes[0].TransformToVisual(this.LayoutRoot).Transform(new Point(0, 0));
                    Point lastCheckboxPoint = checkboxes[checkboxes.Count - 1].TransformToVisual(this.LayoutRoot).Transform(new Point(0, 0));

                    Point currentPosition = e.GetPosition(this.LayoutRoot);

                    // The marker's left edge is clamped between the first checkbox's X and the
                    // last checkbox's X, both measured in LayoutRoot coordinates.
                    if (currentPosition.X - control.ElementOffset.X >= firstCheckboxPoint.X) {
                        if (currentPosition.X - control.ElementOffset.X < lastCheckboxPoint.X) {
                            //Standard scroll bar offset to x position
                            if (control.FarNearTranslate.X > sv.TransformToVisual(this).Transform(new Point(0, 0)).X + sv.ViewportWidth) {
                                sv.ScrollToHorizontalOffset(sv.HorizontalOffset + checkboxes[0].ActualWidth);
                                control.FarNearTranslate.X = sv.TransformToVisual(this).Transform(new Point(0, 0)).X + sv.ViewportWidth;
                            } else if (control.FarNearTranslate.X < sv.TransformToVisual(this).Transform(new Point(0, 0)).X) {
                                sv.ScrollToHorizontalOffset(sv.HorizontalOffset - checkboxes[0].ActualWidth);
                                control.FarNearTranslate.X = sv.TransformToVisual(this).Transform(new Point(0, 0)).X;
                            } else {
                                control.FarNearTranslate.X = currentPosition.X - control.ElementOffset.X;
                            }
                        } else {
                            control.FarNearTranslate.X = lastCheckboxPoint.X;
                        }
                    } else {
                        control.FarNearTranslate.X = firstCheckboxPoint.X;
                    }

                    // Near and Far are swapped during the drag whenever the markers cross, so the
                    // labels always follow left-to-right order.
                    this.UpdateNearFarStates();
                }
            }
        }

        /// <summary>
        /// Near far control mouse left button down event
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void FarNear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            FarNearUserControl control = sender as FarNearUserControl;
            FarNearUserControl otherFarNear = null;
            if (control.Equals(this.FarNear1)) {
                otherFarNear = this.FarNear2;
            } else {
                otherFarNear = this.FarNear1;
            }
            
            Grid checkboxGridParent = control.FindNamedParent<Grid>("ExpirationItemGrid");
            if (checkboxGridParent != null && checkboxGridParent.Children.Contains(control)) {
                // Dragging moves the marker out of its item grid into LayoutRoot, so it can travel
                // across items and across the scroll viewport.
                VisualStateManager.GoToState(control, "Drag", false);

                // Reset horizontal alignment and position from top left corner of expiration date container
                Point pointRelativeToWindow = control.TransformToVisual(this.LayoutRoot).Transform(new Point(0, 0));
                control.HorizontalAlignment = HorizontalAlignment.Left;
                control.FarNearTranslate.X = pointRelativeToWindow.X;

                checkboxGridParent.Children.Remove(control);
                this.LayoutRoot.Children.Add(control);

                // The dragged marker is drawn above the other marker.
                Canvas.SetZIndex(control, 1);
                Canvas.SetZIndex(otherFarNear, 0);

                //Mouse capture setup
                control.IsDragging = true;
                // ElementOffset is the grab point inside the marker. MouseMove subtracts it so the
                // marker stays under the cursor. For example, grabbing 10 px in with the mouse at
                // X=150 puts the marker at X=140.
                control.ElementOffset = e.GetPosition(control);
                // With the mouse captured, MouseMove and MouseLeftButtonUp still reach the marker
                // when the cursor leaves it.
                control.CaptureMouse();
            }
        }

        /// <summary>
        /// Near far control mouse left button up event
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void FarNear_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            FarNearUserControl control = sender as FarNearUserControl;
            
            VisualStateManager.GoToState(control, "Dropped", false);

            FarNearUserControl otherFarNear = null;
            if (control.Equals(this.FarNear1)) {
                otherFarNear = this.FarNear2;
            } else {
                otherFarNear = this.FarNear1;
            }

            CheckBox previousCheckbox = null;
            CheckBox curCheckBox = null;
            List<CheckBox> checkboxes = this.itemsControl.GetChildObjects<CheckBox>().ToList();

            // Bounds of the FarNear control
            Point pointRelativeToWindow1 = control.TransformToVisual(this.uie).Transform(new Point(0, 0));
            Rect controlBounds = new Rect(pointRelativeToWindow1.X, pointRelativeToWindow1.Y, control.ActualWidth, control.ActualHeight);

            // The loop runs over every checkbox and can update the dates once for each checkbox
            // the marker covers by more than half.
            for (int i = 0; i < checkboxes.Count; i++) {
                curCheckBox = checkboxes[i];

                // Bounds of checkbox
                Point pointRelativeToWindow2 = curCheckBox.TransformToVisual(this.uie).Transform(new Point(0, 0));
                Rect checkboxBounds = new Rect(pointRelativeToWindow2.X, pointRelativeToWindow2.Y, curCheckBox.ActualWidth, curCheckBox.ActualHeight);
                checkboxBounds.Intersect(controlBounds);
                // Coverage is measured against the marker's width, not the checkbox's width. For
                // example, with a 40 px marker and a 25 px overlap the result is 62.5, which
                // counts as a drop on that checkbox.
                double percentCovered = ((checkboxBounds.Width / controlBounds.Width) * 100);

                if (percentCovered > 50) {
                    // Two markers never share a date. If the other marker already covers this
                    // checkbox, the dropped marker goes to the previous checkbox when the other
                    // marker is Far and a previous one exists. Otherwise it goes to the next
                    // checkbox, or to the previous one when there is no next.
                    if (otherFarNear.CheckBoxCovered != null && otherFarNear.CheckBoxCovered == curCheckBox) {
                        if (otherFarNear.ControlState == FarNearUserControl.FarNearState.Far && previousCheckbox != null) {
                            Point pointRelativeToWindow = previousCheckbox.TransformToVisual(this.LayoutRoot).Transform(new Point(0, 0));
                            Grid dateGrid = previousCheckbox.FindNamedParent<Grid>("ExpirationItemGrid");
                            this.LayoutRoot.Children.Remove(control);

                            // The translate is zeroed because, back inside the item grid, the
                            // marker is positioned by that grid rather than by LayoutRoot
                            // coordinates.
                            control.FarNearTranslate.X = 0;
                            control.FarNearTranslate.Y = 0;
                            dateGrid.Children.Add(control);

                            control.CheckBoxCovered = previousCheckbox;
                        } else if (i + 1 < checkboxes.Count) {
                            Point pointRelativeToWindow = checkboxes[i + 1].TransformToVisual(this.LayoutRoot).Transform(new Point(0, 0));
                            Grid dateGrid = checkboxes[i + 1].FindNamedParent<Grid>("ExpirationItemGrid");
                            this.LayoutRoot.Children.Remove(control);

                            control.FarNearTranslate.X = 0;
                            control.FarNearTranslate.Y = 0;
                            dateGrid.Children.Add(control);

                            control.CheckBoxCovered = checkboxes[i + 1];
                        } else {
                            Point pointRelativeToWindow = checkboxes[i - 1].TransformToVisual(this.LayoutRoot).Transform(new Point(0, 0));
                            Grid dateGrid = checkboxes[i - 1].FindNamedParent<Grid>("ExpirationItemGrid");
                            this.LayoutRoot.Children.Remove(control);

                            control.FarNearTranslate.X = 0;
                            control.FarNearTranslate.Y = 0;
                            dateGrid.Children.Add(control);

                            control.CheckBoxCovered = checkboxes[i - 1];
                        }
                    } else {
                        Point pointRelativeToWindow = curCheckBox.TransformToVisual(this.LayoutRoot).Transform(new Point(0, 0));
                        Grid dateGrid = checkboxes[i].FindNamedParent<Grid>("ExpirationItemGrid");
                        this.LayoutRoot.Children.Remove(control);

                        control.FarNearTranslate.X = 0;
                        control.FarNearTranslate.Y = 0;
                        dateGrid.Children.Add(control);

                        control.CheckBoxCovered = curCheckBox;
                    }
                    this.UpdateNearFarStates();
                    // Passing true means a user drop fires Command for both covered dates.
                    this.UpdateNearFarDates(true);
                }

                previousCheckbox = curCheckBox;
            }
        }

        /// <summary>
        /// Control GotFocus event
        /// </summary>
        /// <param name="sender">Object that fired the event</param>
        /// <param name="e">Event arguments describing the event</param>
        private void ExpirationDateControl_GotFocus(object sender, RoutedEventArgs e) {
            object focus = null;
            focus = System.Windows.Input.FocusManager.GetFocusedElement(this);
            // When the control itself or its ScrollViewer takes focus, focus is passed on to the
            // tracked checkbox.
            if (focus is System.Windows.Controls.ScrollViewer || focus is ExpirationDateControl) {
                List<CheckBox> checkBoxes = this.itemsControl.GetChildObjects<CheckBox>().ToList();

                if (checkBoxes == null || checkBoxes.Count == 0) {
                    return;
                }

                if (checkBoxes[this._iFocus].IsEnabled) {
                    checkBoxes[this._iFocus].Focus();
                }
            }
        }

        /// <summary>
        /// Check button state.
        /// </summary>
        /// <param name="sv">ScrollViewer that indicates if buttons are enabled</param>
        private void CheckButtonState(ScrollViewer sv) {
            // Disable buttons if there is nothing to scroll.
            if (this.DecreaseButton != null) {
                // The buttons are captured in their Loaded handlers and can still be null here,
                // hence the checks. Each arrow is enabled only when scrolling in its direction is
                // possible.
                if (!(sv.ScrollableWidth > 0 && sv.HorizontalOffset > 0)) {
                    this.DecreaseButton.IsEnabled = false;
                } else {
                    this.DecreaseButton.IsEnabled = true;
                }
            }

            if (this.IncreaseButton != null) {
                if (!((sv.ScrollableWidth > 0) && (sv.HorizontalOffset + sv.ViewportWidth < sv.ExtentWidth))) {
                    this.IncreaseButton.IsEnabled = false;
                } else {
                    this.IncreaseButton.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Updates near-far dates in viewmodel based on checkboxes that currently have near-far controls atop them.
        /// </summary>
        /// <param name="executeCommands">Flag to execute commands (meant to be false if call originates from strategy change, true if call originates from user click</param>
        private void UpdateNearFarDates(bool executeCommands) {
            // At least two dates are required. All checks are cleared first, so that only the two
            // covered dates end up checked.
            if (this.ExpirationDates != null && this.ExpirationDates.Count() >= 2) {
                IEnumerable<CheckBox> checkboxes = this.itemsControl.GetChildObjects<CheckBox>();
                foreach (CheckBox checkbox in checkboxes) {
                    checkbox.IsChecked = false;
                }

                if (this.FarNear1.CheckBoxCovered != null && this.FarNear2.CheckBoxCovered != null) {
                    this.FarNear1.CheckBoxCovered.IsChecked = true;
                    this.FarNear2.CheckBoxCovered.IsChecked = true;
                }

                if (this.Command != null && this.FarNear1.CheckBoxCovered != null && this.FarNear2.CheckBoxCovered != null) {
                    OptionChainViewModel ochvm = this.DataContext as OptionChainViewModel;
                    if (ochvm != null) {
                        // Each marker writes the start date when it is Near and the end date when
                        // it is Far. If reading the covered checkbox's data fails, the first or
                        // second listed date is used instead.
                        if (this.FarNear1.ControlState == FarNearUserControl.FarNearState.Near) {
                            try {
                                ochvm.StartExpirationDate = ((ExpirationData)this.FarNear1.CheckBoxCovered.DataContext).Date;
                            } catch {
                                ochvm.StartExpirationDate = this.ExpirationDates[0].Date;
                            }
                        } else {
                            try {
                                ochvm.EndExpirationDate = ((ExpirationData)this.FarNear1.CheckBoxCovered.DataContext).Date;
                            } catch {
                                ochvm.EndExpirationDate = this.ExpirationDates[1].Date;
                            }
                        }

                        if (this.FarNear2.ControlState == FarNearUserControl.FarNearState.Far) {
                            try {
                                ochvm.EndExpirationDate = ((ExpirationData)this.FarNear2.CheckBoxCovered.DataContext).Date;
                            } catch {
                                ochvm.EndExpirationDate = this.ExpirationDates[1].Date;
                            }
                        } else {
                            try {
                                ochvm.StartExpirationDate = ((ExpirationData)this.FarNear2.CheckBoxCovered.DataContext).Date;
                            } catch {
                                ochvm.StartExpirationDate = this.ExpirationDates[0].Date;
                            }
                            // The multi-leg chain is requested from here only when FarNear2 is in
                            // the Near state. In the other case the request is not made here.
                            ochvm.RequestMultiLegOptionChain();
                        }

                        // Command runs once for the near-far pair: first FarNear1's date, then
                        // FarNear2's.
                        if (executeCommands) {
                            try {
                                this.Command.Execute(this.FarNear1.CheckBoxCovered.DataContext);
                                this.Command.Execute(this.FarNear2.CheckBoxCovered.DataContext);
                            } catch {
                                this.Command.Execute(this.ExpirationDates[0]);
                                this.Command.Execute(this.ExpirationDates[1]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update near-far states for control to reflect left-right existence of near and far controls.
        /// </summary>
        private void UpdateNearFarStates() {
            Point firstControlPoint = this.FarNear1.TransformToVisual(this).Transform(new Point(0, 0));
            Point secondControlPoint = this.FarNear2.TransformToVisual(this).Transform(new Point(0, 0));

            // The marker further to the left is always Near and the other is Far. States change
            // only when the current labelling contradicts the positions.
            if (firstControlPoint.X < secondControlPoint.X) {
                if (this.FarNear1.ControlState == FarNearUserControl.FarNearState.Far) {
                    this.FarNear1.ControlState = FarNearUserControl.FarNearState.Near;
                    this.FarNear2.ControlState = FarNearUserControl.FarNearState.Far;
                }
            } else {
                if (this.FarNear2.ControlState == FarNearUserControl.FarNearState.Far) {
                    this.FarNear2.ControlState = FarNearUserControl.FarNearState.Near;
                    this.FarNear1.ControlState = FarNearUserControl.FarNearState.Far;
                }
            }
        }

        /// <summary>
        /// Change strategy routine
        /// </summary>
        /// <param name="newStrategy">Strategy to change to</param>
        private void ChangeStrategy(OptionStrategy newStrategy) {
            SetValue(CurrentStrategyProperty, newStrategy);

            if (newStrategy.IsFarNear()) {
                //Load near-far controls if near-far strategy is to be set
                this.loadNearFarControls = true;
                this.nearFarControlsInitialized = false;
                this.InitializeNearFarControls();
            } else {
                //Remove near-far controls if control's current strategy is not near-far and reset control's checkboxes
                this.loadNearFarControls = false;
                IEnumerable<CheckBox> checkboxes = this.itemsControl.GetChildObjects<CheckBox>();
                foreach (CheckBox checkbox in checkboxes) {
                    checkbox.IsHitTestVisible = true;
                }
                this.nearFarControlsInitialized = false;

                if (this.itemsControl.Items != null) {
                    this.FarNear1.Visibility = Visibility.Collapsed;
                    this.FarNear2.Visibility = Visibility.Collapsed;

                    Grid parentContainer1 = this.FarNear1.FindNamedParent<Grid>("ExpirationItemGrid");
                    Grid parentContainer2 = this.FarNear2.FindNamedParent<Grid>("ExpirationItemGrid");
                    if (parentContainer1 != null) {
                        parentContainer1.Children.Remove(this.FarNear1);
                    }
                    if (parentContainer2 != null) {
                        parentContainer2.Children.Remove(this.FarNear2);
                    }

                    this.FarNear1.CheckBoxCovered = null;
                    this.FarNear2.CheckBoxCovered = null;
                }
            }
        }

        /// <summary>
        /// Change multi-leg expiration date. Unselects selected date checkbox if multiple of them are selected. Multi-leg option strategy only allows maximum of one selected date at a time, whereas other strategies may allow a few (e.g. 2).
        /// </summary>
        /// <param name="sender">The sender.</param>
        private void ChangeMultiLegExpirationDate(object sender) {
            var expirationDates = this.itemsControl.ItemsSource as IEnumerable<ExpirationData>;
            var expirationDate = (sender as FrameworkElement).DataContext as ExpirationData;

            if (expirationDates == null || expirationDate == null || !expirationDate.IsSelected) {
                return;
            }

            // At most one date stays selected: every other selected item is unselected. Unchecking
            // a date leaves the others untouched because of the IsSelected check above.
            foreach (var exp in expirationDates.Where(exp => exp.IsSelected && exp != expirationDate)) {
                exp.IsSelected = false;
            }
        }

        /// <summary>
        /// Disposes all sub-controls
        /// </summary>
        public void Dispose() {
            // Handlers attached in the constructor are detached and the markers released. After
            // this, the near-far methods must not run.
            this.FarNear1.MouseLeftButtonUp -= this.FarNear_MouseLeftButtonUp;
            this.FarNear2.MouseLeftButtonUp -= this.FarNear_MouseLeftButtonUp;
            this.FarNear1.MouseLeftButtonDown -= this.FarNear_MouseLeftButtonDown;
            this.FarNear2.MouseLeftButtonDown -= this.FarNear_MouseLeftButtonDown;
            this.FarNear1.MouseMove -= this.FarNear_MouseMove;
            this.FarNear2.MouseMove -= this.FarNear_MouseMove;
            this.itemsControl.LayoutUpdated -= this.ItemsControl_LayoutUpdated;
            this.GotFocus -= this.ExpirationDateControl_GotFocus;
            this.FarNear1 = null;
            this.FarNear2 = null;
        }
    }
}
