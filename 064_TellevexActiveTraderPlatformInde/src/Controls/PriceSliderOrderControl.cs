using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
	[TemplatePart(Name = PriceSliderOrderControl.PlacedOrderPart, Type = typeof(Grid))]
	[TemplatePart(Name = PriceSliderOrderControl.EntryOrderPart, Type = typeof(Border))]
	[TemplatePart(Name = PriceSliderOrderControl.PendingOrderPart, Type = typeof(Border))]
	[TemplatePart(Name = PriceSliderOrderControl.ClusteredOrderPart, Type = typeof(Border))]
	[TemplatePart(Name = PriceSliderOrderControl.LayoutRootPart, Type = typeof(Grid))]
	[TemplateVisualState(Name = PriceSliderOrderControl.NormalState, GroupName = PriceSliderOrderControl.CommonStatesGroupName)]
	[TemplateVisualState(Name = PriceSliderOrderControl.MouseOverState, GroupName = PriceSliderOrderControl.CommonStatesGroupName)]
	[TemplateVisualState(Name = PriceSliderOrderControl.EntryState, GroupName = PriceSliderOrderControl.OrderStatesGroupName)]
	[TemplateVisualState(Name = PriceSliderOrderControl.PlacedState, GroupName = PriceSliderOrderControl.OrderStatesGroupName)]
	[TemplateVisualState(Name = PriceSliderOrderControl.PendingState, GroupName = PriceSliderOrderControl.OrderStatesGroupName)]
	[TemplateVisualState(Name = PriceSliderOrderControl.ClusteredState, GroupName = PriceSliderOrderControl.OrderStatesGroupName)]
	[TemplateVisualState(Name = PriceSliderOrderControl.ShowCancelState, GroupName = PriceSliderOrderControl.CancelStatesGroupName)]
	[TemplateVisualState(Name = PriceSliderOrderControl.HideCancelState, GroupName = PriceSliderOrderControl.CancelStatesGroupName)]
	public class PriceSliderOrderControl : System.Windows.Controls.Control, IPriceSliderPositionControl, IPriceSliderPosition
	{
		// These names must match the x:Name values and VisualState names in the control template.
		// A mismatch fails silently, because GetTemplateChild returns null and GoToState returns
		// false.
		const string OrderStatesGroupName = "OrderStates";
		const string EntryState = "Entry";
		const string PlacedState = "Placed";
		const string PendingState = "Pending";
		const string ClusteredState = "Clustered";
		const string CommonStatesGroupName = "CommonStates";
		const string NormalState = "Normal";
		const string MouseOverState = "MouseOver";
		const string CancelStatesGroupName = "CancelStates";
		const string ShowCancelState = "ShowCancel";
		const string HideCancelState = "HideCancel";
		const string LayoutRootPart = "PartLayoutRoot";
		const string PlacedOrderPart = "PartPlacedOrder";
		const string EntryOrderPart = "PartEntryOrder";
		const string PendingOrderPart = "PartPendingOrder";
		const string ClusteredOrderPart = "PartClusteredOrder";

		// These start out matching the defaults: OrderState defaults to Placed, the pointer is
		// outside and the cancel button is hidden.
		string _orderVisualState = PlacedState;
		string _commonVisualState = NormalState;
		string _cancelVisualState = HideCancelState;
		// The shared z-order for every order that is not being entered. Entry orders use 3 so they
		// are drawn above this.
		const int ZIndex = 2;
		Grid _layoutRoot;
        Grid _placedOrder;
		Border _entryOrder;
		Border _pendingOrder;
		Border _clusteredOrder;

		#region Dependency Properties


		/// <summary>
		/// Order State Dependency Property
		/// </summary>
		public static readonly DependencyProperty OrderStateProperty =
            DependencyProperty.Register("OrderState", typeof(OrderState), typeof(PriceSliderOrderControl),
				new PropertyMetadata(OrderState.Placed, OrderStatePropertyChanged));

		/// <summary>
		/// Gets or sets the Order State property.  This dependency property 
		/// indicates the state of the order.
		/// </summary>
		public OrderState OrderState
		{
			get { return (OrderState)GetValue(OrderStateProperty); }
			set { SetValue(OrderStateProperty, value); }
		}

		/// <summary>
		/// OrderStatePropertyChanged
		/// </summary>
		/// <param name="dependencyObject"></param>
		/// <param name="dependencyPropertyChangedEventArgs"></param>
		static void OrderStatePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// The dependency property is registered only for this type, but the cast is still
			// checked before use.
			PriceSliderOrderControl control = dependencyObject as PriceSliderOrderControl;
			if (control != null)
			{
				control.SetOrderState();
			}
		}

		/// <summary>
		/// Price Dependency Property
		/// </summary>
        public static readonly DependencyProperty PriceProperty =
            DependencyProperty.Register("Price", typeof(double), typeof(PriceSliderOrderControl), new PropertyMetadata(0.0));

		/// <summary>
		/// Gets or sets the Price property.  This dependency property 
		/// indicates the price of the trade.
		/// </summary>
        public double Price
		{
			get { return (double)GetValue(PriceProperty); }
			set { SetValue(PriceProperty, value); }
		}

		/// <summary>
		/// TradeAction Dependency Property
		/// </summary>
        public static readonly DependencyProperty TradeActionProperty =
			DependencyProperty.Register("TradeAction", typeof(string), typeof(PriceSliderOrderControl), new PropertyMetadata(string.Empty));

		/// <summary>
		/// Gets or sets the TradeAction property.  This dependency property 
		/// indicates the action of the trade, BUY or SELL.
		/// </summary>
		public string TradeAction
		{
			get { return (string)GetValue(TradeActionProperty); }
			set { SetValue(TradeActionProperty, value); }
		}

		/// <summary>
		/// DisplayText Dependency Property
		/// </summary>
        public static readonly DependencyProperty DisplayTextProperty =
			DependencyProperty.Register("DisplayText", typeof(string), typeof(PriceSliderOrderControl), new PropertyMetadata(string.Empty));

		/// <summary>
		/// Gets or sets the DisplayText property.  This dependency property 
		/// indicates the display text of the trade.
		/// </summary>
		public string DisplayText
		{
			get { return (string)GetValue(DisplayTextProperty); }
			set { SetValue(DisplayTextProperty, value); }
		}

		/// <summary>
		/// ClusterText Dependency Property
		/// </summary>
		public static readonly DependencyProperty ClusterTextProperty =
			DependencyProperty.Register("ClusterText", typeof(string), typeof(PriceSliderOrderControl), new PropertyMetadata(string.Empty));

		/// <summary>
		/// Gets or sets the ClusterText property.  This dependency property 
		/// indicates the cluster text of the trade.
		/// </summary>
		public string ClusterText
		{
			get { return (string)GetValue(ClusterTextProperty); }
			set { SetValue(ClusterTextProperty, value); }
		}

		/// <summary>
		/// CanReplace Dependency Property
		/// </summary>
		public static readonly DependencyProperty CanReplaceProperty =
			DependencyProperty.Register("CanReplace", typeof(bool), typeof(PriceSliderOrderControl), new PropertyMetadata(false));

		/// <summary>
		/// Gets or sets the CanReplace property.  This dependency property 
		/// indicates whether the associated trade can be replaced.
		/// </summary>
		public bool CanReplace
		{
			get { return (bool)GetValue(CanReplaceProperty); }
			set { SetValue(CanReplaceProperty, value); }
		}

		/// <summary>
		/// Cancel Command Dependency Property
		/// </summary>
		public static readonly DependencyProperty CancelCommandProperty =
			DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(PriceSliderOrderControl), new PropertyMetadata(null));
		
		/// <summary>
		/// Gets or sets the CancelCommand property.  This dependency property 
		/// indicates the command to use when the cancel button is clicked.
		/// </summary>
		public ICommand CancelCommand
		{
			get { return (ICommand)GetValue(CancelCommandProperty); }
			set { SetValue(CancelCommandProperty, value); }
		}

		/// <summary>
		/// CanCancel Dependency Property
		/// </summary>
		public static readonly DependencyProperty CanCancelProperty =
			DependencyProperty.Register("CanCancel", typeof(bool), typeof(PriceSliderOrderControl), new PropertyMetadata(false));

		/// <summary>
		/// Gets or sets the CanCancel property.  This dependency property 
		/// indicates whether the associated trade can be canceled.
		/// </summary>
		public bool CanCancel
		{
			get { return (bool)GetValue(CanCancelProperty); }
			set { SetValue(CanCancelProperty, value); }
		}

		/// <summary>
		/// IncrementDecrementCommand Dependency Property
		/// </summary>
		public static readonly DependencyProperty IncrementDecrementCommandProperty =
			DependencyProperty.Register("IncrementDecrementCommand", typeof(ICommand), typeof(PriceSliderOrderControl), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the IncrementDecrementCommand property.  This dependency property 
		/// indicates the command to use when the increment/decrement button is clicked.
		/// </summary>
		public ICommand IncrementDecrementCommand
		{
			get { return (ICommand)GetValue(IncrementDecrementCommandProperty); }
			set { SetValue(IncrementDecrementCommandProperty, value); }
		}

		/// <summary>
		/// CanIncrementDecrement Dependency Property
		/// </summary>
		public static readonly DependencyProperty CanIncrementDecrementProperty =
			DependencyProperty.Register("CanIncrementDecrement", typeof(bool), typeof(PriceSliderOrderControl), new PropertyMetadata(false));

		/// <summary>
		/// Gets or sets the CanIncrementDecrement property.  This dependency property 
		/// indicates whether the associated trade can be incremented or decremented.
		/// </summary>
		public bool CanIncrementDecrement
		{
			get { return (bool)GetValue(CanIncrementDecrementProperty); }
			set { SetValue(CanIncrementDecrementProperty, value); }
		}

		/// <summary>
		/// OrderDescription Dependency Property
		/// </summary>
		public static readonly DependencyProperty OrderDescriptionProperty =
			DependencyProperty.Register("OrderDescription", typeof(string), typeof(PriceSliderOrderControl), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the OrderDescription property.  This dependency property 
		/// indicates the associated trade description.
		/// </summary>
		public string OrderDescription
		{
			get { return (string)GetValue(OrderDescriptionProperty); }
			set { SetValue(OrderDescriptionProperty, value); }
		}

		/// <summary>
		/// TransformOffset Dependency Property
		/// </summary>
		public static readonly DependencyProperty TransformOffsetProperty =
			DependencyProperty.Register("TransformOffset", typeof(double), typeof(PriceSliderOrderControl), new PropertyMetadata((double)0));

		/// <summary>
		/// Gets or sets the TransformOffset property.  This dependency property 
		/// indicates the pixel distance to offset from the top of the container.
		/// </summary>
		public double TransformOffset
		{
			get 
            {
                // A NaN offset is read as 0, so callers always get a number. For example, NaN
                // gives 0 and 12.5 gives 12.5. The stored value itself is not changed.
                if (Double.IsNaN((double)GetValue(TransformOffsetProperty)))
                    return 0;
                return (double)GetValue(TransformOffsetProperty); 
            }
			set { SetValue(TransformOffsetProperty, value); }
		}

		#endregion

		/// <summary>
		/// Trade Armor Order Base
		/// </summary>
		public TradeArmorOrderBase Order { get; set; }

		/// <summary>
		/// Indicates the OFFSET for the position indicator.
		/// </summary>
		public double PositionIndicatorOffset
		{
			get
			{
				// Recomputed on every read; the result is not cached here.
				return PriceSliderPositionManager.CalculatePositionIndicatorOffset(this);
			}
		}

        /// <summary>
        /// static constructor.
        /// </summary>
        static PriceSliderOrderControl()
        {
            // Points the default style key at this type, so WPF looks up the theme style and
            // template defined for PriceSliderOrderControl. Without it the named parts would never
            // be found.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PriceSliderOrderControl), new FrameworkPropertyMetadata(typeof(PriceSliderOrderControl)));
        }
		/// <summary>
		/// OnMouseLeftButtonDown
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="mouseButtonEventArgs"></param>
		void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
		{
			// Pressing the button shows the extended line without a matching hide on release. The
			// line stays until a part's MouseLeave returns the control to Normal.
			ShowExtendedLine();
		}

		/// <summary>
		/// PlacedOrderMouseEnter
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="mouseEventArgs"></param>
		void PlacedOrderMouseEnter(object sender, MouseEventArgs mouseEventArgs)
		{
			// Extended line and cancel button belong to separate state groups, so showing one
			// never resets the other.
			ShowExtendedLine();
			ShowCancel();
		}

		/// <summary>
		/// PlacedOrderMouseLeave
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="mouseEventArgs"></param>
		void PlacedOrderMouseLeave(object sender, MouseEventArgs mouseEventArgs)
		{
			HideExtendedLine();
			HideCancel();
		}

		/// <summary>
		/// EntryOrderMouseEnter
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="mouseEventArgs"></param>
		void EntryOrderMouseEnter(object sender, MouseEventArgs mouseEventArgs)
		{
			ShowExtendedLine();
		}

		/// <summary>
		/// EntryOrderMouseLeave
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="mouseEventArgs"></param>
		void EntryOrderMouseLeave(object sender, MouseEventArgs mouseEventArgs)
		{
			HideExtendedLine();
		}

		/// <summary>
		/// PendingOrderMouseEnter
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="mouseEventArgs"></param>
		void PendingOrderMouseEnter(object sender, MouseEventArgs mouseEventArgs)
		{
			ShowExtendedLine();
		}

		/// <summary>
		/// PendingOrderMouseLeave
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="mouseEventArgs"></param>
		void PendingOrderMouseLeave(object sender, MouseEventArgs mouseEventArgs)
		{
			HideExtendedLine();
		}

		/// <summary>
		/// ClusteredOrderMouseEnter
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="mouseEventArgs"></param>
		void ClusteredOrderMouseEnter(object sender, MouseEventArgs mouseEventArgs)
		{
			ShowExtendedLine();
			// The details view receives the price only when the DataContext is a
			// TradeArmorViewModel; otherwise hovering just shows the line. The value stays set
			// after the pointer leaves, because ClusteredOrderMouseLeave only hides the line.
			var vm = DataContext as TradeArmorViewModel;
			if (vm != null)
			{
				vm.DetailsControlPrice = Price;
			}
		}

		/// <summary>
		/// ClusteredOrderMouseLeave
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="mouseEventArgs"></param>
		void ClusteredOrderMouseLeave(object sender, MouseEventArgs mouseEventArgs)
		{
			HideExtendedLine();
		}

		/// <summary>
		/// OnApplyTemplate
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The template can be applied more than once, so the handlers wired to the previous
			// parts are removed first; otherwise each hover or click would run its handler once
			// for every application. The control's own MouseLeftButtonDown is hooked only when a
			// layout root was found, so the same check guards the unhook.
			if (_layoutRoot != null)
			{
				MouseLeftButtonDown -= OnMouseLeftButtonDown;
			}

			// Parts are fetched with "as", so a missing or differently typed part leaves the field
			// null. The control does not throw; that part simply gets no hover behaviour.
			_layoutRoot = GetTemplateChild(LayoutRootPart) as Grid;
			if (_layoutRoot != null)
			{
				MouseLeftButtonDown += OnMouseLeftButtonDown;
				// OrderState may already have been set before the template existed, and
				// SetOrderState returns early without a layout root. Calling it here applies the
				// stored state as soon as the parts are present.
				SetOrderState();
			}

            if (_placedOrder != null)
            {
                _placedOrder.MouseEnter -= PlacedOrderMouseEnter;
                _placedOrder.MouseLeave -= PlacedOrderMouseLeave;
            }

            _placedOrder = GetTemplateChild(PlacedOrderPart) as Grid;
            if (_placedOrder != null)
            {
                _placedOrder.MouseEnter += PlacedOrderMouseEnter;
                _placedOrder.MouseLeave += PlacedOrderMouseLeave;
            }

			if (_entryOrder != null)
			{
				_entryOrder.MouseEnter -= EntryOrderMouseEnter;
				_entryOrder.MouseLeave -= EntryOrderMouseLeave;
			}

			_entryOrder = GetTemplateChild(EntryOrderPart) as Border;
			if (_entryOrder != null)
			{
				_entryOrder.MouseEnter += EntryOrderMouseEnter;
				_entryOrder.MouseLeave += EntryOrderMouseLeave;
			}

			if (_pendingOrder != null)
			{
				_pendingOrder.MouseEnter -= PendingOrderMouseEnter;
				_pendingOrder.MouseLeave -= PendingOrderMouseLeave;
			}

			_pendingOrder = GetTemplateChild(PendingOrderPart) as Border;
			if (_pendingOrder != null)
			{
				_pendingOrder.MouseEnter += PendingOrderMouseEnter;
				_pendingOrder.MouseLeave += PendingOrderMouseLeave;
			}

			if (_clusteredOrder != null)
			{
				_clusteredOrder.MouseEnter -= ClusteredOrderMouseEnter;
				_clusteredOrder.MouseLeave -= ClusteredOrderMouseLeave;
			}

			_clusteredOrder = GetTemplateChild(ClusteredOrderPart) as Border;
			if (_clusteredOrder != null)
			{
				_clusteredOrder.MouseEnter += ClusteredOrderMouseEnter;
				_clusteredOrder.MouseLeave += ClusteredOrderMouseLeave;
			}
		}

		/// <summary>
		/// SetOrderState
		/// </summary>
		void SetOrderState()
		{
			if (_layoutRoot == null)
			{
				return;
			}

			switch (OrderState)
			{
				case OrderState.Entry:
					_orderVisualState = EntryState;
					// Orders being entered are drawn above the placed, pending and clustered
					// orders, which all share ZIndex 2. This only takes effect when the parent is
					// a Panel.
					Panel.SetZIndex(this, 3);
					break;
				case OrderState.Pending:
					_orderVisualState = PendingState;
					Panel.SetZIndex(this, ZIndex);
					break;
				case OrderState.Clustered:
					_orderVisualState = ClusteredState;
					Panel.SetZIndex(this, ZIndex);
					break;
				// Placed, and any other OrderState value, falls back to the Placed visual state.
				default:
					_orderVisualState = PlacedState;
					Panel.SetZIndex(this, ZIndex);
					break;
			}

			// Jumps to the state without transitions, both when the template first loads and on
			// later OrderState changes. The hover and cancel states animate instead.
			VisualStateManager.GoToState(this, _orderVisualState, false);
		}

		/// <summary>
		/// HideCancel
		/// </summary>
		void HideCancel()
		{
			// The cancel button belongs only to placed orders. In every other state the
			// CancelStates group is left as it was.
			if (OrderState != OrderState.Placed)
			{
				return;
			}

			_cancelVisualState = HideCancelState;
			VisualStateManager.GoToState(this, _cancelVisualState, true);
		}

		/// <summary>
		/// ShowCancel
		/// </summary>
		void ShowCancel()
		{
			if (OrderState != OrderState.Placed)
			{
				return;
			}

			_cancelVisualState = ShowCancelState;
			VisualStateManager.GoToState(this, _cancelVisualState, true);
		}

		/// <summary>
		/// HideExtendedLine
		/// </summary>
		void HideExtendedLine()
		{
			// Changes only the CommonStates group; the order and cancel states are left unchanged.
			_commonVisualState = NormalState;
			VisualStateManager.GoToState(this, _commonVisualState, true);
		}

		/// <summary>
		/// ShowExtendedLine
		/// </summary>
		void ShowExtendedLine()
		{
			_commonVisualState = MouseOverState;
			VisualStateManager.GoToState(this, _commonVisualState, true);
		}
	}
}
