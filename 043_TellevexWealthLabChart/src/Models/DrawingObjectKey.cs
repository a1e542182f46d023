/*
 * Immutable value pairing a symbol with a BarDataScale built from a scale type and an interval,
 * each read through a property.
 */
using Tellevex.WealthLab.Enums;

namespace Tellevex.WealthLab.Chart.Models
{
	internal struct DrawingObjectKey
	{
		readonly BarDataScale _bds;
		readonly string _symbol;
		
		internal DrawingObjectKey ( string symbol, BarScaleType scale, int interval )
		{
			_symbol = symbol;
			_bds = new BarDataScale ( scale, interval );
		}
		
		public string Symbol
		{
			get { return _symbol; }
		}
		
		public BarDataScale Scale
		{
			get { return _bds; }
		}
	}
}
