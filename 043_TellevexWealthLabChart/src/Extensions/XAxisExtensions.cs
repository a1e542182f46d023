/*
 * Turns a time into a bar index in two steps: first the time to its x position on the axis, then
 * that x position to a bar.
 */
using System;
using Tellevex.WealthLab.Chart.Contracts;

namespace Tellevex.WealthLab.Chart.Extensions
{
	public static class XAxisExtensions
	{
		public static int ConvertToBar(this IXAxis xAxis, DateTime time)
		{
			double x = xAxis.ConvertToX(time);
			return xAxis.ConvertToBar(x);
		}
	}
}
