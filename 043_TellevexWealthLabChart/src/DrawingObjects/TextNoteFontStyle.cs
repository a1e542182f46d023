/*
 * Lists the three font styles of text notes: normal, bold, italic.
 */
using System.Windows;
using Tellevex.WealthLab.Chart.Contracts;


namespace Tellevex.WealthLab.Chart.DrawingObjects
{
	public enum TextNoteFontStyle
	{
		Normal,
		Bold,
		Italic
	}
}
