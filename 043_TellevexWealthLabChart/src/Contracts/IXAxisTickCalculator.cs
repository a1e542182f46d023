/*
 * Computes a list of tick values for a given horizontal axis.
 */
using System.Collections.Generic;

namespace Tellevex.WealthLab.Chart.Contracts
{
	public interface IXAxisTickCalculator
	{
		IList<double> CalculateTicks(IXAxis axis);
	}
}
