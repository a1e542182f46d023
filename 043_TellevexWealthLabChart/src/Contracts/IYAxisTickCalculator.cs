/*
 * Computes a list of tick values for a given vertical axis.
 */
using System.Collections.Generic;

namespace Tellevex.WealthLab.Chart.Contracts
{
	public interface IYAxisTickCalculator
	{
		IList<double> CalculateTicks(IYAxis axis);
	}
}
