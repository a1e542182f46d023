/*
 * Event data holding a symbol string and a flag for whether it is the primary symbol. Both are
 * fixed at construction.
 */
using System;

namespace Tellevex.WealthLab.Chart.Events
{
	public class SymbolEventArgs : EventArgs
	{
		private readonly bool _isPrimary;
		private readonly string _symbol;

		public SymbolEventArgs(string symbol, bool isPrimary) 
		{
			_symbol = symbol;
			_isPrimary = isPrimary;
		}

		public string Symbol
		{
			get { return _symbol; }
		}

		public bool IsPrimary
		{
			get { return _isPrimary; }
		}
	}
}
