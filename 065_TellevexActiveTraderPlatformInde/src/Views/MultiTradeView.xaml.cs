using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;
using Tellevex.Kali.Common.Util;
using Telerik.Windows;
using Telerik.Windows.Controls;
using System.Text.RegularExpressions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Preferences;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
	/// <summary>
	/// Interaction logic for MultiTradeView.xaml
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export("MultiTradeView", typeof(UserControl))]
    public partial class MultiTradeView : UserControl, IView
    {
        /// <summary>
        /// Indicates the grid is loded or not
        /// </summary>
        private bool _isInitialDataLoaded = false;

        /// <summary>
        /// MultiTradeViewModel
        /// </summary>
        IMultiTradeViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the MultiTradeView class.
        /// </summary>
        /// <param name="multiTradeViewModel">The view model.</param>
        [ImportingConstructor]
		public MultiTradeView(IMultiTradeViewModel multiTradeViewModel, IExportManager exportManager)
		{
			InitializeComponent();
			_viewModel = multiTradeViewModel;
			DataContext = _viewModel;
			_exportManager = exportManager;
			// Handlers are attached here and again on Loaded, where they are removed before being
			// re-added so no handler is doubled.
			if (multiTradeGrid != null)
			{
				multiTradeGrid.ElementExporting += new EventHandler<GridViewElementExportingEventArgs>(OnMultiTradeGridElementExporting);
				multiTradeGrid.DataLoaded += OnMultiTradeGridDataLoaded;
			}
			Loaded += OnMultiTradeLoad;
			_viewModel.PreviewWindowClosed += OnPreviewWindowClosed;
		}

		#region member variables
		
		/// <summary>
		/// The export manager.
		/// </summary>
		IExportManager _exportManager;
		
		/// <summary>
		/// Indicates unsaved trades has been added or not.
		/// </summary>
		bool _newOneAdded = false;
		
		#endregion

		#region IView Members

		/// <summary>
		/// event hanler for data loaded action
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e"><see cref="System.EventArgs"/>The event arguments</param>
		void OnMultiTradeGridDataLoaded(object sender, EventArgs e)
		{
			if (!_isInitialDataLoaded)
			{
				// Only the first data load moves focus, and focus goes to the add button only when
				// rows already exist.
				if (multiTradeGrid.Items.Count > 0 && !_newOneAdded)
				{
					// The double post waits two dispatcher passes so the grid and its rows are
					// built before focus moves.
					UISync.Post(() =>
					{
						UISync.Post(() =>
						{
							AddOrderButton.Focus();
						});
					});
				}
				else if (!_newOneAdded)
				{
					// With an empty grid the flag is set at once, so later loads do not focus the
					// grid's first tab stop again.
					_newOneAdded = true;
					UISync.Post(()=>
					{
						UISync.Post(() =>
						{
							// The grid is passed as the panel; if it is not a Panel the call
							// returns without moving focus.
							RowDetailsGrid_Loaded(multiTradeGrid, null);
						});
					});
				}
				_isInitialDataLoaded = true;
			}
		}

		/// <summary>
		/// Called when [preview window closed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		void OnPreviewWindowClosed(object sender, EventArgs e)
		{
			multiTradeGrid.Focus();
			// Focus is set on the grid and then moved on to the next element, so focus returns
			// inside the view once the preview is closed.
			multiTradeGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		/// <summary>
		/// Buttons the loaded.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void RowDetailsGrid_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				Panel p = sender as Panel;
				if (p == null)
				{
					return;
				}
				// The first control that takes tab focus is chosen; with none, focus stays where
				// it is.
				Control control = p.ChildrenOfType<Control>().Where(c => c.IsTabStop).FirstOrDefault();
				if (control != null)
				{
					control.Focus();
				}
			}
			catch (System.Exception)
			{
			}
		}

		/// <summary>
		/// Manages the switching of data context to the MultiTrade view model  
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void OnMultiTradeLoad(object sender, System.Windows.RoutedEventArgs e)
		{
			if (this.Resources.Contains("DataContextProxy"))
			{
				((DataContextProxy)Resources["DataContextProxy"]).DataSource = this.DataContext;
			}
			// Remove-then-add keeps exactly one property-changed handler when Loaded fires more
			// than once.
			if (this.DataContext != null && this.DataContext is Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels.IMultiTradeViewModel)
			{
				this._viewModel = this.DataContext as Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels.IMultiTradeViewModel;
				(this._viewModel as System.ComponentModel.INotifyPropertyChanged).PropertyChanged -= OnMultiTradeViewControlPropertyChanged;
				(this._viewModel as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += OnMultiTradeViewControlPropertyChanged;
			}
			if (multiTradeGrid != null)
			{
				multiTradeGrid.ElementExporting -= new EventHandler<GridViewElementExportingEventArgs>(OnMultiTradeGridElementExporting);
				multiTradeGrid.DataLoaded -= OnMultiTradeGridDataLoaded;
				multiTradeGrid.ElementExporting += new EventHandler<GridViewElementExportingEventArgs>(OnMultiTradeGridElementExporting);
				multiTradeGrid.DataLoaded += OnMultiTradeGridDataLoaded;
			}
		}

        /// <summary>
        /// Closes the view, freeing all listeners.
        /// </summary>
        private void CloseView()
        {
            if (this.Resources.Contains("DataContextProxy"))
            {
                DataContextProxy proxy = (DataContextProxy)this.Resources["DataContextProxy"];
                // The proxy is cleared before it is removed from the resources, so it no longer
                // holds the data context.
                proxy.ClearValue(FrameworkElement.DataContextProperty);
                proxy.ClearValue(DataContextProxy.DataSourceProperty);
                this.Resources.Remove("DataContextProxy");
            }
            if (multiTradeGrid != null)
            {
                multiTradeGrid.ElementExporting -= OnMultiTradeGridElementExporting;
                multiTradeGrid.DataLoaded -= OnMultiTradeGridDataLoaded;
            }
            if (_viewModel != null)
            {
                (this._viewModel as System.ComponentModel.INotifyPropertyChanged).PropertyChanged -= OnMultiTradeViewControlPropertyChanged;
                _viewModel.PreviewWindowClosed -= OnPreviewWindowClosed;
                _viewModel = null;
            }
            // Handlers, the view model and the export manager are released so the closed view
            // holds no references to them.
            this.Loaded -= OnMultiTradeLoad;
            _exportManager = null;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the default focus element.
        /// </summary>
        public Control StartupFocusElement
        {
            get { return multiTradeGrid; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called when a view model's property has changed.
        /// </summary>
        /// <param name="sender">The instance containing the event data.</param>
        /// <param name="e">The argument containing the event data.</param>
        void OnMultiTradeViewControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the NeedViewAction change drives this view; other property names are ignored.
            if (e.PropertyName.Equals("NeedViewAction"))
            {
                switch (_viewModel.NeedViewAction)
                {

                    case ViewAction.ExportPDF:
                        // The PDF action exports with the text format.
                        Export(ExportFormat.Text);
                        break;

                    case ViewAction.ExportExcel:
                        Export(ExportFormat.Csv);
                        break;

                    case ViewAction.LoadAndSort:
                        // A new load-sort command is made for each request; the view model must be
                        // a BaseMultiTradeViewModel for it to work.
                        MultiTradeLoadSortCommand loadSortCommand = new MultiTradeLoadSortCommand(this._viewModel as BaseMultiTradeViewModel);
                        loadSortCommand.Execute(this.multiTradeGrid);
                        break;

                    case ViewAction.CloseView:
                        CloseView();
                        break;
                }
            }
        }

        /// <summary>
        /// Exports the specified export format.
        /// </summary>
        /// <param name="exportFormat">The export format.</param>
        void Export(ExportFormat exportFormat)
		{
			_exportManager.Export(multiTradeGrid, exportFormat, new[] { "Multi-Trade Ticket" }, null, true, true);
		}

		/// <summary>
		/// Toggles the visibility of columns that are not to be exported.
		/// </summary>
		void ToggleExportColumnVisibility()
		{
			string[] hiddenColumns = new string[] { "BasedOn", "TradeAction", "Amount", "OrderType", "Qty", "Action", "TradeType", "Value", "CancelDate", "CancelTime", "Conditions", "TradeDescription" };
			// Each name must match a grid column. Calling this twice returns the columns to their
			// state before the export.
			hiddenColumns.ToList().ForEach((c) => { multiTradeGrid.Columns[c].IsVisible = !multiTradeGrid.Columns[c].IsVisible; });
		}

		static Regex removeEmptyEntrysRegex = new Regex("(?!.*[ ]{2}).*", RegexOptions.Compiled);

		/// <summary>
		/// Handles the multi trade grid element exporting.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The e.</param>
		private void OnMultiTradeGridElementExporting(object sender, GridViewElementExportingEventArgs e)
		{
			if (e.Element == ExportElement.HeaderRow)
			{
				// Columns are toggled when the header row is written and toggled back at the
				// footer, so the hidden columns appear only in the export.
				ToggleExportColumnVisibility();
			}

			if (e.Element == ExportElement.Cell)
			{
				GridViewBoundColumnBase column = e.Context as GridViewBoundColumnBase;
				// The cell's column must be a bound column with a header, because the formatting
				// below depends on the header text.
				string headerName = column.Header.ToString();
				var cellValue = e.Value;
                // Null, zero, NaN and empty values are written as "--", so a zero price is never
                // given a currency sign or percent.
                if (cellValue == null || cellValue.ToString().Equals("0") || cellValue.ToString().Equals("NaN") || string.IsNullOrEmpty(cellValue.ToString()))
                {
                    e.Value = "--";
                }
                else if (headerName.Equals("Chg"))
                {
                    // A Chg value of 1.25 is written as "1.25 %".
                    e.Value = string.Format("{0} %",cellValue);
                }
                else if (headerName.Equals("Last") || headerName.Equals("Bid") || headerName.Equals("Ask"))
				{
					// A Last, Bid or Ask value of 10.5 is written as "$10.5".
					e.Value = string.Format("${0}", cellValue);
				}
				if (e.Format == ExportFormat.Csv)
				{
					// For CSV, leading dashes are trimmed from symbols, and a symbol made only of
					// dashes becomes empty and is then written as "--".
					if (headerName.Equals("Symbol"))
						e.Value = e.Value.ToString().TrimStart(new char[] { '-' });

					if (string.IsNullOrEmpty(e.Value.ToString()))
						e.Value = "--";
				}
			}

			if (e.Element == ExportElement.FooterRow)
			{
				ToggleExportColumnVisibility();
			}
		}

		/// <summary>
		/// Converts the str.
		/// </summary>
		/// <param name="str">The STR.</param>
		/// <returns></returns>
		private string HtmlEncode(string str)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in str.ToCharArray())
			{
				// Each character is written as a numeric character reference, so "A" becomes
				// "&#65;".
				sb.Append(string.Format("&#{0};", Convert.ToInt16(c)));
			}

			return sb.ToString();
		}

		#endregion
	}
}
