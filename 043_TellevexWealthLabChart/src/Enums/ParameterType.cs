using System;

namespace Tellevex.WealthLab.Chart.Enums
{
	/// <summary>
	/// Value kind of an indicator parameter, which decides how it is edited.
	/// </summary>
	public enum ParameterType
	{
		Color,
		DataSeries,
		Int,
		Double,
		Enum,
		LineStyle,
		Bool,
		String,
		StringReadOnly,
		Custom,
		// Other names of Color and Int used by helpers of the chart hosts.
		ColorComboBox = Color,
		Integer = Int
	} 
}
