/*
 * Reads a history grid's layout and stores it through the history preferences object created at
 * construction. The journaling and settlement flags are copied unchanged from the stored settings,
 * while the frozen column count, visible columns and sort order come from the grid. CanExecute is
 * true only while that preferences object exists, and Dispose clears it.
 */
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Command
{
	public class SaveHistoryPreferencesCommand : BaseCommand, ISaveHistoryPreferencesCommand
	{
		private IHistoryPreferences _preferences;

		public SaveHistoryPreferencesCommand()
		{
			_preferences = ClassFactory.CreateInstance<IHistoryPreferences>();
		}

		public override bool CanExecute(object parameter)
		{
			return _preferences != null;
		}

		public override void Execute(object parameter)
		{
			// Any parameter that is not a RadGridView, including null, makes the command do
			// nothing.
			var historygrid = parameter as RadGridView;
			if (historygrid != null)
				SavePreferences(historygrid);
		}

		private void SavePreferences(RadGridView grid)
		{
			var settings = new HistorySettingsPreference
			{
				ShowJournalingTransactions = _preferences.HistorySettings.ShowJournalingTransactions,
				ShowSettlementInCoreAccounts = _preferences.HistorySettings.ShowSettlementInCoreAccounts,
				LockedColumnCount = grid.FrozenColumnCount
			};

			// Only visible columns are kept, in on-screen order; an auto-sized column is saved
			// with width 0 rather than its rendered width.
			var columns =
				grid.Columns.Cast<GridViewColumn>()
					.Where(c => c.IsVisible)
					.OrderBy(c => c.DisplayIndex)
					.Select(c => new HistoryColumnPreference
						{
							ColumnID = c.UniqueName,
							ColumnWidth = c.Width.IsAuto ? 0 : c.ActualWidth
						})
						.ToList();

			var sortedcolumns = grid.SortDescriptors.Cast<ColumnSortDescriptor>()
				.Select(s => new HistorySortedColumnPreference
					{
						ColumnID = s.Column.UniqueName,
						SortOrder = s.SortDirection
					})
					.ToList();

			_preferences.Update(settings, columns, sortedcolumns);
		}

		public void Dispose()
		{
			if (_preferences != null) _preferences = null;
		}
	}
}
