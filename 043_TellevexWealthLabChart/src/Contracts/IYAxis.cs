/*
 * Contract for a vertical value axis that converts values to Y coordinates and back, within a
 * settable minimum-maximum range, and raises ScaleChanged.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.WealthLab.Chart.Contracts
{
	public interface IYAxis
	{
		double Minimum { get; }
		double Maximum { get; }
		double Height { get; }

		double ConvertToY(double value);
		double ConvertToValue(double y);

		void SetMinMax(double min, double max);
		event EventHandler ScaleChanged;
		IList<double> CalculateTicks(IYAxisTickCalculator calculator);
	}
}
