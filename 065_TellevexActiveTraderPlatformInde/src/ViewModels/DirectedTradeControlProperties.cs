/*
 * Supplies constant window-behavior settings for a directed-trade panel as a single shared MEF
 * export of IControlProperties. The panel can close, float, link, minimize and resize vertically,
 * but cannot dock, maximize, collapse or resize horizontally.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	/// <summary>
	/// Shared policy gives one instance per container; since every getter returns a constant,
	/// sharing changes nothing.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IControlProperties))]
	public class DirectedTradeControlProperties : IControlProperties
	{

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
			get { return "DirectedTradeView"; }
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
			// Width 552 by height 488.
			get { return new Size(552, 488); }
		}
		public int MaxInstanceCount
		{
			get { return int.MaxValue; }
		}
		public Size MinimumSize
		{
			get { return new Size(100, 100); }
		}
		public double CollapsedHeight
		{
			// NaN is unequal to every value, itself included, so callers must test it with
			// double.IsNaN.
			get { return double.NaN; }
		}
	}

}
