using System.Windows;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.WealthLab.Chart.ChartStyles
{
	/// <summary>
	/// Explicit values keep candle styles stable if the numbers are stored or cast.
	/// </summary>
	public enum CandleStyleType
	{
		Standard = 0,
		Hollow = 1,
		Solid = 2,
		// "Candlestick (Filled)" of the chart hosts.
		Filled = Solid
	}
}
