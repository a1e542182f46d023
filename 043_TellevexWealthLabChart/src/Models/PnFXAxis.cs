/*
 * Maps point-and-figure columns held in PnFBars onto a horizontal pixel axis and back. A window of
 * bar indices (_axisMinBarIndex.._axisMaxBarIndex) and a per-bar width fix every position: bar i
 * is centred at (i - _axisMinBarIndex) * _barWidth + _barWidth / 2. SetMinMax and changes to Width
 * or BarWidth recompute, in this order, the window, the width and the first and last bar centres,
 * then raise ScaleChanged so listeners redraw. PnFBars must be set before any of these does work;
 * with no bars they return early or give default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Models;

namespace Tellevex.WealthLab.Chart.Models
{
	public class PnFXAxis : DependencyObject, IXAxis
	{	
		/// <summary>
		/// Pixel limits for the bar width, enforced by LimitBarWidth.
		/// </summary>
		public const double MinBarWidth = 8;
		public const double MaxBarWidth = 30;
		private double _barWidth;
		private double _halfBarWidth;
		/// <summary>
		/// Both start at DateTime.MinValue, so the first SetMinMax with a real range is not skipped
		/// by its equality check.
		/// </summary>
		private DateTime _min = DateTime.MinValue;
		private DateTime _max = DateTime.MinValue;
		private int _axisMinBarIndex;
		private int _axisMaxBarIndex;
		private int _barCount;
		/// <summary>
		/// Centres of bar 0 and of the last bar, measured from the window start; they may lie
		/// outside 0..Width and bound the range ConvertToBar accepts.
		/// </summary>
		private double _firstBarX;
		private double _lastBarX;


		#region "CTOR"

		public PnFXAxis()
		{

		}

		#endregion
		#region "Properties"

		public double Width
		{
			get { return (double)GetValue(WidthProperty); }
			set { SetValue(WidthProperty, value); }
		}


		#endregion

		#region "Properties"

		public DateTime Minimum
		{
			get { return _min; }
		}

		public DateTime Maximum
		{
			get { return _max; }
		}


		public double BarWidth
		{
			get
			{
				return _barWidth;
			}
			set
			{
				// Zero, negative or unchanged values are ignored. After clamping, LimitBarWidth
				// may move the window start so that the bars which fit still end at
				// _axisMaxBarIndex.
				if (value > 0 && _barWidth!=value)
				{
					_barWidth = value;
					LimitBarWidth();
					_halfBarWidth = _barWidth / 2;

					CalculateMinMaxBarX();
					RaiseScaleChanged();
				}
			}
		}

		
		public int AxisMinBarIndex
		{
			get { return _axisMinBarIndex; }
		}

		public int AxisMaxBarIndex
		{
			get { return _axisMaxBarIndex; }
		}

		public int BarCount
		{
			get
			{
				return _barCount;
			}
		}

		#endregion

		#region "Event"

		public event EventHandler ScaleChanged;
		/// <summary>
		/// A negative width throws out of the Width setter. When bars are loaded, the current
		/// window is refit to the new width and positions are recomputed.
		/// </summary>
		private static void OnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((double)e.NewValue < 0)
			{
				throw new ArgumentOutOfRangeException("The width shouldn't be less than zero, please reset it.");
			}

			var xaxis = (PnFXAxis)d;
			if (xaxis.PnFBars == null || xaxis.PnFBars.Count <= 0)
				return;
			
			xaxis.CalculateBarWidth();
			xaxis.CalculateMinMaxBarX();
			xaxis.RaiseScaleChanged();
		}
		#endregion


		#region IXAxis Members

		/// <summary>
		/// Repeating the current range does nothing, and a min later than max throws. The range is
		/// snapped to whole bars before the width is derived from the bar count.
		/// </summary>
		public void SetMinMax(DateTime min, DateTime max)
		{
			if (_min == min && _max == max)
				return;

			if (max < min)
				throw new ArgumentException("The min date is greater than max date, please input the valid value.");

			if (PnFBars == null || PnFBars.Count <= 0)
				return;

			UpdateMinMax(min, max);

			CalculateBarWidth();
			CalculateMinMaxBarX();
			RaiseScaleChanged();
		}

		public int ConvertToBar(double x)
		{
			// Returns -1 unless x lies within half a bar of the span from the first to the last
			// bar centre, so only points over an existing column map to an index.
			if (Width <= 0 || PnFBars == null || PnFBars.Count == 0 || double.IsNaN(x) || double.IsInfinity(x) ||
				x < _firstBarX - _halfBarWidth || x >= _lastBarX + _halfBarWidth)
				return -1;
	
			return CalculateBarIndex(x);
		}

		public double ConvertToX(Int32 pnFbar)
		{
			// Returns 0 when there is no width or there are no bars, but throws for an index
			// outside the bar list.
			if (Width <= 0 || PnFBars == null || PnFBars.Count == 0)
				return 0;

			if (pnFbar < 0 || pnFbar >= PnFBars.Count)
				throw new ArgumentOutOfRangeException();

			return CalculateX(pnFbar);			
		}

		public DateTime ConvertToDateTime(double x)
		{
			if (Width <= 0 || _barWidth <= 0 || PnFBars == null || PnFBars.Count == 0 || Double.IsNaN(x) || Double.IsInfinity(x))
				return DateTime.MinValue;

			// An index before the first bar falls back to the first bar's start date, and one at
			// or past the count falls back to the last bar's end date.
			int index = CalculateBarIndex(x);
			if (index < 0)
				return PnFBars[0].StartDate;
			else if (index >= PnFBars.Count)
				return PnFBars[PnFBars.Count - 1].EndDate;
			else
				return PnFBars[index].EndDate;
		}

		/// <summary>
		/// Converts the date to X value.
		/// </summary>
		public double ConvertToX(DateTime date)
		{
			if (Width <= 0 || PnFBars == null || PnFBars.Count == 0)
				return 0;

			// Dates before the first bar or after the last are clamped to the outer edge of those
			// bars.
			if (date < PnFBars[0].StartDate)
				return _firstBarX - _halfBarWidth;

			if (date > PnFBars[PnFBars.Count - 1].EndDate)
				return _lastBarX + _halfBarWidth;

			double x = 0;
			int count = PnFBars.Count;

			// Linear scan. A date inside a bar maps to that bar's centre, and a date in the gap
			// between bar i and bar i+1 maps to the right edge of bar i. A date that matches
			// neither case leaves x at 0.
			for (int i = 0; i < count; i++)
			{
				PnFBar bar = PnFBars[i];
				if (date >= bar.StartDate && date <= bar.EndDate)
				{
					x = CalculateX(i);
					break;
				}
				else if (i < count - 1 && date > bar.EndDate && date < PnFBars[i + 1].StartDate)
				{
					x = ConvertToX(i) + _halfBarWidth;
					break;
				}
			}

			return x;
		}

		public IList<double> CalculateTicks(IXAxisTickCalculator calculator)
		{
			if (calculator == null)
				throw new ArgumentNullException();
			
			return calculator.CalculateTicks(this);
		}


		#endregion

		#region "Private Methods"

		private void UpdateMinMax(DateTime min, DateTime max)
		{
			// Attention, we should keep the min and max date inside the bars.StartDate and bars.EndDate.
			DateTime firstBarStartDate = PnFBars[0].StartDate;
			_min = min < firstBarStartDate ? firstBarStartDate : min;
			DateTime lastBarEndDate = PnFBars[PnFBars.Count - 1].EndDate;
			_max = max > lastBarEndDate ? lastBarEndDate : max;

			// When both lookups succeed, the range widens to whole bar boundaries and _barCount
			// counts the bars inclusively, e.g. indices 3..7 give 5. If either lookup is negative,
			// _min and _max stay at the clamped dates and _barCount keeps its previous value.
			_axisMinBarIndex = PnFBars.IndexOf(_min, true, false);
			_axisMaxBarIndex = PnFBars.IndexOf(_max, true, true);
			if (_axisMinBarIndex >= 0 && _axisMaxBarIndex >= 0)
			{
				_min = PnFBars[_axisMinBarIndex].StartDate;
				_max = PnFBars[_axisMaxBarIndex].EndDate;
				_barCount = _axisMaxBarIndex - _axisMinBarIndex + 1;
			}
		}

		/// <summary>
		/// Divides Width by the bar count, clamps the result, then adjusts it so a whole number of
		/// bars fills Width exactly. Example: Width 500 over 100 bars gives 5, which is clamped to
		/// 8; 62 bars then fit, so the width becomes 500 / 62 ≈ 8.06.
		/// </summary>
		private void CalculateBarWidth()
		{
			if (_barCount > 0)
			{
				_barWidth = Width / _barCount;

				LimitBarWidth();

				if (_barWidth > 0)
				{
					int barCountRange = (int)(Width / _barWidth);
					if (barCountRange > 0)
						_barWidth = Width / barCountRange;
				}
			}
			else
			{
				_barWidth = 0;
			}

			_halfBarWidth = _barWidth / 2;
		}

		/// <summary>
		/// Besides clamping, this reconciles the window with how many bars fit in Width. If more
		/// fit than exist, the window expands to all bars. If fewer fit, the window keeps its right
		/// end and its start moves so that exactly range bars show. UpdateMinMax then resets _min,
		/// _max and _barCount to match.
		/// </summary>
		private void LimitBarWidth()
		{
			if (_barWidth > 0 && PnFBars != null)
			{
				if (_barWidth < MinBarWidth)
				{
					_barWidth = MinBarWidth;
				}
				else if (_barWidth > MaxBarWidth)
				{
					_barWidth = MaxBarWidth;
				}

				int range = (int)(Width / _barWidth);
				if (range == PnFBars.Count)
					return;
				else if (range > PnFBars.Count)
				{
					int maxBarIndex = PnFBars.Count - 1;
					if (_axisMinBarIndex != 0 || _axisMaxBarIndex != maxBarIndex)
					{
						_axisMinBarIndex = 0;
						_axisMaxBarIndex = maxBarIndex;
						UpdateMinMax(PnFBars[_axisMinBarIndex].StartDate, PnFBars[_axisMaxBarIndex].EndDate);
					}
				}
				else
				{
					// Example: _axisMaxBarIndex 99 and range 40 give a start of 60. A negative
					// start skips UpdateMinMax and leaves the negative index in place.
					_axisMinBarIndex = _axisMaxBarIndex + 1 - range;
					if (_axisMinBarIndex >= 0 && _axisMinBarIndex < PnFBars.Count)
					{
						UpdateMinMax(PnFBars[_axisMinBarIndex].StartDate, _max);
					}
				}
			}
		}

		/// <summary>
		/// Shifts positions by the window start so that bar _axisMinBarIndex is centred at half a
		/// bar width; bars before it get negative X.
		/// </summary>
		private void CalculateMinMaxBarX()
		{
			//_axisMinBarIndex=-10, barwidth =8, firstBarX =0+80+4=84   
			_firstBarX = 0 - _axisMinBarIndex * _barWidth + _halfBarWidth;
			_lastBarX = _firstBarX + (PnFBars.Count - 1) * _barWidth;
		}

		/// <summary>
		/// Steps through whole bar slots from x = 0 outward until x falls in [k*w, (k+1)*w), then
		/// returns the window start plus k; negative x gives indices left of the window. A point
		/// right of the last bar but still inside Width is pinned to _axisMaxBarIndex.
		/// </summary>
		private int CalculateBarIndex(double x)
		{
			if (x < 0)
			{
				int aux = -1;
				while (true)
				{
					if (x < (aux + 1) * _barWidth && x >= aux * _barWidth)
						return _axisMinBarIndex + aux;

					--aux;
				}
			}

			double auxX = _lastBarX + _halfBarWidth;
			if (auxX < Width && x > auxX)
				return _axisMaxBarIndex;

			int index = 0;
			while (true)
			{
				if (x >= index * _barWidth && x < (index + 1) * _barWidth)
					return _axisMinBarIndex + index;

				++index;
			}
		}

		/// <summary>
		/// Inverse of CalculateBarIndex: bar 12 with window start 10 and width 8 gives 8 * 2 + 4 =
		/// 20.
		/// </summary>
		private double CalculateX(int barIndex)
		{
			return _barWidth*(barIndex - _axisMinBarIndex) + _halfBarWidth;
		}

		private void RaiseScaleChanged()
		{
			EventHandler handler = ScaleChanged;
			if (handler != null)
				handler(this, new EventArgs());
		}
		#endregion

		/// <summary>
		/// The default of 0 makes every conversion return its empty result until a positive width
		/// is set; OnWidthChanged runs on every change.
		/// </summary>
		public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(PnFXAxis),
										new PropertyMetadata(0d, new PropertyChangedCallback(OnWidthChanged)));


		#region IXAxis Members

		/// <summary>
		/// Assigning bars does not recompute the scale; that only happens on a later Width change
		/// or SetMinMax.
		/// </summary>
		public PnFBars PnFBars
		{
			get;
			set;
		}

		#endregion
	}
}
