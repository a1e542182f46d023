/*
 * Builds a chart-selection menu from the imported chart preferences. Each saved view name becomes
 * a sorted entry, with the default one marked, followed by a separator and a "New Chart" entry. A
 * change to the view list or the default name rebuilds the whole list. Clicking an entry calls
 * OnSelectChart, which raises SelectChart with that entry's view name, or an empty name for "New
 * Chart".
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Tellevex.AdvancedChart.Common.Extensions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Menu Item data for chart simply access 
    /// the single selection container support
    /// mentioned in the base type.
    /// </summary> 
    public class ChartMenuItems : MenuItemDataCollection
    {
        private System.Windows.Input.ICommand _menuItemClickCommand;

        private IChartPreferences _chartPref;
        [Import]
        public IChartPreferences ChartPref
        {
            get { return _chartPref; }
            set
            {
                // Detaching from the old instance before attaching to the new one stops a replaced
                // preferences object from triggering rebuilds. It also keeps a repeated assignment
                // of the same instance from adding a second handler.
                if (_chartPref != null)
                {
                    _chartPref.PropertyChanged -= OnChartPrefPropertyChanged;
                }
                _chartPref = value;
                if (_chartPref != null)
                {
                    _chartPref.PropertyChanged += OnChartPrefPropertyChanged;
                }
            }
        }

        private List<string> _chartList;

        public System.Windows.Input.ICommand MenuItemClickCommand
        {
            get { return _menuItemClickCommand; }
        }

        public ChartMenuItems()
        {
            // This must run before PopulateMenuItems, because the import sets ChartPref and
            // PopulateMenuItems reads _chartPref.DefaultViewName without a null check.
            ClassFactory.Container.SatisfyImportsOnce(this);

            _menuItemClickCommand = new MenuItemClickedCommand();
            PopulateMenuItems();
        }


        public event EventHandler<ChartMenuEventArgs> SelectChart;

        public void OnSelectChart(string chartViewName)
        {
            if (SelectChart != null)
            {
                SelectChart(this, new ChartMenuEventArgs(chartViewName));
            }
        }

        /// <summary>
        /// Only these two preference names trigger a rebuild; any other property change leaves the
        /// menu as it is.
        /// </summary>
        private void OnChartPrefPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ChartViews") || e.PropertyName.Equals("DefaultViewName"))
            {
                PopulateMenuItems();
            }
        }

        private void PopulateMenuItems()
        {
            var defaultChart = _chartPref.DefaultViewName;

            if (Items.Count > 0)
            {
                Items.Clear();
            }

            if (ChartPref != null &&
                !string.IsNullOrEmpty(ChartPref.ChartViews))
            {
                // The names are sorted with the default string comparer, so menu order does not
                // follow saved order. For example, views Beta and Alpha with Beta as default give
                // "Alpha", "Beta (Default)", a separator and "New Chart".
                _chartList = ChartPreferenceExtensions.GetSavedChartNames(ChartPref.ChartViews);
                _chartList.Sort();

                foreach (var viewName in _chartList)
                {
                    Items.Add(new ChartMenuItem(viewName, viewName.Equals(defaultChart), OnSelectChart));
                }
            }

            // The separator is added only when at least one saved view was listed, so with no
            // saved views the menu holds just the "New Chart" entry.
            if (Items.Count > 0)
            {
                Items.Add(new MenuItemData { IsSeparator = true });
            }
            // The empty name makes SetText show "New Chart" and makes a click raise SelectChart
            // with an empty string.
            Items.Add(new ChartMenuItem(string.Empty, false, OnSelectChart));
        }




        private class ChartMenuItem : MenuItemData
        {
            private string _chartViewName;
            private Action<string> _selectChart;
            private bool _isDefault;

            public ChartMenuItem(string chartViewName, bool isDefault, Action<string> selectChart)
            {
                _chartViewName = chartViewName;
                _selectChart = selectChart;
                _isDefault = isDefault;

                SetText();
            }

            public bool IsDefault
            {
                get
                {
                    return _isDefault;
                }
                set
                {
                    if(_isDefault != value)
                    {
                        _isDefault = value;
                        SetText();
                    }
                }
            }

            public override void OnClick()
            {
                if (_selectChart != null)
                {
                    _selectChart(_chartViewName);
                }
            }

            private void SetText()
            {
                // An empty name takes precedence over the default flag, so the new-chart entry
                // never shows the default suffix.
                if (string.IsNullOrEmpty(_chartViewName))
                {
                    Text = "New Chart";
                    return;
                }
                if (_isDefault)
                {
                    Text = _chartViewName + " (Default)";
                    return;
                }
                Text = _chartViewName;
            }
        }
    }
}
