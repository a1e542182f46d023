/*
 * Event data pairing an indicator descriptor with an IndicatorHelper. Both are stored exactly as
 * passed, including null, and can only be read afterwards.
 */
using System;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.WealthLab.Chart.Events
{
	public class IndicatorEventArgs : EventArgs
	{
		private readonly IndicatorDescriptor _descriptor;
		private readonly IndicatorHelper _helper;

		public IndicatorEventArgs(IndicatorDescriptor descriptor, IndicatorHelper helper)
		{
			_descriptor = descriptor;
			_helper = helper;
		}

		public IndicatorDescriptor Descriptor
		{
			get { return _descriptor; }
		}

		public IndicatorHelper Helper
		{
			get { return _helper; }
		}
	}
}
