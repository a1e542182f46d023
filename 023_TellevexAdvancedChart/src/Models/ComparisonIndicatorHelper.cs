/*
 * Loads bars for comparison symbols and keeps, for each indicator descriptor, the loaded bars, the
 * data series drawn from them and a streaming processor. MakeRequest loads history at the main
 * chart's time scale. On success, UpdateBars stores the bars or creates the descriptor's entry,
 * and only then do the base-class completion handling and the optional OnCompletedCallback run.
 * Live ticks go through ProcessStreamingTick, which lets each entry's processor try the tick and
 * rebuilds the series of the first entry that accepts it. ClearData and RemoveIndicatorData drop
 * entries, after which GetDataSeries returns null for them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Exceptions;
using Tellevex.WealthLab.Models;
using Tellevex.Ralrivik.Commons.Composition;


namespace Tellevex.AdvancedChart.Models
{
    /// <summary>
    /// MEF exports this concrete type, and because it is NonShared, each importer gets its own
    /// instance with its own dictionary.
    /// </summary>
    [Export(typeof(ComparisonIndicatorHelper)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class ComparisonIndicatorHelper : ComparisonIndicatorHelperBase
    {
        /// <summary>
        /// Per-descriptor state; Processor is created with the first loaded bars and kept across
        /// later reloads.
        /// </summary>
        class ComparisonData
        {
            public DataSeries DataSeries { get; set; }
            public Bars Bars { get; set; }
            public StreamingDataProcessor Processor { get; set; }
        }

        /// <summary>
        /// Descriptors count as the same entry only as far as IndicatorDescriptor's equality says
        /// they match.
        /// </summary>
        private Dictionary<IndicatorDescriptor, ComparisonData> _indicatorData;

        public ComparisonIndicatorHelper()
        {
            _indicatorData = new Dictionary<IndicatorDescriptor, ComparisonData>();
        }

        /// <summary>
        /// Optional import: it may stay null, and then MakeRequest does nothing.
        /// </summary>
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public IBarsDataProvider BarsDataProvider { get; set; }

        private System.Action<Bars> _onCompleted;
        public System.Action<Bars> OnCompletedCallback
        {
            get
            {
                return _onCompleted;
            }
            set
            {
                _onCompleted = value;
            }
        }

        private System.Action<HistoricalDataException> _onError;
        public System.Action<HistoricalDataException> OnErrorCallback
        {
            get
            {
                return _onError;
            }
            set
            {
                _onError = value;
            }
        }

        public override string FriendlyName
        {
            get { return "ComparisonIndicatorHelper"; }
        }

        protected override bool IsHidden
        {
            get { return true; }
        }

        /// <summary>
        /// Stores the symbol as the default of parameter 0; MakeRequest reads the symbol to load
        /// from a descriptor's parameter 0.
        /// </summary>
        public void SetSymbol(String symbol)
        {
            this.ParamDefaults[0] = symbol;
        }

        public override void MakeRequest(IndicatorDescriptor indDesc)
        {
            // No request is made while the provider, the chart or its bars are missing, and no
            // callback fires in that case.
            if (this.BarsDataProvider != null && this.Chart != null && this.Chart.Bars != null)
            {
                // Derived from the main chart's bar data scale, so the comparison load follows the
                // chart's current period and frequency.
                var timeScale = GetTimeScale();
                this.BarsDataProvider.LoadBars(
                    indDesc.Parameters[0].ToString(), timeScale.TimePeriod, timeScale.FrequencyScale, timeScale.CustomFrequency, true, (bars) =>
                    {
                        // UpdateBars runs first so the descriptor has an entry, because
                        // UpdateDataSeries writes only to existing entries.
                        UpdateBars(indDesc, bars);
                        OnRequestCompleted(indDesc, bars);
                        if (_onCompleted != null)
                        {
                            _onCompleted(bars);
                        }                        
                    },  (e) =>
                    {
                        // The base class is told of the failure first. The external callback then
                        // gets a new HistoricalDataException carrying the failed symbol and the
                        // provider's inner exception.
                        OnRequestError(indDesc);
                        if (_onError != null)
                        {
                            _onError(new HistoricalDataException(e.Symbol, "Failed to get historical data for comparison.", e.InnerException));
                        }
                    });
            }
        }

        private TimeScale GetTimeScale()
        {
            return TimeScale.FromBarDataScale(this.Chart.Bars.DataScale);
        }

        public override DataSeries GetDataSeries(IndicatorDescriptor descriptor)
        {
            if (_indicatorData.ContainsKey(descriptor))
            {
                return _indicatorData[descriptor].DataSeries;
            }

            return null;
        }

        public override void ClearData()
        {
            _indicatorData.Clear();
        }

        public void ProcessStreamingTick(string symbol, Bar bar, Bars mainSymbolBars, bool extendedHourEnabled)
        {
            // The loop walks a copied list of the entries rather than the dictionary itself.
            var indList = _indicatorData.ToList();
            
            foreach (var pair in indList)
            {
                var processor = pair.Value.Processor;
                var bars = pair.Value.Bars;

                // Extended-hours handling is requested only when the main symbol's bars are
                // intraday and extended hours are enabled.
                var isTickProcessed = processor.Process(symbol, bar, bars, mainSymbolBars.IsIntraday && extendedHourEnabled);
                
                if (isTickProcessed)
                {
                    pair.Value.DataSeries = GenerateDataSeries(bars, mainSymbolBars);
                    // Stops after the first entry whose processor accepts the tick, so at most one
                    // series is rebuilt per tick.
                    break;
                }
            }
        }

        protected override void RemoveIndicatorData(IndicatorDescriptor indDesc)
        {
            if (_indicatorData.ContainsKey(indDesc))
            {
                _indicatorData.Remove(indDesc);
            }
        }

        protected override void UpdateDataSeries(IndicatorDescriptor indDesc, DataSeries ds)
        {
            if (_indicatorData.ContainsKey(indDesc))
            {
                _indicatorData[indDesc].DataSeries = ds;
            }
        }

        /// <summary>
        /// A reload replaces only Bars and keeps the existing processor and data series. A first
        /// load creates the entry with a new processor and no series yet.
        /// </summary>
        private void UpdateBars(IndicatorDescriptor indDesc, Bars bars)
        {
            if (_indicatorData.ContainsKey(indDesc))
            {
                _indicatorData[indDesc].Bars = bars;
            }
            else
            {
                _indicatorData[indDesc] = new ComparisonData { Bars = bars, Processor = new StreamingDataProcessor()};
            }
        }
    }
}
