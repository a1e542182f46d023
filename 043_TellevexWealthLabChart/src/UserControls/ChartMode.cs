namespace Tellevex.WealthLab.Chart.UserControls
{
	/// <summary>
	/// Current mouse interaction mode, deciding how input is handled.
	/// </summary>
	public enum ChartMode
	{
		Normal,
		DragScroll,
		DragHandle,
		Draw,
		CrossHair,
		Zoom,
		Erase,
		// The name the chart hosts' eraser tool uses.
		EraserTools = Erase
	}
}
