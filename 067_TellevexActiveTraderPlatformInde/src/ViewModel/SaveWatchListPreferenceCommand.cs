/*
 * Captures the current layout of a watch-list grid into the preference entry of the view model's
 * selected watch list: the visible column order and widths, the frozen column count and the sort
 * columns. It then asks the preference data to persist the WatchLists preferences. Its service
 * objects come from ClassFactory at construction, and Execute only casts its parameter and hands
 * off to UpdateColumns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    public class SaveWatchListPreferenceCommand : BaseCommand
    {
        #region Fields
        IWatchListPreferences _watchListPreferences;
        IWatchListViewModel _viewModel;
        IPreferenceService _preferenceService;
        #endregion


        public SaveWatchListPreferenceCommand(IWatchListViewModel viewModel)
        {
            this._watchListPreferences = ClassFactory.CreateInstance<IWatchListPreferences>();
            this._preferenceService = ClassFactory.CreateInstance<IPreferenceService>();

            //set the ViewModel
            this._viewModel = viewModel;
        }

        #region IWatchListPreferenceCommand

        ///<summary returns if the current user state allows for reordering and sorting
        ///</summary>
        public override Boolean CanExecute(System.Object parameter)
        {
            return (this._watchListPreferences != null); //when authentication is not authenticated and no preference has been set, _watchListPreferences will be null
        }

        public override void Execute(Object parameter)
        {
            // A parameter that isn't a RadGridView becomes null, and UpdateColumns then saves
            // nothing.
            RadGridView gridView = parameter as RadGridView;
            UpdateColumns(gridView);
        }

        public void UpdateColumns(RadGridView watchListGrid)
        {
            // Nothing is saved when there is no selected list or no grid, or when the selection's
            // preference type is ATS.
            if (_viewModel.SelectedWatchListInfo != null && watchListGrid != null && _viewModel.SelectedWatchListInfo.PreferenceType !=WatchListPreferenceTypes.ATS)
            {
                WatchListPreferencesData prefsData = _watchListPreferences.WatchListPreferencesData;

                //	save column widths and order
                prefsData.UpdateWatchListPreference(_viewModel.SelectedWatchListInfo,
                (prefItem) =>
                {
                    // Both lists are cleared before refilling so that hidden or removed columns
                    // and old sorts don't remain in the saved entry.
                    prefItem.Columns.Clear();
                    prefItem.SortedBy.Clear();
                    prefItem.LockedColumnCount = watchListGrid.FrozenColumnCount;
                    // Hidden columns are left out, and the rest are stored in on-screen order by
                    // DisplayIndex. An auto-width column is stored as 0.0 and a fixed one as its
                    // ActualWidth, for example 120.
                    prefItem.Columns.AddRange(watchListGrid.Columns
                        .Cast<GridViewColumn>().Where(c => c.IsVisible)
                        .OrderBy(c => c.DisplayIndex)
                        .Select(c => new WatchListColumnPreference
                        {
                            ColumnID = c.UniqueName,
                            ColumnWidth = c.Width.IsAuto ? 0.0 : c.ActualWidth
                        }));

                    // Sort entries keep the grid's descriptor order, so the first stored column is
                    // the primary sort.
                    List<WatchListSortedColumnPreference> sortedBy = watchListGrid.SortDescriptors.Cast<ColumnSortDescriptor>().Select(s => new WatchListSortedColumnPreference { ColumnID = s.Column.UniqueName, SortOrder = s.SortDirection }).ToList();
                    prefItem.SortedBy.AddRange(sortedBy);
                });

                // UpdatePreference is called only when the preferences object is a
                // BasePreferenceData; otherwise the entry is updated but that call is not made.
                var watchListPrefs = _watchListPreferences as BasePreferenceData;
                if (watchListPrefs != null)
                {
                    watchListPrefs.UpdatePreference(PreferenceType.WatchLists);
                }
            }
        }
        #endregion
    }
}
