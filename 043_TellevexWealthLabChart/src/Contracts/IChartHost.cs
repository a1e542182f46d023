using System;
using System.Windows.Media;
using Tellevex.WealthLab.Chart.DrawingObjects;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.Contracts
{
	public interface IChartHost
	{
		/// <summary>
		/// Horizontal distance between neighbouring bars, shared by the X conversion methods.
		/// </summary>
		double BarSpacing { get; }
		
		//the background color of the ChartHost
		Color BackgroundColor { get; }
		
		Bars BaseBars { get; }

		/// <summary>
		/// StartBar and EndBar bound the bars currently visible in the host.
		/// </summary>
		int StartBar { get;}
		
		int EndBar { get;}

		// the brush used to draw up bars
		Brush UpBarsBrush { get; }
		
		// the brush used to draw down bars
		Brush DownBarsBrush { get; }
		
		// the style of the current chart
		ChartStyle ChartStyle { get; }

		IXAxis XAxis { get; }
		
		// the methods used to convert between Bar and the visual X coordinate
		double ConvertBarToX(int bar);
		/// <summary>
		/// Inverse of ConvertBarToX, rounding an X position to a whole bar index.
		/// </summary>
		int ConvertXToBar(double xCoordinate);
		double GetBarWidth(int bar);
		
		double ConvertDateToX(DateTime dt);
		
		/// <summary>
		/// Resolves an XCoordinate whose type may be absolute, bar or date.
		/// </summary>
		double ConvertToX(XCoordinate coord);
	}
}
