/*
 * Event data carrying a single bar number that is fixed at construction.
 */
using System;

namespace Tellevex.WealthLab.Chart.Events
{
	public class BarNumberEventArgs : EventArgs
	{
		private readonly int _bar;

		public BarNumberEventArgs(int bar)
		{
			_bar = bar;
		}

		public int Bar
		{
			get { return _bar; }
		}
	}
}
