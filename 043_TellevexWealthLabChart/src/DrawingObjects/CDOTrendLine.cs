/*
 * Draws a trend line between two handles and puts a small label beside the right handle with the
 * percentage change from the left handle's value to the right's. Render builds that label and
 * places it, and Update places it again after every redraw. Outside point-and-figure style,
 * drawing and hit testing go to the line-based base class. In point-and-figure style the base
 * class is still used while both handle dates fall inside the span covered by the point-and-figure
 * bars. Otherwise the line ends are pinned to the axis edges and hit testing runs against the
 * drawn line's own coordinates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Contracts;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.DrawingObjects
{
	public class CDOTrendLine : CdoLineBased
	{
		/// <summary>
		/// Stays null until Render runs, so PositionPercentage does nothing for calls made before
		/// the first Render.
		/// </summary>
		private TextBlock _tbkPercentage = null;

		public CDOTrendLine(ChartPane pane, DateTime startPointTime, double startPointValue, DateTime endPointTime, double endPointValue)
		 : base(pane, startPointTime, startPointValue, endPointTime, endPointValue) 
		{
		}

        public override void Render(int startBar, int endBar, ChartPane pane)
		{
			base.Render(startBar, endBar, pane);
			_tbkPercentage = new TextBlock();
			// The label colour is read from Color at render time, so a later colour change reaches
			// the label only through another Render.
			_tbkPercentage.Foreground = new SolidColorBrush(this.Color);
			_tbkPercentage.FontSize = 9;
			pane.AddElement(_tbkPercentage);
			PositionPercentage();
		}

		public override void Update()
		{
			if (Pane.Chart.IsPnFChartStyle)
			{
				DrawPnfTrendLine();
			}
			else
			{
				base.Update();
			}
			// This runs after both drawing paths so the label follows the right handle wherever it
			// was moved.
			PositionPercentage();
		}

		public override bool IsMouseOver(double x, double y, int bar)
		{
            if (Pane.Chart.IsPnFChartStyle)
            {
                return CheckMouseOverInPnfChart(x, y, bar);
            }
            return base.IsMouseOver(x, y, bar);
		}

		private void PositionPercentage()
		{
			// The label text and position change only when both handles have a non-negative Bar;
			// otherwise the last text and position stay.
			if (_tbkPercentage != null && LeftHandle.Bar >= 0)
			{
				double valueLeft = LeftHandle.Value;
				if (RightHandle.Bar >= 0)
				{
					double valueRight = RightHandle.Value;
					double abs = valueRight - valueLeft;
					// Change is measured relative to the left value. For example, left 50 and
					// right 55 give abs 5, then 5 * 100 / 50 = 10, shown as "10.00%" (N2
					// formatting follows the current culture).
					double percentage = abs * 100 / valueLeft;
					_tbkPercentage.Text = percentage.ToString("N2") + "%";

					// Places the label 12 pixels left of and 4 pixels below the right handle.
					Canvas.SetLeft(_tbkPercentage, RightHandle.X - 12);
					Canvas.SetTop(_tbkPercentage, RightHandle.Y + 4);
				}
			}
		}

		/// <summary>
		/// Render the trend line specifically for the Point and Figure chart style
		/// </summary>
		private void DrawPnfTrendLine()
		{
			if (Line == null)
			{
				return;
			}
			
			// The covered span runs from the first bar's StartDate to the last bar's EndDate.
			int count = Pane.Chart.PnFBars.Count;
			DateTime startPnfBarDate = Pane.Chart.PnFBars[0].StartDate;
			DateTime endPnfBarDate = Pane.Chart.PnFBars[count - 1].EndDate;

			// Only BaseHandle is tested against the start and only EndHandle against the end.
			if ((this.BaseHandle.Date >= startPnfBarDate) && (this.EndHandle.Date <= endPnfBarDate))
			{
				base.Update();
				return;
			}

			// A handle dated before the first bar is pinned to x = 0, and one dated after the last
			// bar is pinned to the x-axis width. The Y values below are converted from the handle
			// values without any pinning.
			if (this.BaseHandle.Date < startPnfBarDate)
			{
				Line.X1 = 0;
			}
			else
			{
				double left = ChartHost.ConvertDateToX(this.BaseHandle.Date);
				Line.X1 = left;
			}

			if (this.EndHandle.Date > endPnfBarDate)
			{
				Line.X2 = 0 + Pane.Chart.XAxis.Width;
			}
			else
			{
				double right = ChartHost.ConvertDateToX(this.EndHandle.Date);
				Line.X2 = right;
			}
			Line.Y1 = Pane.ConvertValueToY(this.BaseHandle.Value);
			Line.Y2 = Pane.ConvertValueToY(this.EndHandle.Value);

			// The hover line is only created when the effect is visible, but UpdateHoverLine runs
			// either way.
			if (HoverEffectVisible)
			{
                CreateHoverLine();
			}
			UpdateHoverLine();
		}

		/// <summary>
		/// Check whether the mouse cursor is over the drawing object for a Point and Figure chart style
		/// </summary>
		private bool CheckMouseOverInPnfChart(double x, double y, int bar)
		{
			int count = Pane.Chart.PnFBars.Count;
			DateTime startPnfBarDate = Pane.Chart.PnFBars[0].StartDate;
			DateTime endPnfBarDate = Pane.Chart.PnFBars[count - 1].EndDate;

			if ((this.BaseHandle.Date >= startPnfBarDate) && (this.EndHandle.Date <= endPnfBarDate))
			{
				return base.IsMouseOver(x, y, bar);
			}

			// Outside the covered span, a hit is decided against the line's current X1/Y1/X2/Y2
			// rather than by the base class.
			bool isMouseOver = CheckMouseOverLine(x, y);
			if (isMouseOver)
			{
				int startBar = ChartHost.XAxis.ConvertToBar(BaseHandle.X);
				int endBar = ChartHost.XAxis.ConvertToBar(EndHandle.X);

				// MoverHandle is moved and shown only when the bar under the cursor lies between
				// the two handles' bars. The hover line is still created for any hit.
				if (bar >= startBar && bar <= endBar)
				{
					// When both handles map to one bar, there is no horizontal run to interpolate
					// along, so the mover takes the cursor's own date and value.
					if (startBar == endBar)
					{
						MoverHandle.Date = ChartHost.XAxis.ConvertToDateTime(x);
						MoverHandle.Value = Pane.ConvertYToValue(y);
					}
					else
					{
						DateTime t = ChartHost.XAxis.ConvertToDateTime(x);
						// The mover is recalculated only when the cursor's date changes. Its value
						// is taken at the x of that date on the line, so it stays on the line.
						if (MoverHandle.Date != t)
						{
							MoverHandle.Date = t;
							double valueY = CalculateYIntercept(Line.X1, Line.Y1, Line.X2, Line.Y2, ChartHost.XAxis.ConvertToX(t));
							MoverHandle.Value = Pane.ConvertYToValue(valueY);
						}
					}
					MoverHandle.IsVisible = true;
				}
				CreateHoverLine();
			}
			else
			{
				DestroyHoverLine();
			}
			return isMouseOver;
		}

		/// <summary>
		/// Check whether the mouse cursor is over my Trend line
		/// </summary>
		private bool CheckMouseOverLine(double x, double y)
		{
			// A hit is any y within 4 pixels, measured vertically, of the value
			// CalculateYIntercept returns for x.
			double valueY = CalculateYIntercept(Line.X1, Line.Y1, Line.X2, Line.Y2, x);
			return (Math.Abs(y - valueY) < 4);
		}
	}
}
