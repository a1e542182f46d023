/*
 * Captures a RadGridView's current column layout into directed-trade preferences, the counterpart
 * of LoadDTColumnsCommand. The abstract base turns the grid's columns, in display order, into
 * ColumnPreference entries. Each MEF-exported subclass writes that list to its own preferences
 * property: bid, ask or time and sales. If the preferences object raises PropertyChanged for that
 * property, the matching load command re-applies the layout to its grid.
 */
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Telerik.Windows.Controls;
using System.ComponentModel.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    public abstract class SaveDTColumnsCommand : BaseCommand
    {
        #region Members

        protected IDirectedTradePreferences preferences;

        #endregion Members

        #region Constructor

        public SaveDTColumnsCommand(IDirectedTradePreferences dtPreferences)
            : base()
        {
            this.preferences = dtPreferences;
        }
        #endregion Constructor

        #region Methods

        public override bool CanExecute(object parameter)
        {
            return (preferences != null);
        }

        /// <summary>
        /// Every column is included, visible or not, and a null grid returns null. Auto-width
        /// columns are saved as width 0. For example, column A at display index 1 with width 80 and
        /// column B at index 0 with auto width give [B:0, A:80].
        /// </summary>
        public List<ColumnPreference> GetPreferencesFromGrid(RadGridView grid)
        {
            if (grid != null)
            {
                return grid.Columns.Cast<GridViewColumn>()
                    .OrderBy(c => c.DisplayIndex)
                    .Select(c => new ColumnPreference { ColumnID = c.UniqueName, ColumnWidth = c.Width.IsAuto ? 0 : c.ActualWidth }).ToList<ColumnPreference>();
            }
            return null;
        } 
        #endregion Methods
    }

    [Export(typeof(ISaveDTBidColumnsCommand))]
    public class SaveDTBidColumnsCommand : SaveDTColumnsCommand, ISaveDTBidColumnsCommand
    {
        [ImportingConstructor]
        public SaveDTBidColumnsCommand([Import]IDirectedTradePreferences dtPreferences)
            :base(dtPreferences)
        {
        }

        public override void Execute(object parameter)
        {
            // A parameter that is not a RadGridView stores null into the bid column preference.
            preferences.DepthofBookBidColumns = GetPreferencesFromGrid(parameter as RadGridView);
        }

    }

    [Export(typeof(ISaveDTAskColumnsCommand))]
    public class SaveDTAskColumnsCommand : SaveDTColumnsCommand, ISaveDTAskColumnsCommand
    {
        [ImportingConstructor]
        public SaveDTAskColumnsCommand([Import]IDirectedTradePreferences dtPreferences)
            :base(dtPreferences)
        {
        }

        public override void Execute(object parameter)
        {
            // The result replaces the ask column list as a whole.
            preferences.DepthofBookAskColumns = GetPreferencesFromGrid(parameter as RadGridView);
        }

    }
    [Export(typeof(ISaveDTTimeInSalesColumnsCommand))]
    public class SaveDTTimeInSalesColumnsCommand : SaveDTColumnsCommand, ISaveDTTimeInSalesColumnsCommand
    {
        [ImportingConstructor]
        public SaveDTTimeInSalesColumnsCommand([Import]IDirectedTradePreferences dtPreferences)
            : base(dtPreferences)
        {
        }
        public override void Execute(object parameter)
        {
            // The result replaces the time-and-sales column list as a whole.
            preferences.TimeInSalesColumns = GetPreferencesFromGrid(parameter as RadGridView);
        }
    }
}
