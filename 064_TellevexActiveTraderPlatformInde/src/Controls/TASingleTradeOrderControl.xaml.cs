/*
 * Code-behind for a WPF user control that shares its namespace with the other control; all layout
 * and bindings live in the XAML, and the constructor's only job is to load them, leaving no
 * fields, events or call order to manage.
 */
using System.Windows;
using System.Windows.Controls;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
	/// <summary>
	/// The TASingleTradeOrderControl control represents TradeArmor's single-legged trade confirmation component.
	/// This control is designed to work specifically in Active Trader applications.
	/// </summary>
	public partial class TASingleTradeOrderControl : UserControl
	{
		#region Public Constructors

		/// <summary>
		/// Creates a new instance of the TASingleTradeOrderControl object.
		/// </summary>
		public TASingleTradeOrderControl()
			: base()
		{
			// Builds the control's XAML-defined visual tree; without this call the control would
			// render empty.
			InitializeComponent();
		}

		#endregion Public Constructors
	}
}
