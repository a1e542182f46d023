/*
 * Contract for a horizontal chart axis that converts between pixel X positions, bar indexes and
 * dates, within a settable date range, and raises ScaleChanged.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.WealthLab.Chart.Contracts
{
	public interface IXAxis
	{
		int AxisMaxBarIndex { get; }
		int AxisMinBarIndex { get; }
		
		double BarWidth { get; }
		
		double Width { get; }
		DateTime Minimum { get; }
		DateTime Maximum { get; }

		event EventHandler ScaleChanged;
		
		void SetMinMax(DateTime min, DateTime max);
		int ConvertToBar(double x);
		DateTime ConvertToDateTime(double x);
		double ConvertToX(DateTime date);
		double ConvertToX(int bar);

		IList<double> CalculateTicks(IXAxisTickCalculator calculator);
	}
}
