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
		Value,
		// The tax-lot glyphs' name for High: placed above the bar like the fundamental glyphs.
		LowHigh = High
	}
}
