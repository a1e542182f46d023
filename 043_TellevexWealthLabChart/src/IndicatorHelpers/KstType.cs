namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
	/// <summary>
	/// Selects the period set used for the KST indicator.
	/// </summary>
	public enum KSTType
	{
		ShortTerm,
		IntermediateTerm,
		LongTerm,
		// The KST variants of the pattern-recognition (Recognia) events plotted by the chart hosts.
		KSTWeeklyContrarian,
		KSTDailyReversal,
		KSTWeeklyIdentity
	}
}
