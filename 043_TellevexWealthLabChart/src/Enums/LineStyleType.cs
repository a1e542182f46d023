namespace Tellevex.WealthLab.Chart.Enums
{
	/// <summary>
	/// Explicit values keep line styles stable if stored; Histogram draws bars.
	/// </summary>
	public enum LineStyleType
	{
		Solid = 0,
		Dotted = 1,
		Dashed = 2,
		Histogram = 3,
		// Used by the chart hosts' dash-array converter (drawn there like Solid); the series styles do not take it.
		NoLine = 4,
	}
}
