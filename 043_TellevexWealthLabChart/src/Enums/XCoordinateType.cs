namespace Tellevex.WealthLab.Chart.Enums
{
	/// <summary>
	/// Absolute is a screen position, while Bar and Date anchor to data.
	/// </summary>
	public enum XCoordinateType
	{
		Absolute,
		Bar,
		Date
	}	
}
