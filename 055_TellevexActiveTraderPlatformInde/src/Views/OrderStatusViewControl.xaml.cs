/*
 * Connects the Telerik orders grid gvOrdersAlerts to its view model and shapes what the grid
 * exports. When the grid loads, it hands itself to the view model's LoadColumnsCommand. When the
 * control loads, it fills the dataContextProxy resource and starts listening to the view model's
 * PropertyChanged. A change of NeedViewAction drives an HTML or ExcelML export through the export
 * manager, or runs CloseView, which removes the handlers the control added. During an export, the
 * grid's ElementExporting events rewrite cell values and temporarily hide the LastTick and Action
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Text.RegularExpressions;
using System.Text;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility;
using Tellevex.Kali.Common.Util;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Interaction logic for OrderStatusViewControl.xaml: the Orders tool (OrderStatusControlProperties'
    /// contract), on the view model its XAML takes from OrderStatusViewModelLocator.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export("OrderStatusView", typeof(UserControl))]
    public partial class OrderStatusViewControl : UserControl
    {
        private IExportManager _exportManager;
        /// <summary>
        /// Set only in the control's Loaded handler. View actions are therefore heard only after
        /// the control has loaded at least once with an IViewModel data context.
        /// </summary>
        private IViewModel _viewModel;

        public OrderStatusViewControl()
        {
            InitializeComponent();

            _exportManager = ClassFactory.CreateInstance<IExportManager>();

            // The grid is subscribed here and again on each control load. The Loaded handler
            // removes each handler before adding it, so none is ever attached twice.
            if (gvOrdersAlerts != null)
            {
                gvOrdersAlerts.Loaded += OrdersGridLoaded;
                gvOrdersAlerts.ElementExporting += OrdersGrid_ElementExporting;
            }
            this.Loaded += OnOrderStatusViewControlLoaded;
        }

        /// <summary>
        /// Matches runs of two or more spaces, and is used to cut a multi-line Symbol cell down to
        /// its first part.
        /// </summary>
        private static Regex removeEmptyEntrysRegex = new Regex("[ ]{2,}", RegexOptions.Compiled);

        private void OrdersGridLoaded(object sender, RoutedEventArgs e)
        {
            IOrderStatusViewModel viewModel = DataContext as IOrderStatusViewModel;
            if (viewModel != null)
            {
                // The grid instance itself is the command parameter.
                viewModel.LoadColumnsCommand.Execute(gvOrdersAlerts);
            }
        }

        /// <summary>
        /// Runs when the view model asks for ViewAction.Close. It clears the proxy's DataContext
        /// and DataSource values and removes the proxy from the resources, so the proxy no longer
        /// refers to the view model.
        /// </summary>
        private void CloseView()
        {
            if (this.Resources != null && this.Resources.Contains("dataContextProxy"))
            {
                DataContextProxy proxy = this.Resources["dataContextProxy"] as DataContextProxy;
                if (proxy != null)
                {
                    proxy.ClearValue(DataContextProperty);
                    proxy.ClearValue(DataContextProxy.DataSourceProperty);
                }
                this.Resources.Remove("dataContextProxy");
            }

            if (gvOrdersAlerts != null)
            {
                gvOrdersAlerts.Loaded -= OrdersGridLoaded;
                gvOrdersAlerts.ElementExporting -= OrdersGrid_ElementExporting;
            }

            if (_viewModel != null)
            {
                (_viewModel as INotifyPropertyChanged).PropertyChanged -= OnOrderStatusViewControlPropertyChanged;
                _viewModel = null;
            }

            this.Loaded -= OnOrderStatusViewControlLoaded;
        }

        private void OnOrderStatusViewControlLoaded(object sender, RoutedEventArgs e)
        {
            // A WPF control can load more than once, for example when it is re-added to the visual
            // tree. Each load therefore refreshes the proxy's DataSource from the current
            // DataContext.
            if (this.Resources.Contains("dataContextProxy"))
            {
                ((DataContextProxy)this.Resources["dataContextProxy"]).DataSource = this.DataContext;
            }
            if (gvOrdersAlerts != null)
            {
                this.gvOrdersAlerts.Loaded -= OrdersGridLoaded;
                gvOrdersAlerts.ElementExporting -= OrdersGrid_ElementExporting;
                gvOrdersAlerts.Loaded += OrdersGridLoaded;
                gvOrdersAlerts.ElementExporting += OrdersGrid_ElementExporting;
            }
            if (this.DataContext != null && this.DataContext is IViewModel)
            {
                // Removing the handler before adding it keeps exactly one PropertyChanged
                // subscription even after repeated loads.
                _viewModel = this.DataContext as IViewModel;
                (_viewModel as INotifyPropertyChanged).PropertyChanged -= OnOrderStatusViewControlPropertyChanged;
                (_viewModel as INotifyPropertyChanged).PropertyChanged += OnOrderStatusViewControlPropertyChanged;
            }
        }

        private void OnOrderStatusViewControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only NeedViewAction changes are acted on, and any ViewAction other than the three
            // listed is ignored.
            if (e.PropertyName.Equals("NeedViewAction"))
            {
                switch (_viewModel.NeedViewAction)
                {
                    case ViewAction.ExportToHTML:
                        Export(ExportFormat.Html);
                        break;
                    case ViewAction.ExportToXML:
                        Export(ExportFormat.ExcelML);
                        break;
                    case ViewAction.Close:
                        CloseView();
                        break;
                }
            }
        }

        /// <summary>
        /// Exports the whole grid with the title "Order Status".
        /// </summary>
        private void Export(ExportFormat exportFormat)
        {
            _exportManager.Export(gvOrdersAlerts, exportFormat, new string[] { "Order Status" }, null, true, true);
        }

        /// <summary>
        /// Carries LastTick's visibility from the Styles export event to the StyleClosingTags
        /// event, so it relies on those two events arriving in that order.
        /// </summary>
        private bool _isTickSelected = false;
        private void OrdersGrid_ElementExporting(object sender, GridViewElementExportingEventArgs e)
        {
            if (e.Element == ExportElement.Cell)
            {
                // Cells are matched by column header text, so renaming a header drops its special
                // handling.
                GridViewBoundColumnBase column = (GridViewBoundColumnBase)e.Context;
                if (column.Header.ToString().Equals("Cancel Date"))
                {
                    // A cancel date of DateTime.MinValue becomes null here, and so becomes "--" in
                    // the final step below.
                    if (e.Value is DateTime && e.Value.Equals(DateTime.MinValue))
                    {
                        e.Value = null;
                    }
                }
                else if (column.Header.ToString().Equals("Symbol"))
                {
                    // For example, "ABC\r\n\r\nXYZ" becomes "ABC  XYZ", which splits on the double
                    // space into "ABC" and "XYZ", and only "ABC" is kept.
                    e.Value = removeEmptyEntrysRegex.Split(Regex.Replace(e.Value.ToString(), @"\r\n", " "))[0].Trim();
                    if (e.Format == ExportFormat.Html) //remove leading '-' character from Excel for NYFIX symbols
                    {
                        e.Value = e.Value.ToString().TrimStart('-');
                    }
                }
                else if (column.Header.ToString().Equals("Status") || column.Header.ToString().Equals("Trade Description"))
                {
                    if (e.Format == ExportFormat.ExcelML)
                    {
                        // For example, "Open" becomes "&#79;&#112;&#101;&#110;".
                        e.Value = HtmlEncode(e.Value.ToString());
                    }
                }
                // Runs for every cell after the column-specific steps. Null, empty text and any
                // value whose text is exactly "0", such as a numeric zero, all export as "--". The
                // null test comes first so ToString is never called on null here.
                if (e.Value == null || e.Value.ToString().Equals("0") || String.IsNullOrEmpty(e.Value.ToString()))
                {
                    e.Value = "--";
                }
            }
            if (e.Element == ExportElement.Styles)
            {
                // LastTick and Action are hidden for the duration of the export. LastTick's
                // current visibility is saved first so it can be restored afterwards.
                this._isTickSelected = gvOrdersAlerts.Columns["LastTick"].IsVisible;
                gvOrdersAlerts.Columns["LastTick"].IsVisible = false;
                gvOrdersAlerts.Columns["Action"].IsVisible = false;
            }
            if (e.Element == ExportElement.StyleClosingTags)
            {
                // LastTick returns to its saved visibility. Action is made visible again whatever
                // its state was before the export.
                if (_isTickSelected)
                {
                    gvOrdersAlerts.Columns["LastTick"].IsVisible = true;
                }
                else
                {
                    gvOrdersAlerts.Columns["LastTick"].IsVisible = false;
                }
                gvOrdersAlerts.Columns["Action"].IsVisible = true;
            }
        }

        /// <summary>
        /// Turns every character into a decimal numeric character reference built from its code
        /// value.
        /// </summary>
        private string HtmlEncode(string str)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in str.ToCharArray())
            {
                builder.Append(string.Format("&#{0};", Convert.ToInt16(c)));
            }
            return builder.ToString(); 
        }
    }

    /// <summary>
    /// Supplies the view model to the XAML, and each read of ViewModel asks ClassFactory again.
    /// </summary>
    public class OrderStatusViewModelLocator
    {
        /// <summary>
        /// Always returns false.
        /// </summary>
        public static bool IsInDesignTime
        {
            get { return false; }
        }

        public IOrderStatusViewModel ViewModel
        {
            get { return ClassFactory.CreateInstance<IOrderStatusViewModel>(); }
        }
    }
}
