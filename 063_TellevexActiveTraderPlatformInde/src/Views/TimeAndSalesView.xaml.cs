/*
 * Hosts the time-and-sales grid. The constructor creates its view model through the class factory
 * and sets it as the data context. When the view model raises NeedViewAction, the view exports
 * TimeSalesGrid as text or CSV. Each export starts with header lines built from the symbol, the
 * selected filter date and the filter summaries, and the export manager is created on first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels;

using Tellevex.Kali.Common.Util;

using Telerik.Windows.Controls.GridView;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Views
{
    /// <summary>
    /// Interaction logic for TimeAndSalesView.xaml
    /// </summary>
    [Export("TimeAndSalesView", typeof(UserControl))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TimeAndSalesView : UserControl
    {
        private ITimeAndSalesViewModel _viewModel;
        private IExportManager _exportManager;

        public TimeAndSalesView()
        {
            this.InitializeComponent();
            _viewModel = ClassFactory.CreateInstance<ITimeAndSalesViewModel>();
            this.DataContext = _viewModel;

            // The proxy resource gets the same data context, but only when the view declares it.
            if(this.Resources.Contains("dataContextProxy"))
                ((Utility.DataContextProxy)this.Resources["dataContextProxy"]).DataSource = this.DataContext;

            // This cast throws if the view model does not also implement INotifyPropertyChanged.
            if(_viewModel != null)
                ((INotifyPropertyChanged)_viewModel).PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName.Equals("NeedViewAction"))
            {
                // The view model must also implement IViewModel. Action values other than the two
                // export cases are ignored.
                switch(((IViewModel)_viewModel).NeedViewAction)
                {
                    case ViewAction.ExportXls:
                        Export(Telerik.Windows.Controls.ExportFormat.Text);
                        break;

                    case ViewAction.ExportCsv:
                        Export(Telerik.Windows.Controls.ExportFormat.Csv);
                        break;
                }
            }
        }

        private void Export(Telerik.Windows.Controls.ExportFormat exportFormat)
        {
            IList<string> headerInfos = new List<string>();
            headerInfos.Add("Time & Sales");
            // Without response data the null-conditional yields null, which interpolates as an
            // empty symbol line.
            headerInfos.Add($"{_viewModel.TimeAndSalesResponseData?.Request.Symbol}");

            // A null date also gives an empty line. Otherwise the date is written as two-digit
            // month, two-digit day and four-digit year.
            headerInfos.Add($"{_viewModel.FilterSelectedDate:MM/dd/yyyy}");
            headerInfos.Add($"Hours: {_viewModel.TimeAndSalesFiltersData.FilterHourSummary}");
            headerInfos.Add($"Price: {_viewModel.TimeAndSalesFiltersData.FilterPriceSummary}");
            headerInfos.Add($"Exch: {_viewModel.TimeAndSalesFiltersData.FilterExchangeSummary}");
            headerInfos.Add($"Size: {_viewModel.TimeAndSalesFiltersData.FilterSizeSummary}");

            if(_exportManager == null)
                _exportManager = ClassFactory.CreateInstance<IExportManager>();

            _exportManager.Export(TimeSalesGrid, exportFormat, headerInfos.ToArray(), null, true, true);
        }
    }
}
