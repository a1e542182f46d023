/*
 * Maps between a chart style name and its ChartStyle object for bindings, looking both up in a
 * ChartStylesModelCollection built when the converter is created. Blank or unknown names convert
 * to the default style, and a style with no matching entry converts back to the default style's
 * name.
 */
using System;
using System.Windows.Data;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.AdvancedChart.Converters
{
    public class ChartStyleNameToChartStyleConverter : IValueConverter
    {
        public ChartStyleNameToChartStyleConverter()
        {
            // Each converter instance builds its own collection, which both conversion directions
            // search.
            ChartStylesModels = new ChartStylesModelCollection();
        }

        private ChartStylesModelCollection ChartStylesModels { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var chartStyleName = value as string;
            if (!String.IsNullOrWhiteSpace(chartStyleName))
            {
                ChartStylesModel chartStyleModel = ChartStylesModels.Find(chartStyleName);
                if (chartStyleModel != null)
                {
                    return chartStyleModel.ChartStyle;
                }                
            }

            // Reached for null, blank or unknown names, so the binding receives the default chart
            // style instead.
            return ChartStylesModels.Find(ChartStylesModelCollection.DefaultChartStyleName).ChartStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ChartStyle)
            {
                ChartStylesModel chartStyleModel = ChartStylesModels.Find(value as ChartStyle);
                if (chartStyleModel != null)
                {
                    return chartStyleModel.Name;
                }
            }

            return ChartStylesModelCollection.DefaultChartStyleName;
        }
    }
}
