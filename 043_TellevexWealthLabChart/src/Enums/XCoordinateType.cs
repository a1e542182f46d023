namespace Tellevex.WealthLab.Chart.Enums
{
	/// <summary>
	/// Absolute is a screen position, while Bar and Date anchor to data. Chart is another name
	/// for Absolute (a position on the chart) and DateTime for Date, used by glyphs.
	/// </summary>
	public enum XCoordinateType
	{
		Absolute,
		Bar,
		Date,
		Chart = Absolute,
		DateTime = Date
	}	
}
