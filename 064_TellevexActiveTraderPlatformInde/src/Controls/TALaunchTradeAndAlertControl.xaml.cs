/*
 * A hover-driven launcher placed on a Canvas that switches between visual states as the pointer
 * moves. Hovering either anchor element opens it, expanding above or below depending on where it
 * sits within the parent panel's height. Leaving the control, releasing the left button over it,
 * or leaving its expanded part moves it to HoverOffExpanded. LaunchControlState records the
 * current state, so repeated events don't restart transitions. The Price dependency property is
 * mirrored into LocalPrice with change notification, and PositionIndicatorOffset is computed by
 * PriceSliderPositionManager from this control.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

    /// <summary>
    /// AnchorPoint stuff and Slider integration
    /// </summary>
    public partial class TALaunchTradeAndAlertControl : UserControl, IPriceSliderPosition, INotifyPropertyChanged
    {

        public TALaunchTradeAndAlertControl()
        {
            InitializeComponent();
            // The anchor and expanded-part handlers are attached on Loaded and detached on
            // Unloaded, so each load attaches them once.
            Loaded += TALaunchTradeAndAlertControlLoaded;
            Unloaded += TALaunchTradeAndAlertControlUnloaded;
            // These two subscriptions are never removed, and both lead to the HoverOffExpanded
            // state.
            MouseLeave += OffExpanded;
            MouseLeftButtonUp += OffExpanded;
        }

        /// <summary>
        /// Skips InitializeComponent and all event wiring, so named parts such as PointerDefault
        /// are not assigned for this instance.
        /// </summary>
        public TALaunchTradeAndAlertControl(bool unitTest)
        {
        }


        #region PropertyChanged
        /// <summary>
        /// Fired when notified that value changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="propertyChangedEventArgs"></param>
        public void OnPropertyChanged(PropertyChangedEventArgs propertyChangedEventArgs)
        {
            //raise the event
            if (PropertyChanged != null)
            {
                PropertyChanged(this, propertyChangedEventArgs);
            }
        }
        #endregion

        /// <summary>
        /// Price Property
        /// </summary>
        public static readonly DependencyProperty PriceProperty =
            DependencyProperty.Register("Price", typeof(double), typeof(TALaunchTradeAndAlertControl),
                new PropertyMetadata(0.00, OnPricePropertyPropertyChanged));

        /// <summary>
        /// Gets or sets the Price property.
        /// </summary>
        public double Price
        {
            // Defaults to 0, and each change is forwarded to LocalPrice by
            // OnPricePropertyPropertyChanged.
            get { return (double)GetValue(PriceProperty); }
            set { SetValue(PriceProperty, value); }
        }

        /// <summary>
        /// Get/Set the panel height that contains the Anchor Points
        /// </summary>
        public static readonly DependencyProperty ParentPanelHeightProperty =
            DependencyProperty.Register("ParentPanelHeight", typeof(double), typeof(TALaunchTradeAndAlertControl), new PropertyMetadata(351d));

        /// <summary>
        /// Gets or sets the height of the panel that contains the Anchor Points.
        /// </summary>
        public double ParentPanelHeight
        {
            // Defaults to 351 when never set. OnAnchor compares the Canvas top against it to pick
            // the opening direction.
            get { return (double)GetValue(ParentPanelHeightProperty); }
            set { SetValue(ParentPanelHeightProperty, value); }
        }

        /// <summary>
        /// The hover states of the launch control.
        /// </summary>
        public enum LaunchState
        {
            /// <summary>
            ///The Anchor point that's spawning the control
            /// </summary>
            [Description("HoverOnAnchor")]
            HoverOnAnchor,

            /// <summary>
            /// The Control being shown
            /// </summary>
            [Description("HoverOffExpanded")]
            HoverOffExpanded,

            /// <summary>
            /// The Default off State
            /// </summary>
            [Description("HoverOffState")]
            HoverOffState
        }

        #region Events

        private void TALaunchTradeAndAlertControlLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            PointerDefault.MouseEnter += OnAnchor;
            PlusDefault.MouseEnter += OnAnchor;
            Expanded.MouseLeave += OffExpanded;

        }

        private void TALaunchTradeAndAlertControlUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            PointerDefault.MouseEnter -= OnAnchor;
            PlusDefault.MouseEnter -= OnAnchor;
            Expanded.MouseLeave -= OffExpanded;
        }

        /// <summary>
        /// Example: with ActualHeight 40 and a PointerDefault height of 20, the offset is
        /// (40-20)/2+20 = 30. With ParentPanelHeight 351, a Canvas top below 321 picks
        /// "HoverOnAnchorBelow" and any other value picks "HoverOnAnchorAbove".
        /// </summary>
        private void OnAnchor(object sender, MouseEventArgs mouseEventArgs)
        {
            if (LaunchControlState != LaunchState.HoverOnAnchor)
            {
                var offset = ((ActualHeight-PointerDefault.ActualHeight)/2) + PointerDefault.ActualHeight;
                // Canvas.GetTop returns NaN when Top was never set, and NaN compares false, so
                // that case picks the "Above" state.
                var top = Canvas.GetTop(this);
                const bool useTransitions = true;

                LaunchControlState = LaunchState.HoverOnAnchor;
                string anchorAboveBelowState = (top < (ParentPanelHeight - offset))? "HoverOnAnchorBelow": "HoverOnAnchorAbove";
                // GoToState returns false rather than throwing when the template defines no state
                // with that name.
                VisualStateManager.GoToState(this, anchorAboveBelowState, useTransitions);

               
            }
        }

        /// <summary>
        /// Shared by three events. Only the first of them moves the state; the others do nothing
        /// until OnAnchor changes the state again. The handlers here never return to HoverOffState.
        /// </summary>
        private void OffExpanded(object sender, MouseEventArgs mouseEventArgs)
        {
            if (LaunchControlState != LaunchState.HoverOffExpanded)
            {
                LaunchControlState = LaunchState.HoverOffExpanded;
                const bool useTransitions = true;
                VisualStateManager.GoToState(this, "HoverOffExpanded", useTransitions);
            }
        }

        #endregion

        private double _localPrice;

        /// <summary>
        /// Starting in HoverOffState lets the first anchor hover and the first leave both pass
        /// their guards.
        /// </summary>
        private LaunchState _launchControlState = LaunchState.HoverOffState;

        #region Slider Integration


        private static void OnPricePropertyPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var newValue = (double)dependencyPropertyChangedEventArgs.NewValue;
            var button = dependencyObject as TALaunchTradeAndAlertControl;
            if (button != null)
            {
                // Copying the value into LocalPrice lets bindings that listen through
                // INotifyPropertyChanged follow the dependency property.
                button.LocalPrice = newValue;
            }
        }

        public double LocalPrice
        {
            get
            {
                return _localPrice;
            }
            set
            {
                _localPrice = value;
                // Notifies on each set, even when the value is unchanged.
                OnPropertyChanged(new PropertyChangedEventArgs("LocalPrice"));
            }
        }

        public LaunchState LaunchControlState
        {
            get
            {
                return _launchControlState;
            }
            set
            {
                _launchControlState = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LaunchControlState"));
            }
        }

        public double PositionIndicatorOffset
        {
            // Recomputed on every read, and no change notification is raised for it.
            get { return PriceSliderPositionManager.CalculatePositionIndicatorOffset(this); }
        }
        #endregion
    }
}
