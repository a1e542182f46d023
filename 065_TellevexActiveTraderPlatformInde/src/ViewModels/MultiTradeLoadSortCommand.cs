using System;
using System.Windows;
using System.Windows.Automation.Peers;
using Telerik.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
	/// <summary>
	/// Populate the grid view when data source changed.
	/// </summary>
	public class MultiTradeLoadSortCommand : Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands.BaseCommand
	{
		#region Member Variables

		/// <summary>
		/// The last column
		/// </summary>
		private const string LastColumn = "Last";

		/// <summary>
		/// The chg column
		/// </summary>
		private const string ChgColumn = "Chg";

		/// <summary>
		/// The bid column
		/// </summary>
		private const string BidColumn = "Bid";

		/// <summary>
		/// The ask column
		/// </summary>
		private const string AskColumn = "Ask";
		
		/// <summary>
		/// The viewmodel
		/// </summary>
		private BaseMultiTradeViewModel _viewModel;

		/// <summary>
		/// The layout command
		/// </summary>
		private MultiTradeLayoutCommand _layoutCommand;

		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="MultiTradeLoadSortCommand" /> class.
		/// </summary>
		/// <param name="viewModel">The view model.</param>
		public MultiTradeLoadSortCommand(BaseMultiTradeViewModel viewModel)
		{
			this._viewModel = viewModel;
			this._layoutCommand = new MultiTradeLayoutCommand(viewModel);
		}

		#endregion

		#region BaseCommand Members

		/// <summary>
		/// Returns a value indicating if the command can be executed
		/// </summary>
		/// <param name="parameter">The argument being passed to the method</param>
		/// <returns>True if the command can be executed, false otherwise</returns>
		public override bool CanExecute(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Executes the Command. 
		/// </summary>
		/// <param name="parameter">The argument being passed to the executing method</param>
		public override void Execute(object parameter)
		{
			// Preferences are created on each run, so widths saved since the last load are
			// applied.
			IMultiTradePreferences multitTradePreferences = Kali.Common.Util.ClassFactory.CreateInstance<IMultiTradePreferences>();
			RadGridView gridView = (RadGridView)parameter;
			foreach (MultiTradeSortPreferences prefs in multitTradePreferences.ColumnPreferences)
			{
				// A saved name with no matching column gives a null column, which is skipped along
				// with any width of zero or less, so the grid keeps its own width.
				GridViewColumn column = gridView.Columns[prefs.ColumnName];
				if (column != null && prefs.ColumnWidth > 0)
				{
					column.Width = prefs.ColumnWidth;
				}
			}
			// Selection is posted to the UI queue so it runs after the grid has processed its
			// current items; with several trades nothing starts selected.
			if (_viewModel.Trades.Count > 1)
			{
				Kali.Common.Util.UISync.Post(() => _viewModel.ClearSelection(gridView));
			}
			else if (_viewModel.Trades.Count == 1)
			{
				// A single trade is read inside the posted action, so the list is indexed only
				// when the action runs.
				Kali.Common.Util.UISync.Post(() =>
				{
					var item = _viewModel.Trades[0];
					_viewModel.SelectThisItem(gridView, item);
				});
			}
			// Layout runs last, after the widths are set and while the selection is still queued.
			_layoutCommand.Execute(parameter);
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Executes application-defined tasks associated with freeing, releasing, or
		/// resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// The view model is dropped before the layout command is disposed, and the layout
			// command is released only after its own Dispose.
			this._viewModel = null;
			this._layoutCommand.Dispose();
			this._layoutCommand = null;
		}

		#endregion
	}
}
