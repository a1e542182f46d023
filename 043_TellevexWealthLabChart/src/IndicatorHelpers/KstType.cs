namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
	/// <summary>
	/// Selects the period set used for the KST indicator.
	/// </summary>
	public enum KSTType
	{
		ShortTerm,
		IntermediateTerm,
		LongTerm
	}
}
