/*
 * Direction of a pivot point, which is either Up or Down.
 */
namespace Tellevex.WealthLab.Chart.IndicatorHelpers
{
	public enum PivotPointDirection
	{
		Up,
		Down
	}
}
