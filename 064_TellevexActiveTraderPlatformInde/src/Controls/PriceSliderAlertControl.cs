/*
 * Renders one price alert marker on a price slider as a WPF templated control, switching the
 * template's visual states to match the alert's status, trigger direction and mouse hover. Changes
 * to AlertState and PriceTriggerOperator reach SetAlertState and SetPriceTriggerOperatorState
 * through property-changed callbacks. Both setters do nothing until OnApplyTemplate has found the
 * layout root, so OnApplyTemplate calls them again once the parts exist. Mouse handlers on the
 * placed, entry and clustered parts toggle the hover state that shows the extended line, and for
 * placed alerts they also toggle the cancel state. The control's position offset is delegated to
 * PriceSliderPositionManager, which is passed this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// PriceSliderAlertControl.
    /// </summary>
    [TemplatePart(Name = LayoutRootPart, Type = typeof(Grid))]
    [TemplatePart(Name = PlacedAlertPart, Type = typeof(Grid))]
    [TemplatePart(Name = EntryAlertPart, Type = typeof(Border))]
    [TemplatePart(Name = ClusteredAlertPart, Type = typeof(Border))]
    [TemplateVisualState(Name = EntryState, GroupName = AlertStatesGroupName)]
    [TemplateVisualState(Name = PlacedState, GroupName = AlertStatesGroupName)]
    [TemplateVisualState(Name = ClusteredState, GroupName = AlertStatesGroupName)]
    [TemplateVisualState(Name = NormalState, GroupName = CommonStatesGroupName)]
    [TemplateVisualState(Name = MouseOverState, GroupName = CommonStatesGroupName)]
    [TemplateVisualState(Name = RisesAboveState, GroupName = PriceTriggerOperatorStatesGroupName)]
    [TemplateVisualState(Name = FallsBelowState, GroupName = PriceTriggerOperatorStatesGroupName)]
    [TemplateVisualState(Name = ShowCancelState, GroupName = CancelStatesGroupName)]
    [TemplateVisualState(Name = HideCancelState, GroupName = CancelStatesGroupName)]
    public class PriceSliderAlertControl : Control, IPriceSliderPositionControl, IPriceSliderPosition
    {
        /// <summary>
        /// These state and group names must match the ones declared in the control template.
        /// VisualStateManager.GoToState returns false for an unknown name and changes nothing.
        /// </summary>
        private const string AlertStatesGroupName = "AlertStates";
        private const string EntryState = "Entry";
        private const string PlacedState = "Placed";
        private const string ClusteredState = "Clustered";
        private const string CommonStatesGroupName = "CommonStates";
        private const string NormalState = "Normal";
        private const string MouseOverState = "MouseOver";
        private const string PriceTriggerOperatorStatesGroupName = "PriceTriggerOperatorStates";
        private const string RisesAboveState = "RisesAbove";
        private const string FallsBelowState = "FallsBelow";
        private const string CancelStatesGroupName = "CancelStates";
        private const string ShowCancelState = "ShowCancel";
        private const string HideCancelState = "HideCancel";

        /// <summary>
        /// Part names looked up in OnApplyTemplate. A part the template leaves out comes back null,
        /// and its handlers are simply not attached.
        /// </summary>
        private const string LayoutRootPart = "PartLayoutRoot";
        private const string PlacedAlertPart = "PartPlacedAlert";
        private const string EntryAlertPart = "PartEntryAlert";
        private const string ClusteredAlertPart = "PartClusteredAlert";
        /// <summary>
        /// Base Z-order for alerts. SetAlertState gives entry alerts one more (3), so they draw
        /// above placed and clustered alerts at 2.
        /// </summary>
        private const int ZIndex = 2;
        /// <summary>
        /// Last state chosen in each group. The alert default of Placed mirrors the AlertState
        /// property default.
        /// </summary>
        private string _alertVisualState = PlacedState;
        private string _commonVisualState = NormalState;
        private string _cancelVisualState = HideCancelState;
        /// <summary>
        /// Empty means no trigger-operator state has been entered.
        /// </summary>
        private string _alertPriceTriggerOperatorState = string.Empty;
        /// <summary>
        /// Template parts are cached so OnApplyTemplate can detach handlers from the old template's
        /// parts before wiring up the new ones.
        /// </summary>
        private Grid _layoutRoot;
        private Grid _placedAlert;
        private Border _entryAlert;
        private Border _clusteredAlert;

        #region Dependency Properties

        /// <summary>
        /// Defaults to Placed. Every change goes through AlertStatePropertyChanged to refresh the
        /// visual state and Z-index.
        /// </summary>
        public static readonly DependencyProperty AlertStateProperty =
           DependencyProperty.Register("AlertState", typeof(AlertState), typeof(PriceSliderAlertControl), new PropertyMetadata(AlertState.Placed, AlertStatePropertyChanged));

        public AlertState AlertState
        {
            get
            {
                return (AlertState)GetValue(AlertStateProperty);
            }
            set
            {
                SetValue(AlertStateProperty, value);
            }
        }

        /// <summary>
        /// Static callback required by the dependency property system. It only forwards to the
        /// instance, and the instance method ignores the call until a template is applied.
        /// </summary>
        private static void AlertStatePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var priceSliderAlertControl = dependencyObject as PriceSliderAlertControl;
            if (priceSliderAlertControl != null)
            {
                priceSliderAlertControl.SetAlertState();
            }
        }

        /// <summary>
        /// Has no change callback. The value is read only when a clustered alert is hovered.
        /// </summary>
        public static readonly DependencyProperty PriceProperty =
            DependencyProperty.Register("Price", typeof(double), typeof(PriceSliderAlertControl), new PropertyMetadata(0d));

        public double Price
        {
            get
            {
                return (double)GetValue(PriceProperty);
            }
            set
            {
                SetValue(PriceProperty, value);
            }
        }

        /// <summary>
        /// The default None maps to no visual state in SetPriceTriggerOperatorState.
        /// </summary>
        public static readonly DependencyProperty PriceTriggerOperatorProperty =
            DependencyProperty.Register("PriceTriggerOperator", typeof(AlertPriceTriggerOperator), typeof(PriceSliderAlertControl), new PropertyMetadata(AlertPriceTriggerOperator.None, AlertPriceTriggerOperatorPropertyChanged));

        public AlertPriceTriggerOperator PriceTriggerOperator
        {
            get
            {
                return (AlertPriceTriggerOperator)GetValue(PriceTriggerOperatorProperty);
            }
            set
            {
                SetValue(PriceTriggerOperatorProperty, value);
            }
        }

        private static void AlertPriceTriggerOperatorPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var priceSliderAlertControl = dependencyObject as PriceSliderAlertControl;
            if (priceSliderAlertControl != null)
            {
                priceSliderAlertControl.SetPriceTriggerOperatorState();
            }
        }
        
        public static readonly DependencyProperty DisplayTextProperty =
            DependencyProperty.Register("DisplayText", typeof(string), typeof(PriceSliderAlertControl), new PropertyMetadata(string.Empty));

        public string DisplayText
        {
            get
            {
                return (string)GetValue(DisplayTextProperty);
            }
            set
            {
                SetValue(DisplayTextProperty, value);
            }
        }

        public static readonly DependencyProperty ClusterTextProperty =
            DependencyProperty.Register("ClusterText", typeof(string), typeof(PriceSliderAlertControl), new PropertyMetadata(string.Empty));

        public string ClusterText
        {
            get
            {
                return (string)GetValue(ClusterTextProperty);
            }
            set
            {
                SetValue(ClusterTextProperty, value);
            }
        }

        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(PriceSliderAlertControl), new PropertyMetadata(null));

        public ICommand CancelCommand
        {
            get
            {
                return (ICommand)GetValue(CancelCommandProperty);
            }
            set
            {
                SetValue(CancelCommandProperty, value);
            }
        }

        public static readonly DependencyProperty TransformOffsetProperty =
            DependencyProperty.Register("TransformOffset", typeof(double), typeof(PriceSliderAlertControl), new PropertyMetadata(0d));

        /// <summary>
        /// The getter turns a stored NaN into 0, so readers never see NaN. The stored value itself
        /// is left as NaN.
        /// </summary>
        public double TransformOffset
        {
            get
            {
                return double.IsNaN((double)GetValue(TransformOffsetProperty)) ? 0d : (double)GetValue(TransformOffsetProperty);
            }
            set
            {
                SetValue(TransformOffsetProperty, value);
            }
        }

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(PriceSliderAlertControl), new PropertyMetadata(null));

        public string Description
        {
            get
            {
                return (string)GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Plain CLR property rather than a dependency property, so it cannot be a binding target
        /// and raises no change notification.
        /// </summary>
        public TradeArmorPriceTrigger AlertPriceTrigger { get; set; }

        public PriceSliderAlertControl()
        {
            
        }

        /// <summary>
        /// Makes WPF resolve the default style keyed by this type. That style supplies the template
        /// holding the named parts and states.
        /// </summary>
        static PriceSliderAlertControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PriceSliderAlertControl), new FrameworkPropertyMetadata(typeof(PriceSliderAlertControl)));
        }

        /// <summary>
        /// Attached to the control itself in OnApplyTemplate. A click shows the extended line, and
        /// only a MouseLeave on one of the alert parts hides it again.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            ShowExtendedLine();
        }

        /// <summary>
        /// Hovering shows both the line and the cancel state. ShowCancel checks AlertState itself,
        /// so only placed alerts show it.
        /// </summary>
        private void PlacedAlertMouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            ShowExtendedLine();
            ShowCancel();
        }

        private void PlacedAlertMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            HideExtendedLine();
            HideCancel();
        }

        private void EntryAlertMouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            ShowExtendedLine();
        }

        private void EntryAlertMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            HideExtendedLine();
        }

        /// <summary>
        /// When DataContext is a TradeArmorViewModel, hovering also copies this alert's Price into
        /// DetailsControlPrice; otherwise only the line is shown. Leaving the alert does not reset
        /// that value.
        /// </summary>
        private void ClusteredAlertMouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            ShowExtendedLine();
            var vm = DataContext as TradeArmorViewModel;
            if (vm != null)
            {
                vm.DetailsControlPrice = Price;
            }
        }

        private void ClusteredAlertMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            HideExtendedLine();
        }

        /// <summary>
        /// Recomputed on every read by PriceSliderPositionManager, which takes this control as its
        /// IPriceSliderPosition input. Nothing is cached here.
        /// </summary>
        public double PositionIndicatorOffset
        {
            get {
                return PriceSliderPositionManager.CalculatePositionIndicatorOffset(this);
            }
        }

        /// <summary>
        /// Runs each time a template is applied. For each part it first detaches handlers from the
        /// previously cached part, then looks up the new one and attaches handlers only if it
        /// exists.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detaching first keeps a re-applied template from adding a second MouseLeftButtonDown
            // handler, which would make every click run twice.
            if (_layoutRoot != null)
            {
                MouseLeftButtonDown -= OnMouseLeftButtonDown;
            }

            _layoutRoot = GetTemplateChild(LayoutRootPart) as Grid;
            if (_layoutRoot != null)
            {
                MouseLeftButtonDown += OnMouseLeftButtonDown;

                // The state setters return early while _layoutRoot is null. Values set before the
                // template loaded are therefore applied here, and only when the layout root part
                // exists.
                SetAlertState();
                SetPriceTriggerOperatorState();
            }

            // Same detach-then-attach pattern, so repeated template application never stacks
            // MouseEnter or MouseLeave handlers.
            if (_placedAlert != null)
            {
                _placedAlert.MouseEnter -= PlacedAlertMouseEnter;
                _placedAlert.MouseLeave -= PlacedAlertMouseLeave;
            }

            _placedAlert = GetTemplateChild(PlacedAlertPart) as Grid;
            if (_placedAlert != null)
            {
                _placedAlert.MouseEnter += PlacedAlertMouseEnter;
                _placedAlert.MouseLeave += PlacedAlertMouseLeave;
            }

            if (_entryAlert != null)
            {
                _entryAlert.MouseEnter -= EntryAlertMouseEnter;
                _entryAlert.MouseLeave -= EntryAlertMouseLeave;
            }

            _entryAlert = GetTemplateChild(EntryAlertPart) as Border;
            if (_entryAlert != null)
            {
                _entryAlert.MouseEnter += EntryAlertMouseEnter;
                _entryAlert.MouseLeave += EntryAlertMouseLeave;
            }

            if (_clusteredAlert != null)
            {
                _clusteredAlert.MouseEnter -= ClusteredAlertMouseEnter;
                _clusteredAlert.MouseLeave -= ClusteredAlertMouseLeave;
            }

            _clusteredAlert = GetTemplateChild(ClusteredAlertPart) as Border;
            if (_clusteredAlert != null)
            {
                _clusteredAlert.MouseEnter += ClusteredAlertMouseEnter;
                _clusteredAlert.MouseLeave += ClusteredAlertMouseLeave;
            }
        }

        /// <summary>
        /// Maps AlertState to a visual state and Z-index. For example, Entry gives "Entry" with
        /// Z-index 3, Clustered gives "Clustered" with 2, and Placed or any unlisted value gives
        /// "Placed" with 2. The switch is not animated.
        /// </summary>
        private void SetAlertState()
        {
            // Before a template exists there are no states to go to. OnApplyTemplate calls this
            // method again later.
            if (_layoutRoot == null)
            {
                return;
            }

            switch (AlertState)
            {
                case AlertState.Entry:
                    _alertVisualState = EntryState;
                    Panel.SetZIndex(this, ZIndex + 1);
                    break;
                case AlertState.Clustered:
                    _alertVisualState = ClusteredState;
                    Panel.SetZIndex(this, ZIndex);
                    break;
                case AlertState.Placed:
                default:
                    _alertVisualState = PlacedState;
                    Panel.SetZIndex(this, ZIndex);
                    break;
            }

            VisualStateManager.GoToState(this, _alertVisualState, false);
        }
        
        /// <summary>
        /// RisesAbove maps to "RisesAbove" and FallsBelow to "FallsBelow". Any other value,
        /// including the default None, maps to an empty string.
        /// </summary>
        private void SetPriceTriggerOperatorState()
        {
            if (_layoutRoot == null)
            {
                return;
            }
            
            switch (PriceTriggerOperator)
            {
                case AlertPriceTriggerOperator.RisesAbove:
                    _alertPriceTriggerOperatorState = RisesAboveState;
                    break;
                case AlertPriceTriggerOperator.FallsBelow:
                    _alertPriceTriggerOperatorState = FallsBelowState;
                    break;
                default:
                    _alertPriceTriggerOperatorState = string.Empty;
                    break;
            }
            
            // For the empty case no state is entered, so whatever state that group last had stays
            // in effect.
            if (!string.IsNullOrWhiteSpace(_alertPriceTriggerOperatorState))
            {
                VisualStateManager.GoToState(this, _alertPriceTriggerOperatorState, false);
            }
        }
        
        /// <summary>
        /// Only placed alerts use the cancel states. For Entry or Clustered alerts the call is
        /// ignored. The transition is animated.
        /// </summary>
        private void HideCancel()
        {
            if (AlertState != AlertState.Placed)
            {
                return;
            }
            
            _cancelVisualState = HideCancelState;
            VisualStateManager.GoToState(this, _cancelVisualState, true);
        }
        
        private void ShowCancel()
        {
            if (AlertState != AlertState.Placed)
            {
                return;
            }
            
            _cancelVisualState = ShowCancelState;
            VisualStateManager.GoToState(this, _cancelVisualState, true);
        }
        
        /// <summary>
        /// Normal and MouseOver in the CommonStates group hide and show the extended line. Both
        /// transitions are animated, and every alert state uses them.
        /// </summary>
        private void HideExtendedLine()
        {
            _commonVisualState = NormalState;
            VisualStateManager.GoToState(this, _commonVisualState, true);
        }
        
        private void ShowExtendedLine()
        {
            _commonVisualState = MouseOverState;
            VisualStateManager.GoToState(this, _commonVisualState, true);
        }
    }
}
