/*
 * Code-behind for the directed trade view, exported under two MEF contract names, with a new
 * instance created for each import. The constructor makes the injected view model the DataContext
 * and passes it to an optional "dataContextProxy" resource. Loaded and Unloaded form a pair: each
 * removes itself and re-adds the other, attaching or detaching the view-model and grid-row
 * handlers so the view can be loaded again. View-model changes either set the hosting modal
 * window's DialogResult for replace trades or release the proxy when the view model asks for
 * Close.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Util;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [Export("DirectedTradeView", typeof(UserControl))]
    [Export("ReplaceDirectedTradeView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DirectedTradeView : UserControl
    {
        private DirectedTradeViewModel _viewModel;

        [ImportingConstructor]
        public DirectedTradeView(DirectedTradeViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            this.DataContext = _viewModel;
            this.Loaded += OnDirectedTradeViewLoaded;

            // The proxy exposes the view model to bindings declared in resources, which lie
            // outside the element tree's DataContext inheritance.
            if (Resources.Contains("dataContextProxy"))
                ((Utility.DataContextProxy)Resources["dataContextProxy"]).DataSource = this.DataContext;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only for replace trades is Parent cast to the modal window. That cast assumes this
            // view is hosted directly in an ATModalWindowWithView.
            if (e.PropertyName == "DialogResult" && _viewModel.CurrentTrade.IsReplace)
                ((Window)(this.Parent as ATModalWindowWithView)).DialogResult = _viewModel.DialogResult;
            else if (e.PropertyName.Equals("NeedViewAction") && _viewModel.NeedViewAction == ViewAction.Close)
                CloseView();
        }

        private void OnDirectedTradeViewLoaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                this.Loaded -= OnDirectedTradeViewLoaded;
                this.Unloaded += DirectedTradeViewUnloaded;
                // Removing before adding keeps exactly one subscription even if this handler runs
                // more than once.
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
                this.askGrid.RowLoaded += grid_RowLoaded;
                this.bidGrid.RowLoaded += grid_RowLoaded;
            }
            // When hosted in an ATWindow, the header is assumed to be a DirectedTradeHeader, and
            // its security combo box gets the initial focus.
            if (this.Parent is ATWindow && (this.Parent as ATWindow).HeaderContent != null)
            {
                ((this.Parent as ATWindow).HeaderContent as DirectedTradeHeader).cboDTSecurity.Focus();
            }
        }

        private void DirectedTradeViewUnloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= DirectedTradeViewUnloaded;
            this.Loaded += OnDirectedTradeViewLoaded;

            if (_viewModel != null)
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;

            this.askGrid.RowLoaded -= grid_RowLoaded;
            this.bidGrid.RowLoaded -= grid_RowLoaded;
        }

        private void grid_RowLoaded(object sender, RowLoadedEventArgs e)
        {
            GridViewRowItem row = e.Row;

            // Copies each data row's background onto the whole grid control, so the grid shows the
            // background of the most recently loaded row. That background comes from the style
            // chosen for the row.
            if (row.Item != null)
                row.GridViewDataControl.Background = row.Background;
        }

        private void CloseView()
        {
            // Clearing the binding and removing the proxy drops its reference to the view model.
            // Removing the Loaded handler stops subscriptions from being attached again if the
            // view reloads.
            if (Resources.Contains("dataContextProxy"))
            {
                Utility.DataContextProxy ctxProxy = ((Utility.DataContextProxy)Resources["dataContextProxy"]);
                ctxProxy.ClearValue(Utility.DataContextProxy.DataSourceProperty);
                Resources.Remove("dataContextProxy"); 
            }
            this.Loaded -= OnDirectedTradeViewLoaded;
        }

        /// <summary>
        /// Returns a new fixed 48-unit width on every read, with no star or auto sizing.
        /// </summary>
        public GridViewLength DepthOfBookGridMarketColumnSize
        {
            get
            {
                return new GridViewLength(48.0d);
            }
        }

        public GridViewLength DepthOfBookGridFillerColumnSize
        {
            get
            {
                return new GridViewLength(104.0d);
            }
        }
    }
}
