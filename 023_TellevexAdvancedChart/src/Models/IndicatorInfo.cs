/*
 * Holds one indicator's chart display state: whether it is visible, whether it was recently
 * selected, its group name and its helper.
 */
using Tellevex.WealthLab.Chart.Models;
using System.ComponentModel;

namespace Tellevex.AdvancedChart.Models
{
    public class IndicatorInfo : INotifyPropertyChanged
    {
        public bool IsVisible { get; set; }
        public bool IsRecentlySelected { get; set; }
        public IndicatorHelper IndicatorHelper { get; set; }

        public string GroupName { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
