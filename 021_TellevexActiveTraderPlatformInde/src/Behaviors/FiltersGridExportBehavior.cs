/*
 * Exports a RadGridView of filter results to HTML or ExcelML when its view model asks for it. On
 * attach it gets an export manager from ClassFactory and hooks the grid's Loaded and Unloaded
 * events. On Loaded it reads the grid's DataContext as IFiltersItemViewModel and listens for its
 * property changes. When NeedViewAction changes to ExportForPrint or ExportForExcel, Export
 * briefly subscribes to the grid's ElementExporting event so it can adjust cells and rows while
 * the export manager runs, then unsubscribes. Unloading the grid detaches the behavior, which
 * removes the view model subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;
using System.ComponentModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class FiltersGridExportBehavior : Behavior<RadGridView>
    {
        IExportManager _exportManager;
        IFiltersItemViewModel _viewModel;

        protected override void OnAttached()
        {
            _exportManager = ClassFactory.CreateInstance<IExportManager>();
            // Read here and read again on Loaded, so a DataContext assigned after attach is still
            // picked up before any export.
            _viewModel = AssociatedObject.DataContext as IFiltersItemViewModel;

            // Removing before adding keeps a single handler if OnAttached runs again on the same
            // grid.
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;

            AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
            AssociatedObject.Unloaded += OnAssociatedObjectUnloaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (_viewModel != null)
            {
                var viewModel = _viewModel as INotifyPropertyChanged;
                if (viewModel != null) viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
        }

        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            if (this.AssociatedObject != null)
            {
                _viewModel = AssociatedObject.DataContext as IFiltersItemViewModel;
                if (_viewModel != null)
                {
                    var vm = _viewModel as INotifyPropertyChanged;
                    if (vm != null)
                    {
                        // Remove-then-add matters because Loaded can fire more than once. Without
                        // it, handlers would stack up and one NeedViewAction change would run
                        // several exports.
                        vm.PropertyChanged -= OnViewModelPropertyChanged;
                        vm.PropertyChanged += OnViewModelPropertyChanged;
                    }
                }
            }
        }

        private void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            // Detach runs OnDetaching, which drops the view model subscription, so no export is
            // triggered for an unloaded grid.
            base.Detach();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only NeedViewAction is handled. Print maps to HTML, Excel maps to ExcelML, and any
            // other ViewAction value does nothing.
            if ("NeedViewAction".Equals(e.PropertyName))
            {
                if (_viewModel.NeedViewAction == ViewAction.ExportForPrint)
                {
                    Export(ExportFormat.Html);
                }
                else if (_viewModel.NeedViewAction == ViewAction.ExportForExcel)
                {
                    Export(ExportFormat.ExcelML);
                }
            }
        }

        private void Export(ExportFormat exportFormat)
        {
            // The formatting handler is attached only for the length of this one export call and
            // removed right after it.
            AssociatedObject.ElementExporting += OnFiltersGridElementExporting;

            // Header rows per report requirements
            var headerRows = new[] { string.Format("Filters: {0}", _viewModel.Header), string.Format("Filter Name: {0}:{1}", _viewModel.SelectedPrimaryFilter.FilterName, _viewModel.SelectedSecondaryFilter.FilterName) };

            // The header rows take the form "Filters: <Header>" and "Filter Name:
            // <primary>:<secondary>". For example, primary "Gap" and secondary "Up" give "Filter
            // Name: Gap:Up".
            _exportManager.Export(AssociatedObject, exportFormat, headerRows, null, false, true);

            AssociatedObject.ElementExporting -= OnFiltersGridElementExporting;
        }

        private void OnFiltersGridElementExporting(object sender, GridViewElementExportingEventArgs e)
        {
            // format option value first, then handle it according to element
            if (e.Format == ExportFormat.Html && e.Element == ExportElement.Cell)
            {
                // For HTML cells the context is the column. In the column headed "Option", every
                // leading minus sign is stripped, so "-5" and "--5" both export as "5".
                var gridViewBoundColumnBase = e.Context as GridViewBoundColumnBase;
                if ((gridViewBoundColumnBase != null) && (gridViewBoundColumnBase.Header != null && "Option".Equals(gridViewBoundColumnBase.Header.ToString())))
                {
                    if (e.Value != null) e.Value = e.Value.ToString().TrimStart('-');
                }
            }


            // Show Timestamp first
            if (e.Element == ExportElement.HeaderRow)
            {
                // Timestamp is made visible when the header row exports and hidden again when the
                // footer row exports, so exported rows include it and the grid ends with it
                // hidden.
                AssociatedObject.Columns["Timestamp"].IsVisible = true;
            }
            else if (e.Element == ExportElement.FooterCell)
            {
                // A footer cell holding a TextBlock is replaced by its Text, so the export gets
                // the displayed string rather than the element.
                if (e.Value is TextBlock) e.Value = ((TextBlock)e.Value).Text;
            }
            else if (e.Element == ExportElement.FooterRow)
            {
                AssociatedObject.Columns["Timestamp"].IsVisible = false;
            }
        }
    }
}
