/*
 * Contract for the chart view model a view binds to: it raises property-change notifications and
 * reports validation errors through IDataErrorInfo. Callers set the period, frequency and custom
 * intraday value, then either request data for a symbol or hand in bars directly, and layer
 * comparisons, indicators and drawing objects on top. It also exposes commands for chart style,
 * price axis and restoring settings, plus export to a stream and applying a saved Preference.
 */
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Chart.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Tellevex.AdvancedChart.Common.Contracts
{
    public interface IAdvancedChartViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        IStreamingDataProvider StreamingDataProvder { get; set; }

        Preference CurrentChartState { get; }

        IAdvancedChartVisibility Visibilities { get; }

        TimePeriodType TimePeriod { get; set; }

        FrequencyScaleType TimeFrequency { get; set; }

        int CustomIntraday { get; set; }

        ChartSettings ChartSettings { get; }

        string Symbol { get; }

        bool DualAxisComparison { get; set; }

        ChartGlyphManager ChartGlyphs { get; }

        IndicatorManager Indicators { get; }

        Bars Bars { get; }

        bool IsChartMiniature { get; set; }

        bool IsLoaded { get; }

        bool IsComparisonActive { get; }

        DelegateCommand<string> ChangeChartStyleCommand { get; }

        DelegateCommand RestoreSettingsCommand { get; }

        DelegateCommand<string> ChangePriceAxisCommand { get; }

        DelegateCommand RestoreTechnicalAnalysisCommand { get; }

        void ScrollToCenter(int bar);

        void ScrollToCenter(DateTime dt);

        void SetSourceBars(Bars bars);

        void Refresh();

        void RequestData(string symbol);

        void Export(Stream fileStream, ExportFileType fileType);

        void AddCompare(string symbols);

        void RemoveCompare(string symbol);

        void SetFromToDate(DateTime fromDate, DateTime toDate);

        /// <summary>
        /// Returns a list of descriptors, so one indicator name can yield more than one entry.
        /// </summary>
        IList<IndicatorDescriptor> AddIndicator(string indicatorName);

        void RemoveIndicator(IndicatorDescriptor indictorDescriptor);

        /// <summary>
        /// Tool arguments pass as an untyped params array; the returned object is what
        /// RemoveDrawingObject later takes.
        /// </summary>
        ChartDrawingObject AddDrawingObject(DrawingToolType type, params object[] parameters);

        void RemoveDrawingObject(ChartDrawingObject drawingObject);

        void ApplyPreference(Preference preference, SaveOptions saveOptions);

        void SetMinMaxPrice(double min, double max);
    }
}
