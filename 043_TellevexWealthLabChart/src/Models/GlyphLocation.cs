/*
 * Holds the anchor point of a chart glyph. X comes from a bar index, a date or a raw number, and Y
 * comes from a coordinate type or a value. Each offset returns its internally set adjusted value
 * when one is present, and otherwise falls back to the caller's preferred value.
 */
using System;
using Tellevex.WealthLab.Chart.Enums;

namespace Tellevex.WealthLab.Chart.Models
{
	public class GlyphLocation
	{
		public GlyphLocation(int bar, YCoordinateType yCoordinateType)
		{
			X = new XCoordinate(bar);
			Y = new YCoordinate(yCoordinateType);
		}

		public GlyphLocation(double x, double y)
		{
			X = new XCoordinate(x);
			Y = new YCoordinate(y);
		}

		public GlyphLocation(DateTime date, YCoordinateType yCoordinateType)
		{
			X = new XCoordinate(date);
			Y = new YCoordinate(yCoordinateType);
		}

		/// <summary>
		/// The bar/value and date/value constructors tag Y as YCoordinateType.Value.
		/// </summary>
		public GlyphLocation(int bar, double value)
		{
			X = new XCoordinate(bar);
			Y = new YCoordinate(value, YCoordinateType.Value);
		}

		public GlyphLocation(DateTime date, double value)
		{
			X = new XCoordinate(date);
			Y = new YCoordinate(value, YCoordinateType.Value);
		}

		public XCoordinate X { get; private set; }
		public YCoordinate Y { get; private set; }

		/// <summary>
		/// XOffset
		/// </summary>
		public double PreferredXOffset { get; set; }

		/// <summary>
		/// YOffset
		/// </summary>
		public double PreferredYOffset { get; set; }

		/// <summary>
		/// XOffset
		/// </summary>
		public double XOffset
		{
			// For example, PreferredXOffset 4 with a null AdjustedXOffset gives 4, and setting
			// AdjustedXOffset to -2 gives -2 until it is reset to null.
			get { return AdjustedXOffset ?? PreferredXOffset; }
		}

		public double YOffset
		{
			get { return AdjustedYOffset ?? PreferredYOffset; }
		}

		internal double? AdjustedXOffset { get; set; }

		internal double? AdjustedYOffset { get; set; }
	}
}
