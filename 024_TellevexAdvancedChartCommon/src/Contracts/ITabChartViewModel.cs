/*
 * Declares the contract for a tabbed chart view model: it holds a list of chart view models, one
 * of them selected, and offers tab, preference, data loading, printing, export and image
 * operations. It raises property-change notifications and reports validation errors through
 * IDataErrorInfo.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Controls;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Models;

namespace Tellevex.AdvancedChart.Common.Contracts
{
    public interface ITabChartViewModel : INotifyPropertyChanged , IDataErrorInfo
    {
        IList<IAdvancedChartViewModel> AdvancedChartViewModels { get; }

        ChartPreference CurrentView { get; set; }

        ChartPreferences Preferences { get; set; }

        IAdvancedChartViewModel SelectedAdvancedChartViewModel { get; set; }

        string Symbol { get; }

        bool HideTabForOneTab { get; set; }

        IChartViewVisibility ChartViewVisibility { get; }

        int MaxTabs { get; set; }

        void Refresh();

        void Clear();

        void RequestData(string symbol);

        void RemoveTab(IAdvancedChartViewModel viewModel);

        void RemoveTab(int index);

        /// <summary>
        /// A caller that passes no index sends -1, and the method returns an int.
        /// </summary>
        int AddTab(int index = -1);

        void SetActiveTab(int index);

        void Print();

        void Export(Stream FileStream, ExportFileType fileType);

        void ApplyPreference(string name);

        void RestoreSystemDefaultView();

        void SaveAsImage();
    }
}
