/*
 * Shows a summary line and an out-of-range visual state for a price slider's items that are out of
 * range. The OutOfRangeState dependency property drives a visual state switch through
 * SetOutOfRangeState, which acts only once OnApplyTemplate has found the LayoutRoot grid. The
 * ItemsOutOfRange collection is watched for changes. Replacing it, or an Add, Remove, Replace or
 * Reset event on it, rebuilds SummaryText by counting the orders and price triggers it holds.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Interfaces;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
	/// <summary>
	/// The template is expected to supply a Grid named LayoutRoot; without it no out-of-range
	/// visual state is applied, because SetOutOfRangeState returns early while the grid reference
	/// is null.
	/// </summary>
	[TemplatePart(Name = LayoutRoot, Type = typeof(Grid))]
	[TemplateVisualState(GroupName = CommonStatesGroupName, Name = NormalState)]
	[TemplateVisualState(GroupName = CommonStatesGroupName, Name = MouseOverState)]
	[TemplateVisualState(GroupName = OutOfRangeStatesGroupName, Name = GreaterThanTopPriceState)]
	[TemplateVisualState(GroupName = OutOfRangeStatesGroupName, Name = LessThanBottomPriceState)]
	public class PriceSliderOutOfRangeControl : Control
	{
		/// <summary>
		/// Name of the out-of-range visual state last chosen by SetOutOfRangeState; it stays empty
		/// until OutOfRangeState is first set to GreaterThanTopPrice or LessThanBottomPrice, and
		/// GoToState is skipped while it is empty.
		/// </summary>
		string _visualState = string.Empty;

		#region Member Variables

		/// <summary>
		/// These group and state names must match the VisualStateGroup and VisualState names in the
		/// control's template, because GoToState looks states up by string.
		/// </summary>
		private const string OutOfRangeStatesGroupName = "OutOfRangeStates";
		private const string GreaterThanTopPriceState = "GreaterThanTopPrice";
		private const string LessThanBottomPriceState = "LessThanBottomPrice";

		private const string CommonStatesGroupName = "CommonStates";
		private const string NormalState = "Normal";
		private const string MouseOverState = "MouseOver";

		//The layout root provides fundamental layout behavior for controls
		private const string LayoutRoot = "LayoutRoot";

		#endregion

		#region Templated Parts

		//The grid
		Grid _layoutRoot;

		#endregion

		#region Dependency Properties

		//Public property for OutOfRangeState, OutOfRangeStateProperty
		//Allowed by MVVM
		public static readonly DependencyProperty OutOfRangeStateProperty = DependencyProperty.Register(
				"OutOfRangeState",
				typeof(OutOfRangeState),
				typeof(PriceSliderOutOfRangeControl),
				new PropertyMetadata(OutOfRangeState.None, OutOfRangeStatePropertyChanged));

		/// <summary>
		/// None, GreaterThanTopPrice, LessThanBottomPrice
		/// </summary>
		public OutOfRangeState OutOfRangeState
		{
			get { return (OutOfRangeState)GetValue(OutOfRangeStateProperty); }
			set { SetValue(OutOfRangeStateProperty, value); }
		}

		//Called when the OutOfRangeState changes
		private static void OutOfRangeStatePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			var priceSlider = dependencyObject as PriceSliderOutOfRangeControl;

			if (priceSlider != null)
			{
				// Before the template is applied this call returns at once; OnApplyTemplate calls
				// it again, so a state set earlier is still shown.
				priceSlider.SetOutOfRangeState();
			}
		}

		//Public property for SummaryText, SummaryTextProperty
		//Allowed by MVVM
		public static readonly DependencyProperty SummaryTextProperty = DependencyProperty.Register(
				"SummaryText",
				typeof(string),
				typeof(PriceSliderOutOfRangeControl),
				new PropertyMetadata(string.Empty));

		/// <summary>
		/// The SummaryText to show
		/// </summary>
		public string SummaryText
		{
			get { return (string)GetValue(SummaryTextProperty); }
			set { SetValue(SummaryTextProperty, value); }
		}

		//Public property for ItemsOutOfRange, ItemsOutOfRangeProperty
		//Allowed by MVVM
		public static readonly DependencyProperty ItemsOutOfRangeProperty = DependencyProperty.Register(
				"ItemsOutOfRange",
				typeof(ObservableCollection<IPriceSliderItem>),
				typeof(PriceSliderOutOfRangeControl),
				new PropertyMetadata(null, ItemsOutOfRangeChanged));

		/// <summary>
		/// The items out of range
		/// </summary>
		public ObservableCollection<IPriceSliderItem> ItemsOutOfRange
		{
			get { return (ObservableCollection<IPriceSliderItem>)GetValue(ItemsOutOfRangeProperty); }
			set { SetValue(ItemsOutOfRangeProperty, value); }
		}

		//Called when the ItemsOutOfRange changes
		private static void ItemsOutOfRangeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			var priceSlider = dependencyObject as PriceSliderOutOfRangeControl;

			if (priceSlider != null)
			{
				// The handler moves from the old collection to the new one, so a replaced
				// collection no longer refreshes this control's summary, and the summary is
				// rebuilt right away for the new contents.
				if (dependencyPropertyChangedEventArgs.OldValue != null)
				{
					// The property type is ObservableCollection, which implements
					// INotifyCollectionChanged, so this cast succeeds for any non-null value.
					var items = (System.Collections.Specialized.INotifyCollectionChanged)dependencyPropertyChangedEventArgs.OldValue;
					items.CollectionChanged -= priceSlider.ItemsOutOfRangeCollectionChanged;
				}

				if (dependencyPropertyChangedEventArgs.NewValue != null)
				{
					var items = (System.Collections.Specialized.INotifyCollectionChanged)dependencyPropertyChangedEventArgs.NewValue;
					items.CollectionChanged += priceSlider.ItemsOutOfRangeCollectionChanged;
				}

				priceSlider.UpdateSummaryText();
			}
		}

		#endregion

		#region Constructor

		static PriceSliderOutOfRangeControl()
		{
			//Required to allow rendering of themes.xaml
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PriceSliderOutOfRangeControl), new FrameworkPropertyMetadata(typeof(PriceSliderOutOfRangeControl)));
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Add, Remove, Replace and Reset refresh the summary. Move leaves SummaryText as it
		/// was.
		/// </summary>
		private void ItemsOutOfRangeCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			switch (notifyCollectionChangedEventArgs.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					{
						UpdateSummaryText();
						break;
					}

				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					{
						UpdateSummaryText();
						break;
					}
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Called when the template has been applied to this control
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// GetTemplateChild gives null when the template has no element of that name, and the
			// as cast gives null when it is not a Grid; either way later state changes are
			// ignored.
			_layoutRoot = GetTemplateChild(LayoutRoot) as Grid;

			if (_layoutRoot != null)
			{
				SetOutOfRangeState();
			}

			//Add a listener in case the observable collection is set
			if (ItemsOutOfRange != null)
			{
				// Removing before adding leaves the handler attached once when the
				// property-changed callback has already attached it to this same collection.
				ItemsOutOfRange.CollectionChanged -= ItemsOutOfRangeCollectionChanged;
				ItemsOutOfRange.CollectionChanged += ItemsOutOfRangeCollectionChanged;
			}

			//Add an empty observable collection if one is not set
			if (ItemsOutOfRange == null)
			{
				// Assigning the property also runs ItemsOutOfRangeChanged, which sets SummaryText
				// to empty because the new collection has no items.
				ItemsOutOfRange = new ObservableCollection<IPriceSliderItem>();
				ItemsOutOfRange.CollectionChanged += ItemsOutOfRangeCollectionChanged;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Sets the visual state based on the OutOfRangeState
		/// </summary>
		private void SetOutOfRangeState()
		{
			if (_layoutRoot == null)
			{
				return;
			}

			switch (OutOfRangeState)
			{
				case OutOfRangeState.GreaterThanTopPrice:
					{
						_visualState = GreaterThanTopPriceState;
						break;
					}

				case OutOfRangeState.LessThanBottomPrice:
					{
						_visualState = LessThanBottomPriceState;
						break;
					}
			}

			if (!string.IsNullOrEmpty(_visualState))
			{
				// With useTransitions set to true, any transitions the template defines between
				// these states are played rather than jumping straight to the new state.
				VisualStateManager.GoToState(this, _visualState, true);
			}
		}

		private void UpdateSummaryText()
		{
			// A null collection leaves SummaryText as it was.
			if (ItemsOutOfRange == null)
			{
				return;
			}

			var count = ItemsOutOfRange.Count;

			if (count > 0)
			{
				//Get the number of orders out of range.
				var orders = (from item in ItemsOutOfRange where item is TradeArmorOrderBase select item as TradeArmorOrderBase).Count();
				string summaryTextTrade;

				//Pluralize
				if (orders > 1)
				{
					summaryTextTrade = string.Format("{0} Trades", orders);
				}
				else if (orders == 1)
				{
					summaryTextTrade = string.Format("{0} Trade", orders);
				}
				else
				{
					summaryTextTrade = string.Empty;
				}

				//Get the number of price triggers out of range.
				var priceTriggers = (from item in ItemsOutOfRange where item is TradeArmorPriceTrigger select item as TradeArmorPriceTrigger).Count();
				string summaryTextAlert;

				//Pluralize
				if (priceTriggers > 1)
				{
					summaryTextAlert = string.Format("{0} Alerts", priceTriggers);
				}
				else if (priceTriggers == 1)
				{
					summaryTextAlert = string.Format("{0} Alert", priceTriggers);
				}
				else
				{
					summaryTextAlert = string.Empty;
				}

				//We only need to show one if the other is empty
				if (!string.IsNullOrWhiteSpace(summaryTextTrade) && !string.IsNullOrWhiteSpace(summaryTextAlert))
				{
					SummaryText = string.Format("{0}, {1}", summaryTextTrade, summaryTextAlert);
				}
				else if (!string.IsNullOrWhiteSpace(summaryTextTrade))
				{
					SummaryText = summaryTextTrade;
				}
				else if (!string.IsNullOrWhiteSpace(summaryTextAlert))
				{
					SummaryText = summaryTextAlert;
				}
			}
			else
			{
				// An empty collection clears the summary.
				SummaryText = string.Empty;
			}
		}

		#endregion
	}
}
