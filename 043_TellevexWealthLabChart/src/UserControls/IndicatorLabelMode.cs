/*
 * Lists the four indicator label modes: Normal, Volume, Simple, PricePane.
 */
namespace Tellevex.WealthLab.Chart.UserControls
{
	public enum IndicatorLabelMode
	{
		Normal,
		Volume,
		Simple,
		PricePane
	}
}
