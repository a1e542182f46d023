/*
 * Captures the option grid's current column layout into the view model after a column event. It
 * runs only for undocked single-leg strategies. It walks the columns in display order and stores
 * the unique names of visible columns as the header order. For each base column name it also
 * stores a width preference. Both results replace ColumnPreferences and ColumnPreferencesData on
 * the view model.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    public class UpdateColumnPreferencesCommand : BaseCommand
    {
        private IOptionChainViewModel _viewModel;
        
        public UpdateColumnPreferencesCommand(IOptionChainViewModel viewModel)
        {
            _viewModel = viewModel;
        }
        
        public override bool CanExecute(object parameter)
        {
            EventArgs args = parameter as EventArgs;
            return (args != null) && !_viewModel.IsDocked && _viewModel.CurrentStrategy.IsSingleLegOptionStrategy() && args.IsColumnEvent();
        }
        
        public override void Execute(object parameter)
        {
            EventArgs eventArgs = parameter as EventArgs;
            GridViewDataControl dataControl = eventArgs.GetColumn().DataControl;
            // Execute checks docking again, this time together with IsSingleLeg, so a direct call
            // that skips CanExecute still stores nothing while docked.
            if (!_viewModel.IsDocked  && _viewModel.IsSingleLeg)
            {
                Dictionary<string, OptionChainColumnPreference> preferenceData = new Dictionary<string, OptionChainColumnPreference>();
                List<string> headerPreferences = new List<string>();
                
                string baseColumnName = null;
                // Ordering by DisplayIndex makes the header list follow the on-screen order rather
                // than the order of the column collection.
                foreach (GridViewColumn column in dataControl.Columns.Cast<GridViewColumn>().OrderBy(col => col.DisplayIndex))
                {
                    var optionChainColumn = column as IOptionChainGridViewColumn;
                    // Columns sharing a BaseColumnName collapse to one width entry. The first
                    // visible one in display order sets the width, and later ones only add their
                    // unique name to the header list.
                    baseColumnName = optionChainColumn != null && !string.IsNullOrEmpty(optionChainColumn.BaseColumnName) ? 
                        optionChainColumn.BaseColumnName : column.UniqueName;
                    if (column.IsVisible)
                    {
                        headerPreferences.Add(column.UniqueName);
                        // StrikePrice is listed in the header order but never gets a width entry.
                        if (!preferenceData.ContainsKey(baseColumnName) && baseColumnName != "StrikePrice")
                        {
                            preferenceData.Add(baseColumnName, new OptionChainColumnPreference()
                            {
                                ColumnID = baseColumnName, 
                                 ColumnWidth = column.Width.Value < 15 ? 0.0 : column.Width.Value
                            });
                        }
                    }
                }
                _viewModel.ColumnPreferences = headerPreferences;
                _viewModel.ColumnPreferencesData = preferenceData;
            }
        }

    }
}
