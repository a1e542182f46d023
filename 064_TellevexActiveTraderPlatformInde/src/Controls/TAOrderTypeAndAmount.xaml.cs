/*
 * Code-behind for a WPF user control whose visual content is defined entirely in its XAML; the
 * class holds no state and adds no logic beyond loading that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
	/// <summary>
	/// The TAOrderTypeAndAmount control represents TradeArmor's order amount for single-legged trade confirmation component.
	/// </summary>
	public partial class TAOrderTypeAndAmount : UserControl
	{
		#region Public Constructors

		/// <summary>
		/// Creates a new instance of the TAOrderTypeAndAmount object.
		/// </summary>
		public TAOrderTypeAndAmount()
			: base()
		{
			// Loads the XAML content and wires up its named elements, so it must run before any
			// child element is accessed.
			InitializeComponent();
		}

		#endregion Public Constructors
	}
}
