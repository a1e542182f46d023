/*
 * Event data holding a list of indicator descriptors. A null argument is replaced by an empty
 * list, so handlers can loop without a null check. A non-null list is stored as given, not copied.
 */
using System.Collections.Generic;

using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

namespace Tellevex.WealthLab.Chart.Events
{
	public class ChartPaneIndicatorRemovedEventArgs : System.EventArgs
	{
		public ChartPaneIndicatorRemovedEventArgs(List<IndicatorDescriptor> removedIndicators)
		{
			if(removedIndicators == null)
			{
				this.RemovedIndicators = new List<IndicatorDescriptor>();
			}
			else
			{
				this.RemovedIndicators = removedIndicators;
			}
		}

		public List<IndicatorDescriptor> RemovedIndicators { get; private set; }
	}
}
