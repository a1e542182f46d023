/*
 * Draws an 8x8 grab square for one point of a chart drawing object and works out where that point
 * sits. Bar and X come from Date through the chart's X axis, and Y comes from Value through the
 * pane. Setting Date or Value moves the square through Reposition, and IsMouseOver hit-tests it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.UserControls;
using Colors = System.Windows.Media.Colors;

namespace Tellevex.WealthLab.Chart.Models
{
	public class ChartDrawingObjectHandle
	{
		/// <summary>
		/// Shared by every handle and created on the first Reposition: black outline, gray fill.
		/// </summary>
		private static Brush _stroke, _fill;
		
		private ChartPane _pane;

		readonly Rectangle _rect;
		DateTime _date;
		bool _isVisible;
		double _baseValue;
		
		public ChartDrawingObjectHandle( ChartDrawingObject cdo, ChartPane pane )
		{
			DrawingObject = cdo;
			_pane = pane;
			_rect = new Rectangle();
			_rect.Width = 8; _rect.Height = 8;
			pane.AddElement( _rect );
			// A new handle starts hidden; callers show it through IsVisible.
			IsVisible = false;
		}
		
		public ChartPane Pane
		{
			get { return _pane; }
			internal set { _pane = value; }
		}
		
		public HandleType HandleType { get; set; }
		
		public ChartDrawingObject DrawingObject { get; set; }
		
		public DateTime Date
		{
			get { return _date; }
			set
			{
				_date = value;
				Reposition();
			}
		}

		public double BaseValue
		{
			get { return _baseValue; }
			internal set { _baseValue = value; }
		}
		
		public double Value
		{
			get
			{
        double val = BaseValue;
	      // Snapping keeps the point on the bar's prices. For example, with low 10, high 12, open
	      // 10.5 and close 11.8, a base of 13 gives 12, and a base of 11 gives 10.5 because it is
	      // nearer the open. A tie picks the close. Any exception leaves the unsnapped value.
	      if( SnapToPrice )
	      {
		      try
		      { 
			      if ( Bar >= 0 && DrawingObject.Pane.IsPricePane )
			      {
				      int n = Bar;
				      WealthLab.Bars bars = DrawingObject.Bars;
				      if (val < bars.Low[n])
					      val = bars.Low[n];
				      else if (val > bars.High[n])
					      val = bars.High[n];
				      else
				      {
					      double openDistance = Math.Abs(bars.Open[n] - val);
					      double closeDistance = Math.Abs(bars.Close[n] - val);
					      val = openDistance < closeDistance ? bars.Open[n] : bars.Close[n];
				      }
			      }
		      }
		      catch
		      { // col may not exist
		      }
	      }
	      return val;
			}
			set
			{
				BaseValue = value;
				Reposition();
			}
		}
		
		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				_isVisible = value;
				if (_rect != null)
         	_rect.Visibility = IsVisible ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		
		public int Bar
		{
			get
			{
				// -1 means the handle has no chart to place it on.
				if (_pane == null || _pane.Chart == null)
					return -1;

				var x = _pane.Chart.XAxis.ConvertToX(Date);
				var bar = _pane.Chart.XAxis.ConvertToBar(x);
				return bar;
			}
		}
		
		public double X
		{
			get
			{
				if (Bar == -1) return -1;
				return _pane.Chart.ConvertDateToX(Date);
			}
		}
		
		public double XProjected
		{
			get
			{
				var x = X;
				if (x >= 0)
					return x;
				
				var ob = this.DrawingObject;
				var bars = ob.Bars;
				
				// Off-screen bars are projected at BarSpacing per bar, e.g. StartBar 100, Bar 95
				// and spacing 6 give -30.
				if (Bar < ob.ChartHost.StartBar)
					return -(ob.ChartHost.StartBar - Bar) * ob.ChartHost.BarSpacing;
				else if (Bar > ob.ChartHost.EndBar)
					return (Bar - ob.ChartHost.EndBar) * ob.ChartHost.BarSpacing;
				return -1;
			}
		}
		
		public double Y
		{
			get { return _pane.ConvertValueToY(Value); }
		}
		
		public bool SnapToPrice { get; set; }
		
		public bool IsMouseOver(double x, double y)
		{
			// A point hits when it lies within 6 px of the handle centre in each direction, after
			// y is shifted up by 4.
			y -= 4;
			if( this.Bar == -1 ) return false;
			if( Math.Abs( x - X ) > 6 ) return false;
			if( Math.Abs( y - Y ) > 6 ) return false;
			return true;
		}
		
		public void Reposition()
		{
			if( _stroke == null ) _stroke = new SolidColorBrush( Colors.Black );
			if( _fill == null ) _fill = new SolidColorBrush( Colors.Gray );
			
			_rect.Stroke = _stroke;
			_rect.Fill = _fill;
			// Subtracting 4 centres the 8-pixel square on the point.
			Canvas.SetLeft( _rect, X - 4 );
			try
			{
				Canvas.SetTop( _rect, Pane.ConvertValueToY( Value ) - 4 );
			}
	    catch
			{ // Sometimes can fail due to a bad Y value.
			}
			
			Canvas.SetZIndex( _rect, 100 );
			Pane.AddElement( _rect, true );
		}
		
		public void Render()
		{
			this.Pane.AddElement( this._rect );
			Reposition();
		}
	}
}
