namespace Tellevex.WealthLab.Chart.Enums
{
	/// <summary>
	/// How the value axis maps prices to vertical positions.
	/// The chart hosts name the same four modes in their settings and toolbars under other names,
	/// which are kept as aliases: a price axis (Normal, Price, LinearAxis, AbsoluteValue, Dollars),
	/// a logarithmic one (Logarithmic, LogAxis), percent from the first visible bar, the axis on
	/// which comparisons are aligned (PercentAxis, OnePercent, AlignedComparison,
	/// IndexedToFirstVisible), and two axes side by side (DualAxis, DualAxisComparison, LinearLog).
	/// </summary>
	public enum ScaleModeType
	{
		Linear,
		Log,
		Percent,
		Dual,
		Normal = Linear,
		Price = Linear,
		LinearAxis = Linear,
		AbsoluteValue = Linear,
		Dollars = Linear,
		Logarithmic = Log,
		LogAxis = Log,
		PercentAxis = Percent,
		OnePercent = Percent,
		AlignedComparison = Percent,
		IndexedToFirstVisible = Percent,
		DualAxis = Dual,
		DualAxisComparison = Dual,
		LinearLog = Dual
	}
}
