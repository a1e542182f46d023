namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
	using System.Windows;
	using System.Windows.Media.Animation;
	using Telerik.Windows.Controls;

	/// <summary>
	/// Context menu shown on the chart.
	/// </summary>
	public partial class ChartContextMenu : RadContextMenu
	{
        #region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ChartContextMenu"/> class.
		/// </summary>
		public ChartContextMenu()
		{
			// Builds the buy, sell, option, strategy, alert and float items declared in the XAML.
			this.InitializeComponent();
		}
		#endregion
    }
}
