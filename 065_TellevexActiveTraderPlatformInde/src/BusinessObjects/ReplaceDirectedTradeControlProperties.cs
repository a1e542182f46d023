/*
 * Reports the fixed window rules for the directed-trade tool used on replace tickets. The tool can
 * be closed, floated, linked, minimized and resized vertically, but it cannot be docked,
 * maximized, resized horizontally or collapsed. Like the multi-trade tool, it is exported once,
 * shared, as an IControlProperties.
 */
using Tellevex.Kali.CommonUI.Services;
using System.ComponentModel.Composition;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof (IControlProperties))]
	public class ReplaceDirectedTradeControlProperties : IControlProperties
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
			get { return true; }
		}

		public bool CanMaximize
		{
			get { return false; }
		}

		public bool CanMinimize
		{
			get { return true; }
		}

		public bool CanResizeHorizontally
		{
			// Only vertical resizing is reported, so of the 552 by 488 starting size only the 488
			// height is declared adjustable.
			get { return false; }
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
			get { return "ReplaceDirectedTradeView"; }
		}

		public string DisplayName
		{
			get { return "DIRECTED TRADE"; }
		}

		public string HeaderContractName
		{
			get { return "DirectedTradeHeader"; }
		}

		public Size InitialSize
		{
			get { return new Size(552, 488); }
		}

		public int MaxInstanceCount
		{
			// int.MaxValue sets no practical limit on the number of open instances.
			get { return int.MaxValue; }
		}


		public Size MinimumSize
		{
			get { return new Size(100,100);}
		}

		public double CollapsedHeight
		{
			get { return double.NaN; }
		}

		#endregion
	}
}
