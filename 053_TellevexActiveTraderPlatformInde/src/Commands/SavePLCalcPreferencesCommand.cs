/*
 * Saves the layout of the PL calculator grid to its preferences: Execute with a RadGridView
 * collects the visible columns and passes them to the preferences' Update, and any other parameter
 * does nothing.
 */
using System;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class SavePLCalcPreferencesCommand : BaseCommand, IDisposable
    {
        private IPLCalculatorPreferences _preferences;
        
        public SavePLCalcPreferencesCommand(IPLCalculatorPreferences plCalculatorPreferences)
        {
            _preferences = plCalculatorPreferences;
        }

        public override bool CanExecute(object parameter)
        {
            return _preferences != null;
        }

        public override void Execute(object parameter)
        {
            RadGridView grid = parameter as RadGridView;
            if (grid != null)
            {
                SavePreferences(grid);
            }
        }

        private void SavePreferences(RadGridView grid)
        {
            // Hidden columns are omitted and the rest are listed in on-screen order; a column with
            // Auto width is stored with width 0, otherwise with its rendered ActualWidth.
            var columns = (from c in grid.Columns.Cast<GridViewColumn>()
                           where c.IsVisible
                           orderby c.DisplayIndex
                           select new OAPositionsColumnPreference 
                               { 
                                   ColumnID = c.UniqueName,
                                   ColumnWidth = c.Width.IsAuto ? 0 : c.ActualWidth
                               }).ToList();
            _preferences.Update(columns);
        }

        public void Dispose()
        {
            // Only clears the reference; there is no event subscription to remove.
            if(_preferences != null)
            {
                _preferences = null;
            }
        }
    }
}
