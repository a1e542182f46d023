/*
 * Draws a vertical price scale on a canvas, with MaxPrice at the top edge and MinPrice at the
 * bottom, and places a last-quote marker and two draggable target-price markers on it by turning
 * prices into y positions. Any change to a price, to the range or to an element's size reaches the
 * Set...Position methods through dependency-property callbacks or SizeChanged handlers. Those
 * methods move the marker, then recompute the probability labels' visibility, tooltips and
 * positions and the markers' proximity states from the markers' current Canvas.Top values.
 * Dragging works the other way: the mouse handlers clamp the pointer y, move the marker directly,
 * turn y back into a price and write it to TargetPrice1 or TargetPrice2. A per-marker dragging
 * flag is set first so the property callback does not move the marker again, and the
 * OnTargetPriceChanged command runs during drag moves and on release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;

namespace Tellevex.OptionsCalculator.UI.Controls
{
	public partial class TargetPriceIndicators : UserControl
	{
		/// <summary>
		/// Price shown at the canvas top edge. Like every Double property here, it defaults to 0
		/// until set.
		/// </summary>
		public static readonly DependencyProperty MaxPriceProperty = DependencyProperty.Register(
			"MaxPrice",
			typeof(Double),
			typeof(TargetPriceIndicators),
			new PropertyMetadata(OnMaxPricePropertyChanged));

		public Double MaxPrice
		{
			get { return (Double)GetValue(MaxPriceProperty); }
			set { SetValue(MaxPriceProperty, value); }
		}

		/// <summary>
		/// Both range bounds feed every price-to-y conversion, so a change to either one
		/// repositions all markers. WPF calls this only when the stored value actually changes.
		/// </summary>
		static private void OnMaxPricePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var targetPriceIndicators = (TargetPriceIndicators)d;
			targetPriceIndicators.RepositionIndicators();
		}

		/// <summary>
		/// Price shown at the canvas bottom edge. When it equals MaxPrice, GetYPositonForPrice
		/// returns 0 for every price.
		/// </summary>
		public static readonly DependencyProperty MinPriceProperty = DependencyProperty.Register(
			"MinPrice",
			typeof(Double),
			typeof(TargetPriceIndicators),
			new PropertyMetadata(OnMinPricePropertyChanged));

		public Double MinPrice
		{
			get { return (Double)GetValue(MinPriceProperty); }
			set { SetValue(MinPriceProperty, value); }
		}

		static private void OnMinPricePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var targetPriceIndicators = (TargetPriceIndicators)d;
			targetPriceIndicators.RepositionIndicators();
		}

		/// <summary>
		/// The last-quote marker is only positioned. It plays no part in the probability labels or
		/// proximity states, and its change callback moves only that marker.
		/// </summary>
		public static readonly DependencyProperty LastQuotePriceProperty = DependencyProperty.Register(
			"LastQuotePrice",
			typeof(Double),
			typeof(TargetPriceIndicators),
			new PropertyMetadata(OnLastQuotePriceChanged));

		public Double LastQuotePrice
		{
			get { return (Double)GetValue(LastQuotePriceProperty); }
			set { SetValue(LastQuotePriceProperty, value); }
		}

		static private void OnLastQuotePriceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var targetPriceIndicators = (TargetPriceIndicators)d;
			targetPriceIndicators.SetLastQuotePricePosition((Double)e.NewValue);
		}

		/// <summary>
		/// Written both by bindings and by dragging marker 1. Each change re-places the marker
		/// unless it is being dragged, then refreshes the labels and proximity states.
		/// </summary>
		public static readonly DependencyProperty TargetPrice1Property = DependencyProperty.Register(
			"TargetPrice1",
			typeof(Double),
			typeof(TargetPriceIndicators),
			new PropertyMetadata(OnTargetPrice1PropertyChanged));

		public Double TargetPrice1
		{
			get { return (Double)GetValue(TargetPrice1Property); }
			set { SetValue(TargetPrice1Property, value); }
		}

		static private void OnTargetPrice1PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var targetPriceIndicators = (TargetPriceIndicators)d;
			targetPriceIndicators.SetTargetPrice1Position((Double)e.NewValue);
		}

		public static readonly DependencyProperty TargetPrice2Property = DependencyProperty.Register(
			"TargetPrice2",
			typeof(Double),
			typeof(TargetPriceIndicators),
			new PropertyMetadata(OnTargetPrice2PropertyChanged));

		public Double TargetPrice2
		{
			get { return (Double)GetValue(TargetPrice2Property); }
			set { SetValue(TargetPrice2Property, value); }
		}

		static private void OnTargetPrice2PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var targetPriceIndicators = (TargetPriceIndicators)d;
			targetPriceIndicators.SetTargetPrice2Position((Double)e.NewValue);
		}

		/// <summary>
		/// The two visibility properties have no change callback, so the labels and proximity
		/// states pick up a new value only on the next price, range or size change.
		/// </summary>
		public static readonly DependencyProperty TargetPrice1VisibilityProperty = DependencyProperty.Register(
			"TargetPrice1Visibility",
			typeof(Visibility),
			typeof(TargetPriceIndicators),
			new PropertyMetadata(Visibility.Visible));

		public Visibility TargetPrice1Visibility
		{
			get { return (Visibility)GetValue(TargetPrice1VisibilityProperty); }
			set { SetValue(TargetPrice1VisibilityProperty, value); }
		}

		public static readonly DependencyProperty TargetPrice2VisibilityProperty = DependencyProperty.Register(
			"TargetPrice2Visibility",
			typeof(Visibility),
			typeof(TargetPriceIndicators),
			new PropertyMetadata(Visibility.Visible));

		public Visibility TargetPrice2Visibility
		{
			get { return (Visibility)GetValue(TargetPrice2VisibilityProperty); }
			set { SetValue(TargetPrice2VisibilityProperty, value); }
		}

		/// <summary>
		/// Command run while a target marker is dragged and when the mouse button is released;
		/// while it is null, nothing is notified.
		/// </summary>
		public static readonly DependencyProperty OnTargetPriceChangedProperty = DependencyProperty.Register(
			"OnTargetPriceChanged",
			typeof(DelegateCommand),
			typeof(TargetPriceIndicators),
			new PropertyMetadata(null));

		public DelegateCommand OnTargetPriceChanged
		{
			get { return (DelegateCommand)GetValue(OnTargetPriceChangedProperty); }
			set { SetValue(OnTargetPriceChangedProperty, value); }
		}

		/// <summary>
		/// The three probability values have no callback and are not read by this code-behind; they
		/// default to 0.
		/// </summary>
		public static readonly DependencyProperty ProbabilityPercentageAboveProperty = DependencyProperty.Register(
			"ProbabilityPercentageAbove",
			typeof(Double),
			typeof(TargetPriceIndicators));

		public Double ProbabilityPercentageAbove
		{
			get { return (Double)GetValue(ProbabilityPercentageAboveProperty); }
			set { SetValue(ProbabilityPercentageAboveProperty, value); }
		}

		public static readonly DependencyProperty ProbabilityPercentageBetweenProperty = DependencyProperty.Register(
			"ProbabilityPercentageBetween",
			typeof(Double),
			typeof(TargetPriceIndicators));

		public Double ProbabilityPercentageBetween
		{
			get { return (Double)GetValue(ProbabilityPercentageBetweenProperty); }
			set { SetValue(ProbabilityPercentageBetweenProperty, value); }
		}

		public static readonly DependencyProperty ProbabilityPercentageBelowProperty = DependencyProperty.Register(
			"ProbabilityPercentageBelow",
			typeof(Double),
			typeof(TargetPriceIndicators));

		public Double ProbabilityPercentageBelow
		{
			get { return (Double)GetValue(ProbabilityPercentageBelowProperty); }
			set { SetValue(ProbabilityPercentageBelowProperty, value); }
		}

		private const string PROBABILITY_ABOVE_TOOLTIP_FORMAT = "Probability above {0:0.00}";
		private const string PROBABILITY_BETWEEN_TOOLTIP_FORMAT = "Probability between {0:0.00} and {1:0.00}";
		private const string PROBABILITY_BELOW_TOOLTIP_FORMAT = "Probability below {0:0.00}";

		/// <summary>
		/// Largest gap, in canvas units, between the two target markers' centres at which they are
		/// styled as crowding each other.
		/// </summary>
		private const double PRICE_INDICATOR_TRIGGER_DISTANCE = 15.0;

		/// <summary>
		/// True while the matching marker is being dragged; set on mouse down and cleared on mouse
		/// up.
		/// </summary>
		private bool _draggingIndicator1;
		private bool _draggingIndicator2;

		/// <summary>
		/// InitializeComponent must run first because it creates the named elements the handlers
		/// use. Markers are centred using their ActualHeight, so each marker re-places itself when
		/// its own size changes, and a resize of the control re-places all three.
		/// </summary>
		public TargetPriceIndicators()
		{
			InitializeComponent();
			SizeChanged += (s, e) => RepositionIndicators();
			_lastQuoteIndicator.SizeChanged += (s, e) => SetLastQuotePricePosition(LastQuotePrice);
			_targetPriceIndicator2.SizeChanged += (s, e) => SetTargetPrice2Position(TargetPrice2);
			_targetPriceIndicator1.SizeChanged += (s, e) => SetTargetPrice1Position(TargetPrice1);
		}

		/// <summary>
		/// Target marker 1 is placed before marker 2, so the labels and proximity states computed
		/// during the first call may use marker 2's old position; the second call recomputes them
		/// with both markers current.
		/// </summary>
		private void RepositionIndicators()
		{
			SetLastQuotePricePosition(LastQuotePrice);
			SetTargetPrice1Position(TargetPrice1);
			SetTargetPrice2Position(TargetPrice2);
		}

		private void SetLastQuotePricePosition(Double price)
		{
			SetIndicatorPositionByPrice(_lastQuoteIndicator, price);
		}

		/// <summary>
		/// The marker is moved before the labels and proximity states are recomputed, because both
		/// read the markers' Canvas.Top values. SetTargetPrice2Position follows the same steps for
		/// marker 2.
		/// </summary>
		private void SetTargetPrice1Position(Double price)
		{
			if (_draggingIndicator1 == false)
			{
				SetIndicatorPositionByPrice(_targetPriceIndicator1, price);
			}

			UpdateProbabilityLabels();
			SetIndicatorProximityStates();
		}

		private void SetTargetPrice2Position(Double price)
		{
			if (_draggingIndicator2 == false)
			{
				SetIndicatorPositionByPrice(_targetPriceIndicator2, price);
			}

			UpdateProbabilityLabels();
			SetIndicatorProximityStates();
		}			

		/// <summary>
		/// Centres the marker vertically on the price's y position, and the visual state tells its
		/// template whether the price is in range. A price above MaxPrice pins the centre to the
		/// top edge (top = -height/2), and one below MinPrice pins it to the bottom edge. Example:
		/// a 20-high marker at price 105, on a 90–110 range over a 200-high canvas, gets y 50 and
		/// top 40.
		/// </summary>
		private void SetIndicatorPositionByPrice(HorizontalChartDragIndicator indicator, Double price)
		{
			if (price > MaxPrice)
			{
				VisualStateManager.GoToState(indicator, "AboveMaxPrice", true);

				var top = -(indicator.ActualHeight / 2.0);
				Canvas.SetTop(indicator, top);
			}
			else if (price < MinPrice)
			{
				VisualStateManager.GoToState(indicator, "BelowMinPrice", true);

				var top = (_canvas.ActualHeight - (indicator.ActualHeight / 2.0));
				Canvas.SetTop(indicator, top);
			}
			else
			{
				VisualStateManager.GoToState(indicator, "InNormalPriceRange", true);

				Double yPosition = GetYPositonForPrice(price) - (indicator.ActualHeight / 2.0);
				Canvas.SetTop(indicator, yPosition);
			}
		}

		/// <summary>
		/// The markers can be flagged as crowding only when both are shown and both prices lie
		/// within MinPrice to MaxPrice; otherwise all three elements return to their normal states.
		/// Centres are rebuilt from Canvas.Top plus half of ActualHeight, so the markers must
		/// already be positioned when this runs.
		/// </summary>
		private void SetIndicatorProximityStates()
		{
			if (TargetPrice1Visibility == Visibility.Visible &&
				TargetPrice2Visibility == Visibility.Visible &&
				TargetPrice1 >= MinPrice && TargetPrice1 <= MaxPrice &&
				TargetPrice2 >= MinPrice && TargetPrice2 <= MaxPrice)
			{
				Double tp1IndicatorHalfHeight = _targetPriceIndicator1.ActualHeight / 2.0;
				Double tp2IndicatorHalfHeight = _targetPriceIndicator2.ActualHeight / 2.0;
				Double tp1Top = Canvas.GetTop(_targetPriceIndicator1) + tp1IndicatorHalfHeight;
				Double tp2Top = Canvas.GetTop(_targetPriceIndicator2) + tp2IndicatorHalfHeight;

				// Example: centres at y 100 and 112 differ by 12, which is within 15. The higher
				// marker (smaller y) gets CloseProximityTop, the lower one gets
				// CloseProximityBottom, and the between label switches to HighContrast. When the
				// centres are equal, marker 1 counts as the top one.
				if (Math.Abs(tp2Top - tp1Top) <= PRICE_INDICATOR_TRIGGER_DISTANCE)
				{
					if (tp1Top <= tp2Top)
					{
						VisualStateManager.GoToState(_targetPriceIndicator1, "CloseProximityTop", true);
						VisualStateManager.GoToState(_targetPriceIndicator2, "CloseProximityBottom", true);
					}
					else
					{
						VisualStateManager.GoToState(_targetPriceIndicator1, "CloseProximityBottom", true);
						VisualStateManager.GoToState(_targetPriceIndicator2, "CloseProximityTop", true);
					}

					VisualStateManager.GoToState(_targetPriceProbabilityBetween, "HighContrast", true);
				}
				else
				{
					VisualStateManager.GoToState(_targetPriceIndicator1, "NormalProximity", true);
					VisualStateManager.GoToState(_targetPriceIndicator2, "NormalProximity", true);
					VisualStateManager.GoToState(_targetPriceProbabilityBetween, "NormalContrast", true);
				}
			}
			else
			{
				VisualStateManager.GoToState(_targetPriceIndicator1, "NormalProximity", true);
				VisualStateManager.GoToState(_targetPriceIndicator2, "NormalProximity", true);
				VisualStateManager.GoToState(_targetPriceProbabilityBetween, "NormalContrast", true);
			}
		}

		/// <summary>
		/// Visibility and tooltips are set before positions. Both steps read only the current
		/// prices and the markers' Canvas.Top values.
		/// </summary>
		private void UpdateProbabilityLabels()
		{
			UpdateProbabilityLabelVisibility();
			UpdateProbabilityLabel();
		}

		private void UpdateProbabilityLabelPositions()
		{
			Double tp1Top = Canvas.GetTop(_targetPriceIndicator1) + (_targetPriceIndicator1.ActualHeight / 2);
			Double tp2Top = Canvas.GetTop(_targetPriceIndicator2) + (_targetPriceIndicator2.ActualHeight / 2);

			Double aboveProbabilityTop = 0.0;
			Double betweenProbabilityTop = 0.0;
			Double belowProbabilityTop = 0.0;

			if (TargetPrice1Visibility == Visibility.Visible && TargetPrice2Visibility == Visibility.Visible)
			{
				if (TargetPrice1 >= MinPrice && TargetPrice1 <= MaxPrice &&
					TargetPrice2 >= MinPrice && TargetPrice2 <= MaxPrice)
				{
					if (tp1Top <= tp2Top)
					{
						aboveProbabilityTop = (tp1Top - 8.0) - _targetPriceProbabilityAbove.ActualHeight;
						betweenProbabilityTop = (tp1Top + ((tp2Top - tp1Top) / 2.0)) - (_targetPriceProbabilityBetween.ActualHeight / 2.0);
						belowProbabilityTop = tp2Top + 8.0;
					}
					else
					{
						aboveProbabilityTop = (tp2Top - 8.0) - _targetPriceProbabilityAbove.ActualHeight;
						betweenProbabilityTop = (tp2Top + ((tp1Top - tp2Top) / 2.0)) - (_targetPriceProbabilityBetween.ActualHeight / 2.0);
						belowProbabilityTop = tp1Top + 8.0;
					}
				}
				else
				{
					if (TargetPrice1 >= MinPrice && TargetPrice1 <= MaxPrice &&
						(TargetPrice2 < MinPrice || TargetPrice2 > MaxPrice))
					{
						aboveProbabilityTop = (tp1Top - 8.0) - _targetPriceProbabilityAbove.ActualHeight;
						belowProbabilityTop = tp1Top + 8.0;
					}
					else if (TargetPrice2 >= MinPrice && TargetPrice2 <= MaxPrice &&
						(TargetPrice1 < MinPrice || TargetPrice1 > MaxPrice))
					{
						aboveProbabilityTop = (tp2Top - 8.0) - _targetPriceProbabilityAbove.ActualHeight;
						belowProbabilityTop = tp2Top + 8.0;
					}
				}
			}
			else if (TargetPrice1Visibility == Visibility.Visible && TargetPrice2Visibility != Visibility.Visible)
			{
				aboveProbabilityTop = (tp1Top - 8.0) - _targetPriceProbabilityAbove.ActualHeight;
				belowProbabilityTop = tp1Top + 8.0;
			}
			else if (TargetPrice1Visibility != Visibility.Visible && TargetPrice2Visibility == Visibility.Visible)
			{
				aboveProbabilityTop = (tp2Top - 8.0) - _targetPriceProbabilityAbove.ActualHeight;
				belowProbabilityTop = tp2Top + 8.0;
			}

			Canvas.SetTop(_targetPriceProbabilityAbove, aboveProbabilityTop);
			Canvas.SetTop(_targetPriceProbabilityBetween, betweenProbabilityTop);
			Canvas.SetTop(_targetPriceProbabilityBelow, belowProbabilityTop);
		}

		/// <summary>
		/// Stacks the labels around the markers' centres. The above label ends 8 units above the
		/// upper centre (minTop, the smaller y), the below label starts 8 units under the lower
		/// centre (maxTop), and the between label is centred halfway. Example: centres at 60 and
		/// 140 with a 20-high between label give a between top of 60 + 40 - 10 = 90. Any label a
		/// branch does not place gets top 0.
		/// </summary>
		private void UpdateProbabilityLabel()
		{
			Double tp1Top = Canvas.GetTop(_targetPriceIndicator1) + (_targetPriceIndicator1.ActualHeight / 2);
			Double tp2Top = Canvas.GetTop(_targetPriceIndicator2) + (_targetPriceIndicator2.ActualHeight / 2);

			Double minTop = Math.Min(tp1Top, tp2Top);
			Double maxTop = Math.Max(tp1Top, tp2Top);

			Double aboveProbabilityTop = 0.0;
			Double betweenProbabilityTop = 0.0;
			Double belowProbabilityTop = 0.0;

			if (TargetPrice1Visibility == Visibility.Visible && TargetPrice2Visibility == Visibility.Visible)
			{
				Double max = Math.Max(TargetPrice1, TargetPrice2);
				Double min = Math.Min(TargetPrice1, TargetPrice2);

				Boolean isMaxPriceInRange = max >= MinPrice && max <= MaxPrice;
				Boolean isMinPriceInRange = min >= MinPrice && min <= MaxPrice;

				if (isMaxPriceInRange && isMinPriceInRange)
				{
					aboveProbabilityTop = (minTop - 8.0) - _targetPriceProbabilityAbove.ActualHeight;
					betweenProbabilityTop = (minTop + Math.Abs(minTop - maxTop)/ 2.0) - (_targetPriceProbabilityBetween.ActualHeight / 2.0);
					belowProbabilityTop = maxTop + 8.0;
				}
				else if (isMaxPriceInRange && !isMinPriceInRange)
				{
					aboveProbabilityTop = (minTop - 8.0) - _targetPriceProbabilityAbove.ActualHeight;
					betweenProbabilityTop = (minTop + 8.0);
				}
				else
				{
					// Only the lower price is in range, so the higher price is above MaxPrice and
					// its marker's centre is pinned at y 0; maxTop is therefore the in-range
					// marker. When neither price is in range, all three tops stay 0.
					if (!isMaxPriceInRange && isMinPriceInRange)
					{
						betweenProbabilityTop = (maxTop - 8.0) - _targetPriceProbabilityBelow.ActualHeight;
						belowProbabilityTop = maxTop + 8.0;
					}
				}
			}
			else
			{
				// With fewer than two markers shown, the labels follow the centre of the shown
				// marker.
				Double shownTop = TargetPrice1Visibility == Visibility.Visible ? tp1Top : tp2Top;
				aboveProbabilityTop = (shownTop - 8.0) - _targetPriceProbabilityAbove.ActualHeight;
				belowProbabilityTop = shownTop + 8.0;
			}

			Canvas.SetTop(_targetPriceProbabilityAbove, aboveProbabilityTop);
			Canvas.SetTop(_targetPriceProbabilityBetween, betweenProbabilityTop);
			Canvas.SetTop(_targetPriceProbabilityBelow, belowProbabilityTop);
		}

		/// <summary>
		/// With both markers shown, each label is shown when its bounding price is in range: the
		/// above label needs the higher price, the below label needs the lower price, and the
		/// between label needs either. Example: on a 90–110 range, targets 95 and 120 show the
		/// below and between labels and collapse the above label. Tooltips use the higher and lower
		/// target price to two decimals, whichever marker holds each one.
		/// </summary>
		private void UpdateProbabilityLabelVisibility()
		{
			Double maxTargetPrice = Math.Max(TargetPrice1, TargetPrice2);
			Double minTargetPrice = Math.Min(TargetPrice1, TargetPrice2);

			if (TargetPrice1Visibility == Visibility.Visible && TargetPrice2Visibility == Visibility.Visible)
			{
				_targetPriceProbabilityAbove.Visibility = (maxTargetPrice >= MinPrice && maxTargetPrice <= MaxPrice) ? Visibility.Visible : Visibility.Collapsed;
				_targetPriceProbabilityBelow.Visibility = (minTargetPrice >= MinPrice && minTargetPrice <= MaxPrice) ? Visibility.Visible : Visibility.Collapsed;
				_targetPriceProbabilityBetween.Visibility =
					((maxTargetPrice >= MinPrice && maxTargetPrice <= MaxPrice) || (minTargetPrice >= MinPrice && minTargetPrice <= MaxPrice)) ?
						Visibility.Visible : Visibility.Collapsed;

				_targetPriceProbabilityAbove.TooltipText = String.Format(PROBABILITY_ABOVE_TOOLTIP_FORMAT, maxTargetPrice);
				_targetPriceProbabilityBetween.TooltipText = String.Format(PROBABILITY_BETWEEN_TOOLTIP_FORMAT, minTargetPrice, maxTargetPrice);
				_targetPriceProbabilityBelow.TooltipText = String.Format(PROBABILITY_BELOW_TOOLTIP_FORMAT, minTargetPrice);
			}
			else if ((TargetPrice1Visibility == Visibility.Visible || TargetPrice2Visibility == Visibility.Visible) &&
					 ((maxTargetPrice >= MinPrice && maxTargetPrice <= MaxPrice) ||
					 (minTargetPrice >= MinPrice && minTargetPrice <= MaxPrice)))
			{
				_targetPriceProbabilityAbove.Visibility = Visibility.Visible;
				_targetPriceProbabilityBetween.Visibility = Visibility.Collapsed;
				_targetPriceProbabilityBelow.Visibility = Visibility.Visible;

				_targetPriceProbabilityAbove.TooltipText = String.Format(PROBABILITY_ABOVE_TOOLTIP_FORMAT, maxTargetPrice);
				_targetPriceProbabilityBetween.TooltipText = String.Empty;
				_targetPriceProbabilityBelow.TooltipText = String.Format(PROBABILITY_BELOW_TOOLTIP_FORMAT, maxTargetPrice);
			}
			else
			{
				// Reached when neither marker is shown, or when one is shown and neither target
				// price is in range. Every label is collapsed and its tooltip is cleared.
				_targetPriceProbabilityAbove.Visibility = Visibility.Collapsed;
				_targetPriceProbabilityBetween.Visibility = Visibility.Collapsed;
				_targetPriceProbabilityBelow.Visibility = Visibility.Collapsed;

				_targetPriceProbabilityAbove.TooltipText = String.Empty;
				_targetPriceProbabilityBetween.TooltipText = String.Empty;
				_targetPriceProbabilityBelow.TooltipText = String.Empty;
			}
		}

		/// <summary>
		/// Starts a drag of marker 1. The flag is set before TargetPrice1 is written, so the
		/// callback keeps the pixel position chosen here but still refreshes the labels and
		/// proximity states. Capturing the mouse keeps move and up events going to the marker after
		/// the pointer leaves it. The state is set to InNormalPriceRange because the clamped
		/// position always lies inside the canvas.
		/// </summary>
		private void TargetPriceIndicator1MouseDown(Object sender, MouseButtonEventArgs e)
		{
			_draggingIndicator1 = true;
			_targetPriceIndicator1.CaptureMouse();

			Point mousePosition = e.GetPosition(_canvas);
			Double y = mousePosition.Y;
			Double clampedY = DragTargetPriceIndicator(_targetPriceIndicator1, y);

			VisualStateManager.GoToState(_targetPriceIndicator1, "InNormalPriceRange", true);

			// No command runs on press; OnTargetPriceChanged fires on later moves and on release.
			TargetPrice1 = GetPriceForYPositon(clampedY);
		}

		private void TargetPriceIndicator1MouseMove(Object sender, MouseEventArgs e)
		{
			// The flag gates this handler, so hovering without a press does nothing. During a
			// drag, the command runs on every move event.
			if (_draggingIndicator1)
			{
				Point mousePosition = e.GetPosition(_canvas);
				Double y = mousePosition.Y;
				Double clampedY = DragTargetPriceIndicator(_targetPriceIndicator1, y);
				TargetPrice1 = GetPriceForYPositon(clampedY);

				InvokeOnTargetPriceChanged();
			}
		}

		private void TargetPriceIndicator1MouseUp(Object sender, MouseButtonEventArgs e)
		{
			// The flag is cleared before capture is released and the command runs, so later
			// outside changes to TargetPrice1 are again placed by price.
			_draggingIndicator1 = false;
			_targetPriceIndicator1.ReleaseMouseCapture();

			InvokeOnTargetPriceChanged();
		}

		/// <summary>
		/// The marker 2 handlers mirror those of marker 1, using _draggingIndicator2 and
		/// TargetPrice2.
		/// </summary>
		private void TargetPriceIndicator2MouseDown(Object sender, MouseButtonEventArgs e)
		{
			_draggingIndicator2 = true;
			_targetPriceIndicator2.CaptureMouse();

			Point mousePosition = e.GetPosition(_canvas);
			Double y = mousePosition.Y;
			Double clampedY = DragTargetPriceIndicator(_targetPriceIndicator2, y);

			VisualStateManager.GoToState(_targetPriceIndicator2, "InNormalPriceRange", true);

			TargetPrice2 = GetPriceForYPositon(clampedY);
		}

		private void TargetPriceIndicator2MouseMove(Object sender, MouseEventArgs e)
		{
			if (_draggingIndicator2)
			{
				Point mousePosition = e.GetPosition(_canvas);
				Double y = mousePosition.Y;
				Double clampedY = DragTargetPriceIndicator(_targetPriceIndicator2, y);
				TargetPrice2 = GetPriceForYPositon(clampedY);

				InvokeOnTargetPriceChanged();
			}
		}

		private void TargetPriceIndicator2MouseUp(Object sender, MouseButtonEventArgs e)
		{
			_draggingIndicator2 = false;
			_targetPriceIndicator2.ReleaseMouseCapture();

			InvokeOnTargetPriceChanged();
		}

		/// <summary>
		/// Clamps the pointer y to the range 0 to canvas height and centres the marker on it,
		/// rounding the top to a whole unit. It returns the clamped but unrounded y for price
		/// conversion. Example: y -30 on a 200-high canvas with a 20-high marker clamps to 0,
		/// giving top -10 and a return value of 0.
		/// </summary>
		private Double DragTargetPriceIndicator(HorizontalChartDragIndicator indicator, Double mouseY)
		{
			Double y = mouseY;

			if (mouseY < 0.0)
			{
				y = 0.0;
			}
			else if (mouseY > _canvas.ActualHeight)
			{
				y = _canvas.ActualHeight;
			}

			Double halfIndicatorHeight = indicator.ActualHeight / 2.0;
			Double top = Math.Round(y - halfIndicatorHeight);

			Canvas.SetTop(indicator, top);

			return y;
		}

		private void InvokeOnTargetPriceChanged()
		{
			// Skipped when no command is bound or when CanExecute returns false.
			if (OnTargetPriceChanged != null && OnTargetPriceChanged.CanExecute())
			{
				OnTargetPriceChanged.Execute();
			}
		}

		/// <summary>
		/// Inverse of GetYPositonForPrice: y 0 maps to MaxPrice, y equal to the canvas height maps
		/// to MinPrice, and the mapping is linear in between. Example: a 200-high canvas on a
		/// 90–110 range maps y 50 to heightFromBottom 150, which is 0.75 of the range, giving price
		/// 105.
		/// </summary>
		public Double GetPriceForYPositon(Double yPosition)
		{
			Double canvasHeight = _canvas.ActualHeight;
			Double heightFromBottom = canvasHeight - yPosition;
			Double pricePercentInRange = heightFromBottom / canvasHeight;

			Double price = (pricePercentInRange * (MaxPrice - MinPrice)) + MinPrice;

			// round it so it is not so long
			price = Math.Round(price, 4);

			// A result above MaxPrice becomes 0.0001 under the rounded MaxPrice, and a result at
			// or below MinPrice becomes 0.0001 over the rounded MinPrice. So the bottom edge of a
			// 90–110 range yields 90.0001, while a result exactly equal to MaxPrice is kept.
			if (price > MaxPrice)
			{
				price = Math.Round(MaxPrice, 4) - .0001;
			}
			else
			{
				if (price <= MinPrice)
				{
					price = Math.Round(MinPrice, 4) + .0001;
				}
			}

			return price;
		}

		/// <summary>
		/// Maps a price linearly onto the canvas, with MaxPrice at y 0 and MinPrice at the canvas
		/// height; prices outside the range give y values outside the canvas. Example: a 90–110
		/// range on a 200-high canvas puts 105 at (1 - 0.75) × 200 = 50. A range of zero width
		/// returns 0, the top edge, instead of dividing by zero.
		/// </summary>
		private Double GetYPositonForPrice(Double price)
		{
			Double heightOfPriceRange = MaxPrice - MinPrice;

			if (heightOfPriceRange == 0.0)
			{
				return 0.0;
			}

			Double percentInRange = (price - MinPrice) / heightOfPriceRange;
			Double yPosition = (1 - percentInRange) * _canvas.ActualHeight;

			return yPosition;
		}
	}
}
