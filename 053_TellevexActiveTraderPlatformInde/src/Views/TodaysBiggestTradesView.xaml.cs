/*
 * Code-behind for a biggest-trades grid view that is exported through MEF as a non-shared
 * UserControl, so each import gets its own instance. The view takes its option analytics view
 * model from DataContext, hands it to a dataContextProxy resource for XAML bindings, and
 * subscribes to the model's PropertyChanged only while loaded with tab 1 selected. It answers
 * NeedViewAction changes by exporting TBTGrid through the export manager, or by tearing itself
 * down on Close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("TodaysBiggestTradesView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TodaysBiggestTradesView : UserControl
    {
        IOptionAnalyticsViewModel _viewModel;
        IExportManager _exportManager;

        public TodaysBiggestTradesView()
        {
            InitializeComponent();
            _exportManager = ClassFactory.CreateInstance<IExportManager>();
            Loaded += OnTodaysBiggestTradesViewLoaded;
            Unloaded += OnTodaysBiggestTradesViewUnloaded;
            DataContextChanged += OnDataContextChanged;
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a DataContext implementing IViewModel is taken, and it is then cast to
            // IOptionAnalyticsViewModel, so the context must implement both; subscribing to its
            // events is left to the Loaded handler.
            if (this.DataContext != null && this.DataContext is IViewModel)
            {
                _viewModel = (IOptionAnalyticsViewModel)this.DataContext;
                if (Resources.Contains("dataContextProxy"))
                    (this.Resources["dataContextProxy"] as DataContextProxy).DataSource = this.DataContext;
            }
        }

        void OnTodaysBiggestTradesViewUnloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }
        }

        void OnTodaysBiggestTradesViewLoaded(object sender, RoutedEventArgs e)
        {
            // Subscription happens only here, so a view model set after loading, or one loaded
            // while another tab is selected, sends this view no actions until the next Loaded.
            if (_viewModel != null && _viewModel.SelectedTabIndex == 1)
            {
                // Removing before adding keeps repeated Loaded events from attaching the handler
                // twice, which would run each export twice.
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            }
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("NeedViewAction"))
            {
                // The value is read through IViewModel; Loaded and any action not listed here are
                // ignored.
                switch (((IViewModel)_viewModel).NeedViewAction)
                {
                    case ViewAction.Loaded:
                        break;
                    case ViewAction.Close:
                        CloseView();
                        break;
                    case ViewAction.ExportToExcel:
                        Export(Telerik.Windows.Controls.ExportFormat.ExcelML);
                        break;
                    case ViewAction.ExportToPdf:
                        Export(Telerik.Windows.Controls.ExportFormat.Text);
                        break;
                    case ViewAction.ExportCsv:
                        Export(Telerik.Windows.Controls.ExportFormat.Csv);
                        break;
                }
            }
        }

        void CloseView()
        {
            // Detaching the lifecycle handlers first means a later Loaded or DataContext change
            // cannot resubscribe this view once it has closed.
            Unloaded -= OnTodaysBiggestTradesViewUnloaded;
            Loaded -= OnTodaysBiggestTradesViewLoaded;
            DataContextChanged -= OnDataContextChanged;
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel = null;
            }
            // Clearing both proxy properties before removing the resource drops the proxy's
            // references to the view model.
            if (Resources != null && Resources.Contains("dataContextProxy"))
            {
                DataContextProxy proxy = Resources["dataContextProxy"] as DataContextProxy;
                if (proxy != null)
                {
                    proxy.ClearValue(FrameworkElement.DataContextProperty);
                    proxy.ClearValue(DataContextProxy.DataSourceProperty);
                }
                Resources.Remove("dataContextProxy");
            }

        }

        private void Export(Telerik.Windows.Controls.ExportFormat exportFormat)
        {
            // The list is never filled, so no column names are passed for exclusion.
            List<string> excludedColumns = new List<string>();

            _exportManager.Export(this.TBTGrid, exportFormat, excludedColumns.ToArray(), null, true, true);
        }

    }
}
