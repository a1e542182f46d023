/*
 * Reports the fixed window rules for the multi-trade tool to the hosting shell. The tool can be
 * closed, floated, maximized, minimized and resized in both directions, but it cannot be docked,
 * linked or collapsed. It is exported to MEF as an IControlProperties with shared creation, so
 * every importer receives the same instance.
 */
using Tellevex.Kali.CommonUI.Services;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using System.ComponentModel.Composition;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof (IControlProperties))]
	public class MultiTradeControlProperties : IControlProperties
	{
		#region IControlProperties Members

		public bool CanClose
		{
			get { return true; }
		}

		public bool CanDock
		{
			get { return false; }
		}

		public bool CanFloat
		{
			get { return true; }
		}

		public bool CanLink
		{
			get { return false; }
		}

		public bool CanMaximize
		{
			get { return true; }
		}

		public bool CanMinimize
		{
			get { return true; }
		}

		public bool CanResizeHorizontally
		{
			get { return true; }
		}

		public bool CanResizeVertically
		{
			get { return true; }
		}

		public bool CanCollapse
		{
			get { return false; }
		}

		public string ContractName
		{
			get { return "MultiTradeView"; }
		}

		public string DisplayName
		{
			get { return "MULTI-TRADE"; }
		}

		public string HeaderContractName
		{
			get { return "MultiTradeHeader"; }
		}

		public Size InitialSize
		{
			// The starting size of 976 by 326 is larger than the 460 by 240 minimum in both
			// dimensions.
			get { return new Size(976, 326); }
		}

		public int MaxInstanceCount
		{
			// A value of 1 caps this tool at a single instance, while the directed-trade tool
			// returns int.MaxValue.
			get { return 1; }
		}

		public Size MinimumSize
		{
			get { return new Size(460, 240); }
		}

		public double CollapsedHeight
		{
			get { return double.NaN; }
		}

		#endregion
	}
}
