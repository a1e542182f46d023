using System;

using Tellevex.WealthLab.Chart.Enums;

namespace Tellevex.WealthLab.Chart.Models
{
	/// <summary>
	/// A Y coordinate type object that can be used to convert any input into a y coordinate with
	/// minimum amount complexity.
	/// </summary>
	public class YCoordinate
	{
		/// <summary>
		/// Only the type is set; Y and Value stay zero.
		/// </summary>
		internal YCoordinate(YCoordinateType type)
		{
			Type = type;
		}

		/// <summary>
		/// An absolute coordinate holds a pixel Y; Value stays zero.
		/// </summary>
		internal YCoordinate(
			double y)
		{
			Y = y;
			Type = YCoordinateType.Absolute;
		}

		internal YCoordinate(double value, YCoordinateType type = YCoordinateType.Value)
		{
			Value = value;
			Type = YCoordinateType.Value;
		}

		public YCoordinateType Type { get; private set; }
		public double Y { get; private set; }
		public double Value { get; private set; }
    }
}
