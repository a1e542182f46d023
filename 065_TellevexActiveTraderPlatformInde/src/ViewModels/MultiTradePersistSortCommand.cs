using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using System.ComponentModel.Composition;
using Telerik.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	/// <summary>
	/// Persists the sorting and column reorder changed to multitrade widget's preferences
	/// </summary>
	[Export(typeof(IMultiTradePersistSortCommand))]
	public class MultiTradePersistSortCommand : BaseCommand, IMultiTradePersistSortCommand
	{
		/// <summary>
		/// multi trade preferences
		/// </summary>
		IMultiTradePreferences _multiTradePreferences;

		/// <summary>
		/// Initializes a new instance of the MultiTradePersistSortCommand class.
		/// </summary>
		[ImportingConstructor]
		public MultiTradePersistSortCommand(IMultiTradePreferences multiTradePreferences)
		{
			_multiTradePreferences = multiTradePreferences;
		}

		/// <summary>
		/// Determines if the command can be executed
		/// </summary>
		/// <param name="parameter">The parameter</param>
		/// <returns>true if the command can be executed, false otherwise</returns>
		public override bool CanExecute(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Gets executed when function <code>CanExecute()</code> return true.
		/// </summary>
		/// <param name="parameter">The parameter</param>
		public override void Execute(object parameter)
		{
			// The parameter must be the grid's sorted event arguments whose source is the grid;
			// anything else throws an invalid cast.
			GridViewSortedEventArgs e = (GridViewSortedEventArgs)parameter;
			RadGridView gridView = (RadGridView)(e.Source);
			// Each item takes its position in the sorted view, so with items A, B and C sorted to
			// C, A, B the display orders become 2, 0 and 1.
			for (int i = 0; i < gridView.Items.Count; i++)
			{
				// Every row in the grid must be a MultiTradeItem.
				MultiTradeItem item = (MultiTradeItem)gridView.Items[i];
				item.DisplayOrder = i;
			}
			// Preferences are updated once, after every display order has been written.
			_multiTradePreferences.Update();
		}

		/// <summary>
		/// Executes application-defined tasks associated with freeing, releasing, or
		/// resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			_multiTradePreferences = null;
		}
	}
}
