/*
 * Hosts the history grid and turns view-model signals into view work. The constructor binds the
 * injected view model as data context, passes it to a dataContextProxy resource if one exists, and
 * subscribes to the grid's export hook and the model's PropertyChanged. When NeedViewAction
 * changes, the view exports the grid as CSV or ExcelML through the imported export manager, or
 * tears itself down. Teardown undoes the subscriptions and bindings made in the constructor and
 * releases the view model.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("HistoryView", typeof(UserControl))]
    public partial class HistoryView : UserControl
    {
        #region Private Member(s)

        /// <summary>
        /// Set in the constructor and set to null at the end of CloseView.
        /// </summary>
        private IHistoryViewModel _historyViewModel;

        #endregion

        #region CTOR(s)

        [ImportingConstructor]
        public HistoryView(IHistoryViewModel historyViewModel)
        {
            InitializeComponent();
            _historyViewModel = historyViewModel;

            DataContext = _historyViewModel;

            // Gives the XAML-declared proxy the same source as the view, so elements bound through
            // the proxy see the view model too.
            if (Resources.Contains("dataContextProxy"))
                ((DataContextProxy)Resources["dataContextProxy"]).DataSource = DataContext;

            // Lets each exported value be rewritten before it is written out; removed again in
            // CloseView.
            historyGrid.ElementExporting += OnHistoryGridElementExporting;

            // This subscription is what drives exports and closing; CloseView removes it.
            if (_historyViewModel != null)
                _historyViewModel.PropertyChanged += OnViewModelPropertyChanged;

        }

        #endregion

        #region Public Propert(ies)

        /// <summary>
        /// Lazy, so the export manager is only resolved when Export first reads Value.
        /// </summary>
        [Import]
        public Lazy<IExportManager> ExportManager { get; set; }

        #endregion

        #region Event Handler(s)

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only NeedViewAction is handled; its current value is read from the view model, and
            // any action other than the three below is ignored.
            if (e.PropertyName.Equals("NeedViewAction"))
            {
                switch (_historyViewModel.NeedViewAction)
                {
                    case ViewAction.ExportCsv:
                        Export(ExportFormat.Csv);
                        break;

                    case ViewAction.ExportExcel:
                        Export(ExportFormat.ExcelML);
                        break;

                    case ViewAction.Close:
                        CloseView();
                        break;
                }
            }
        }

        /// <summary>
        /// Changes only CSV cell output in the column whose header text is Symbol: leading minus
        /// signs are trimmed, so -ABC is written as ABC while AB-C keeps its inner dash; null
        /// values pass through unchanged.
        /// </summary>
        private void OnHistoryGridElementExporting(object sender, GridViewElementExportingEventArgs e)
        {
            if (e.Format == ExportFormat.Csv)
            {
                if (e.Element == ExportElement.Cell)
                {
                    GridViewBoundColumnBase column = (GridViewBoundColumnBase)e.Context;

                    if (column.Header.ToString().Equals("Symbol"))
                    {
                        if (e.Value != null)
                            e.Value = e.Value.ToString().TrimStart('-');
                    }
                }
            }
        }

        #endregion

        #region Private Method(s)

        private void Export(ExportFormat exportFormat)
        {
            // Build a List of search filters:
            var filters = new System.Collections.Generic.List<string>();
            // The header lines go out in this order: view name, from date, to date (both
            // month/day/year), transaction filter text, then the symbol.
            filters.Add(string.Format("History: {0}", _historyViewModel.Name));
            filters.Add(string.Format("From: {0}", _historyViewModel.FromDate.ToString("MM/dd/yyyy")));
            filters.Add(string.Format("To: {0}", _historyViewModel.ToDate.ToString("MM/dd/yyyy")));
            filters.Add(_historyViewModel.SelectedTransactionFilter);

            // A null, empty or whitespace symbol adds no line, so the array holds four or five
            // entries; a set symbol is upper-cased.
            if (!string.IsNullOrWhiteSpace(_historyViewModel.Symbol))
                filters.Add(_historyViewModel.Symbol.ToUpper());

            // Resolves the lazy export manager here and hands it the grid, the chosen format and
            // the header lines.
            ExportManager.Value.Export(historyGrid, exportFormat, filters.ToArray(), null, true, true);
        }

        /// <summary>
        /// Reverses the constructor's setup: clears the proxy's bindings and removes it from
        /// resources, empties the grid's ItemsSource, drops both event subscriptions and behaviors,
        /// then releases the view model.
        /// </summary>
        private void CloseView()
        {
            if (Resources != null && Resources.Contains("dataContextProxy"))
            {
                var dataContext = Resources["dataContextProxy"] as DataContextProxy;
                if (dataContext != null)
                {
                    // Both the inherited DataContext and the DataSource pointing at the view model
                    // are cleared, so the proxy holds no reference to it.
                    dataContext.ClearValue(UserControl.DataContextProperty);
                    dataContext.ClearValue(DataContextProxy.DataSourceProperty);
                }
                Resources.Remove("dataContextProxy");
            }

            //Clear out the ItemsSource to try to alleviate any memory leaks:
            if (historyGrid != null)
            {
                historyGrid.ClearValue(DataControl.ItemsSourceProperty);

                // Matches the subscription made in the constructor.
                historyGrid.ElementExporting -= OnHistoryGridElementExporting;
            }

            if (_historyViewModel != null)
                _historyViewModel.PropertyChanged -= OnViewModelPropertyChanged;

            //Detach any behaviors we have attached to the controls:
            DetachBehaviors();

            // Done last, after the handler is removed, so no further NeedViewAction change reaches
            // this view.
            _historyViewModel = null;
        }

        /// <summary>
        /// Detaches every behavior attached to SymbolBox and to the grid; a null or empty
        /// collection is skipped.
        /// </summary>
        private void DetachBehaviors()
        {
            BehaviorCollection behaviors = Interaction.GetBehaviors(SymbolBox);
            if (behaviors != null && behaviors.Count > 0)
            {
                foreach (var behavior in behaviors)
                {
                    behavior.Detach();
                }
            }

            behaviors = Interaction.GetBehaviors(historyGrid);
            if (behaviors != null && behaviors.Count > 0)
            {
                foreach (var behavior in behaviors)
                {
                    behavior.Detach();
                }
            }
        }

        private void LayoutRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the view model's RealWidth equal to the most recent rendered width of the
            // layout root.
            _historyViewModel.RealWidth = e.NewSize.Width;
        }

        #endregion
    }
}
