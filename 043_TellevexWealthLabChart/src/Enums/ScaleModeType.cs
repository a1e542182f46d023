namespace Tellevex.WealthLab.Chart.Enums
{
	/// <summary>
	/// How the value axis maps prices to vertical positions.
	/// </summary>
	public enum ScaleModeType
	{
		Linear,
		Log,
		Percent,
		Dual
	}
}
