/*
 * Produces one x-axis tick each time the calendar year changes across the visible point-and-figure
 * columns, with YearLabels holding the matching year text in the same order. Each call clears the
 * labels from the previous call, so ticks and labels stay paired only until the next call.
 */
using System.Collections.Generic;
using Tellevex.WealthLab.Chart.Contracts;

namespace Tellevex.WealthLab.Chart.Models
{
	public class PnFXAxisLabelCalculator : IXAxisTickCalculator
	{
		private IList<string> _yearLabels = new List<string>();

		public IList<double> CalculateTicks(IXAxis axis)
		{
			_yearLabels.Clear();

			PnFXAxis xaxis = axis as PnFXAxis;
			var ticks = new List<double>();
			PnFBars bars = xaxis.PnFBars;
			if (bars == null || bars.Count == 0)
				return ticks;

			int minBarIndex = xaxis.AxisMinBarIndex;
			int maxBarIndex = xaxis.AxisMaxBarIndex;
			if (minBarIndex < 0 || minBarIndex >= xaxis.PnFBars.Count ||
				maxBarIndex < 0 || maxBarIndex >= xaxis.PnFBars.Count || minBarIndex > maxBarIndex)
			{
				{
					return ticks;
				}
			}

			// The reference year comes from the column just before the window, so a year already
			// shown to its left gets no tick. At index 0 the first column's own start year is
			// used, so that year gets no tick either.
			int preYear = 0;		
			if (minBarIndex == 0)
			{
				preYear = bars[minBarIndex].StartDate.Year;
			}
			else
			{
				preYear = bars[minBarIndex - 1].EndDate.Year;
			}

			for (int i = minBarIndex; i <= maxBarIndex; i++)
			{
				var startYear = bars[i].StartDate.Year;
				var endYear = bars[i].EndDate.Year;
				// A column spanning several years adds at most one tick, labelled with the first
				// year after preYear, and preYear then jumps to the column's end year. Example:
				// preYear Y and a column from Y+1 to Y+3 give the label Y+1 and preYear Y+3.
				for (int j = startYear; j <= endYear; j++)
				{
					if (j > preYear)
					{
						ticks.Add(xaxis.ConvertToX(i));
						_yearLabels.Add(j.ToString());
						preYear = endYear;
						break;
					}
				}
				
			}			

			return ticks;
		}

		public IList<string> YearLabels
		{
			get { return _yearLabels; }
		}
	}
}
