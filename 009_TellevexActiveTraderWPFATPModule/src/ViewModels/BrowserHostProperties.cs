using System;
using System.ComponentModel.Composition;
using System.Windows;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.ViewModels
{
	/// <summary>
	/// Exported as a shared MEF part under IControlProperties, so one instance of these settings
	/// serves every BrowserHost panel; the values are constant, so sharing has no per-panel effect.
	/// </summary>
	[Export(typeof(IControlProperties))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class BrowserHostProperties : IControlProperties
	{
		/// <summary>
		/// ContractName
		/// </summary>
		public string ContractName => "BrowserHost";

		/// <summary>
		/// Null header contract name; this class gives no separate header contract for the panel.
		/// </summary>
		public string HeaderContractName => null;
		/// <summary>
		/// CanClose
		/// </summary>
		public bool CanClose => true;

		/// <summary>
		/// CanCollapse
		/// </summary>
		public bool CanCollapse => false;

		/// <summary>
		/// CanDock
		/// </summary>
		public bool CanDock => false;

		/// <summary>
		/// Indicates whether this control can be allowed to float.
		/// </summary>
		public bool CanFloat => false;

		/// <summary>
		/// CanLink
		/// </summary>
		public bool CanLink => false;

		/// <summary>
		/// CanMaximize
		/// </summary>
		public bool CanMaximize => true;

		/// <summary>
		/// CanMinimize
		/// </summary>
		public bool CanMinimize => true;

		/// <summary>
		/// CanResizeHorizontally
		/// </summary>
		public bool CanResizeHorizontally => true;

		/// <summary>
		/// CanResizeVertically
		/// </summary>
		public bool CanResizeVertically => true;

		/// <summary>
		/// CollapsedHeight
		/// </summary>
		public double CollapsedHeight => Double.NaN;
		/// <summary>
		/// DisplayName
		/// </summary>
		public string DisplayName => "Active Trader Pro®";

		/// <summary>
		/// InitialSize
		/// </summary>
		public Size InitialSize => new Size(1000, 600);

		/// <summary>
		/// MinimumSize
		/// </summary>
		public Size MinimumSize => new Size(100, 100);
		/// <summary>
		/// MaxInstanceCount
		/// </summary>
		public int MaxInstanceCount => Int32.MaxValue;
	}
}
