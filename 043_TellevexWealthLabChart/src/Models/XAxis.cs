/*
 * Maps time-based price bars onto a horizontal pixel axis and back, including positions before the
 * first bar and after the last, which are counted in synthetic bars at the series' scale and
 * interval. A window of bar indices (_axisMinBarIndex.._axisMaxBarIndex) sets the per-bar width as
 * Width divided by the bar count, and bar i sits at (i - _axisMinBarIndex) * width + half a width.
 * SetMinMax, Width changes and a new Bars each recompute the window and positions, then raise
 * ScaleChanged. The bar width is neither clamped nor rounded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Extensions;

namespace Tellevex.WealthLab.Chart.Models
{
	public class XAxis : DependencyObject, IXAxis
	{		
		private double _barWidth;
		private double _halfBarWidth;
		private DateTime _min = DateTime.MinValue;
		private DateTime _max = DateTime.MinValue;
		private int _axisMinBarIndex;
		private int _axisMaxBarIndex;
		private int _barCount;
		private double _firstBarX;
		private double _lastBarX;
		private Bars _bars;


		#region "CTOR"

		public XAxis()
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

		public Bars Bars
		{
			get 
			{ 
				return _bars; 
			}
			set 
			{
				// A new Bars reshapes the axis only if Width and the current bar width are already
				// positive; the window is then anchored at the last bar.
				if (_bars != value)
				{
					_bars = value;
					UpdateXAxis();
				}
			}
		}

		public double BarWidth
		{
			get 
			{
			    return _barWidth;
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
		/// A negative width throws out of the setter. Otherwise the current window is refit to the
		/// new width.
		/// </summary>
		private static void OnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((double)e.NewValue < 0)
			{
				throw new ArgumentOutOfRangeException("The width shouldn't be less than zero, please reset it."); 
			}

			var xaxis = (XAxis)d;
			if (xaxis.Bars == null || xaxis.Bars.Count <= 0)
				return;
			
			xaxis.CalculateBarWidth();
			xaxis.CalculateMinMaxBarX();
			xaxis.RaiseScaleChanged();
		}
		#endregion


		#region IXAxis Members

		/// <summary>
		/// The dates need not lie inside the bars: UpdateMinMax turns them into bar indices that
		/// may be negative or past the end, so the window can reach into synthetic bars.
		/// </summary>
		public void SetMinMax(DateTime min, DateTime max)
		{
			if (_min == min && _max == max)
				return;

			if (max < min)
				throw new ArgumentException("The min date is greater than max date, please input the valid value.");

			if (Bars == null || Bars.Count <= 0)
				return;

			UpdateMinMax(min, max);

			CalculateBarWidth();
			CalculateMinMaxBarX();
			RaiseScaleChanged();
		}

		public int ConvertToBar(double x)
		{
			if (Width <= 0 || Bars == null || Bars.Count == 0 || double.IsNaN(x) || double.IsInfinity(x) ||
				x < _firstBarX - _halfBarWidth || x >= _lastBarX + _halfBarWidth)
				return -1;
	
			return CalculateBarIndex(x);
		}

		/// <summary>
		/// An x left of bar 0 gives a negative index -n, and the date steps n synthetic bars back
		/// from the first date. An index past the end steps forward from the last date by the
		/// amount it exceeds Count - 1.
		/// </summary>
		public DateTime ConvertToDateTime(double x)
		{
			if (Width <= 0 || Bars == null || Bars.Count == 0 || Double.IsNaN(x) || Double.IsInfinity(x))
				return DateTime.MinValue;

			int index = CalculateBarIndex(x);
			if (index < 0)
				return CalculatePreDate(-index, Bars.Date[0]);
			else if (index >= Bars.Count)
				return CalculateNextDate((index - (Bars.Count -1)), Bars.Date[Bars.Count - 1]);
			else
				return Bars.Date[index];
		}

		/// <summary>
		/// Converts the date to X value.
		/// </summary>
		public double ConvertToX(DateTime date)
		{
			if (Width <= 0 || Bars == null || Bars.Count == 0)
				return 0;

			// Dates within the data map to the bar at or after them; dates outside map to
			// synthetic indices.
			return CalculateX(CalculateBarIndex(date));
				
		}

		public double ConvertToX(int bar)
		{
			if (Width <= 0 || Bars == null || Bars.Count == 0)
				return 0;

			if (bar < 0 || bar >= Bars.Count)
				throw new ArgumentOutOfRangeException();

			return CalculateX(bar);			
		}


		public IList<double> CalculateTicks(IXAxisTickCalculator calculator)
		{
			if (calculator == null)
				throw new ArgumentNullException();
			
			return calculator.CalculateTicks(this);
		}


		#endregion

		#region "Private Methods"

		/// <summary>
		/// Get the bar index of the date in the list.
		/// </summary>
		private int GetBarIndex(List<DateTime> dates, DateTime date)
		{
			if (dates == null || dates.Count == 0)
				return -1;

			// BinarySearch needs the dates in ascending order. An exact match returns its index;
			// otherwise the complement gives the next later date, e.g. a date between d0 and d1
			// yields ~1, so 1. A date beyond the last gives -1.
			int index = dates.BinarySearch(date);
			if (index >= 0)
				return index;
			else if (index == ~dates.Count)
				return -1;
			else if (~index >= dates.Count)
				return -1;

			return ~index;
		}

		/// <summary>
		/// Example: 600 pixels over 150 bars gives 4 each. A bar count of 0 sets the width to 0.
		/// </summary>
		private void CalculateBarWidth()
		{
			if (_barCount != 0)
			{
				_barWidth = Width / _barCount;
			}
			else
			{
				_barWidth = 0;
			}

			_halfBarWidth = _barWidth / 2;
		}

		/// <summary>
		/// Bar _axisMinBarIndex is centred at half a bar width, and earlier bars get negative X.
		/// </summary>
		private void CalculateMinMaxBarX()
		{
			_firstBarX = 0 - _axisMinBarIndex * _barWidth + _halfBarWidth;
			_lastBarX = _firstBarX + (Bars.Count - 1) * _barWidth;
		}

		private void UpdateMinMax(DateTime min, DateTime max)
		{
			_min = min;
			_max = max;

			// The count is inclusive and may include synthetic slots, e.g. indices -2..7 give 10,
			// all sharing Width equally.
			_axisMinBarIndex = CalculateBarIndex(_min);
			_axisMaxBarIndex = CalculateBarIndex(_max);
			_barCount = _axisMaxBarIndex - _axisMinBarIndex + 1;
		}

		private int CalculateBarIndex(DateTime dt)
		{
			int barIndex = 0;
			// Before the first bar the index is 1 minus the synthetic bar count from dt up to the
			// first date. After the last bar it is Count - 1 plus the count from the last date to
			// dt, minus one. Inside the data it comes from the binary search.
			if (dt < Bars.Date[0])
				barIndex = -dt.CalculateSyntheticBarsCount(Bars.Date[0], Bars.Scale, Bars.BarInterval) + 1;
			else if (dt > Bars.Date[Bars.Count - 1]) 
				barIndex = Bars.Count - 1 + (Bars.Date[Bars.Count - 1].CalculateSyntheticBarsCount(dt, Bars.Scale, Bars.BarInterval) - 1);
			else
				barIndex = GetBarIndex(Bars.Date as List<DateTime> ?? Bars.Date.ToList(), dt);

			return barIndex;
		}

		private int CalculateBarIndex(double x)
		{
			// Floor division by the bar width plus the window start. Example: width 4 and x 10
			// give 2. For x -3, truncation gives 0 and the non-zero remainder lowers it to -1. An
			// exact multiple such as -8 gives -2 directly.
			double mod = Math.Abs(x % _barWidth);
			int actualBarCounts = (int)(x / _barWidth);
			if (mod == 0)
			{
				return actualBarCounts + _axisMinBarIndex;
			}
			else if ((x / _barWidth) < 0)
			{
				return actualBarCounts - 1 + _axisMinBarIndex;
			}
			else
			{
				return actualBarCounts + _axisMinBarIndex;
			}
		}

		private double CalculateX(int barIndex)
		{
			return _barWidth*(barIndex - _axisMinBarIndex) + _halfBarWidth;
		}

		/// <summary>
		/// Steps count synthetic bars back from fromDate; a count of 0 returns fromDate, and a
		/// negative count returns DateTime.MinValue.
		/// </summary>
		private DateTime CalculatePreDate(int count, DateTime fromDate)
		{
			if (count < 0)
				return DateTime.MinValue;

			DateTime date = fromDate;
			for (int i = 0; i < count; i++)
			{
				date = date.GetPreviousSyntheticBarDate(Bars.Scale, Bars.BarInterval);
			}

			return date;
		}

		private DateTime CalculateNextDate(int count, DateTime fromDate)
		{
			if (count < 0)
				return DateTime.MinValue;

			DateTime date = fromDate;
			for (int i = 0; i < count; i++)
			{
				date = date.GetNextSyntheticBarDate(Bars.Scale, Bars.BarInterval);
			}

			return date;
		}

		private void RaiseScaleChanged()
		{
			EventHandler handler = ScaleChanged;
			if (handler != null)
				handler(this, new EventArgs());
		}
		#endregion

		public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(XAxis),
										new PropertyMetadata(0d, new PropertyChangedCallback(OnWidthChanged)));

		#region "Other Methods"
		private void UpdateXAxis()
		{
			// Needs a positive bar width from an earlier SetMinMax or Width change; until then a
			// new Bars leaves the axis as it is.
			if (_bars != null && Width > 0 && _barWidth > 0 && _bars.Count > 0)
			{
				_axisMaxBarIndex = _bars.Count - 1;
				_max = _bars.Date[_axisMaxBarIndex];
				// Keeps the current per-bar width and shows as many of the latest bars as fit. If
				// more fit than exist, all bars are shown and the width stretches to fill Width.
				// Example: Width 400, width 4 and 250 bars show 100 bars, indices 150..249.
				_barCount = (int)(Width / _barWidth);
				if (_barCount > _bars.Count)
				{
					_barCount = _bars.Count;
					CalculateBarWidth();
				}
				_axisMinBarIndex = _axisMaxBarIndex + 1 - _barCount;
				_min = _bars.Date[_axisMinBarIndex];
				CalculateMinMaxBarX();
				RaiseScaleChanged();
			}
		}

		#endregion
	}
}
