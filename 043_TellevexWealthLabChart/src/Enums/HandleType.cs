/*
 * Distinguishes the two handle kinds, Sizer and Mover, with no other values.
 */
namespace Tellevex.WealthLab.Chart.Enums
{
	public enum HandleType
	{
		Sizer,
		Mover
	}
}
