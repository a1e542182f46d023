/*
 * Keeps the orders grid's column visibility in step with IOrdersPreferences.OrderColumns. The
 * first Execute, given routed event args whose source is a RadGridView, remembers that grid and
 * subscribes to the preferences' PropertyChanged. The next Execute forgets the grid. While a grid
 * is held, each "Columns" change shows the listed columns and hides all others.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Telerik.Windows.Controls;


namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IShowHideColumnsCommand))]
    public class ShowHideColumnsCommand : BaseCommand, IShowHideColumnsCommand
    {
        private IOrdersPreferences _preferences;
        private RadGridView _grid;

        [ImportingConstructor]
        public ShowHideColumnsCommand([Import]IOrdersPreferences ordersPreferences)
        {
            _preferences = ordersPreferences;
        }

        private void PreferencesChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the "Columns" property triggers a refresh. After the grid is cleared, the
            // handler is still attached but does nothing.
            if (_grid != null && e.PropertyName == "Columns")
                ShowHideColumns(_grid);
        }

        private void ShowHideColumns(RadGridView ordersGrid)
        {
            var ordersColumnPreferences = _preferences.OrderColumns;

            foreach (var column in ordersGrid.Columns)
            {
                // A grid column with no matching preference entry is hidden. Matching is by
                // UniqueName against ColumnID.
                var result = ordersColumnPreferences.Where(ci => ci.ColumnID == column.UniqueName).FirstOrDefault();
                if (result == null)
                {
                    if (column.IsVisible)
                        column.IsVisible = false;
                }
                else
                {
                    // A saved width is applied only when a hidden column is being shown and the
                    // stored width is greater than 0. Columns that are already visible keep their
                    // current width.
                    if (!column.IsVisible)
                    {
                        column.IsVisible = true;
                        if (result.ColumnWidth > 0 && column.Width != result.ColumnWidth)
                            column.Width = result.ColumnWidth;
                    }                        
                }
            }
        }

        public override bool CanExecute(object parameter)
        {
            return _preferences != null;
        }

        public override void Execute(object parameter)
        {
            // Execute alternates between two states. With a grid already held, the call only
            // releases it. Otherwise it captures the grid from the routed event.
            if (_grid != null)
            {
                _grid = null;
                return;
            }
            
            var routedParam = parameter as RoutedEventArgs;
            if (routedParam != null)
            {
                _grid = routedParam.OriginalSource as RadGridView;
                _preferences.PropertyChanged += PreferencesChanged;                
            }
        }

        /// <summary>
        /// Unsubscribes from the preferences before releasing them, so later property changes no
        /// longer reach this instance.
        /// </summary>
        public void Dispose()
        {
            if(_preferences != null)
            {
                _preferences.PropertyChanged -= PreferencesChanged;
                _preferences = null;
            }
            _grid = null;
        }
    }
}
