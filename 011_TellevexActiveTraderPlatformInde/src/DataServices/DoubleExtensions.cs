using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
	public static class DoubleExtensions
	{
		/// <summary>
		/// Extension method to determine if two doubles is AlmostEqual
		/// </summary>
		/// <param name="v1">lhs</param>
		/// <param name="v2">rhs</param>
		/// <returns>true if abs(lhs-rhs) <= 0, false otherwise</returns>
		public static bool AlmostEquals(this double v1, double v2)
		{
			// With a precision of 0.0 this is true only when the difference is exactly zero, so
			// 0.1 + 0.2 against 0.3 returns false; pass a tolerance for computed values.
			return AlmostEquals(v1, v2, 0.0);
		}

		/// <summary>
		/// Extension method to determine if two doubles is AlmostEqual
		/// </summary>
		/// <param name="v1">lhs</param>
		/// <param name="v2">rhs</param>
		/// <param name="precision">precision</param>
		/// <returns>true if abs(lhs-rhs) <= precision, false otherwise</returns>
		public static bool AlmostEquals(this double v1, double v2, double precision)
		{
			// A NaN on either side makes the difference NaN and the comparison false, so NaN never
			// almost-equals anything, itself included.
			return (Math.Abs(v1 - v2) <= precision);
		}
	}
}
