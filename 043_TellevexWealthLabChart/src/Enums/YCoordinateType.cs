namespace Tellevex.WealthLab.Chart.Enums
{
	/// <summary>
	/// Picks a bar price field, a raw value, or an absolute position.
	/// </summary>
	public enum YCoordinateType
	{
		Absolute,
		Open,
		High,
		Low,
		Close,
		Value
	}
}
