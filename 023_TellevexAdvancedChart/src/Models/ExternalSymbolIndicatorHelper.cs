/*
 * Loads bars for one external symbol and keeps a single slot holding bars, the derived data series
 * and a streaming processor, whichever descriptor the request came from. MakeRequest resolves the
 * data provider on first use through ServiceManager, loads history at the main chart's time scale,
 * stores the bars and then hands off to the base class. ProcessStreamingTick feeds live ticks to
 * the processor and rebuilds the series when a tick is accepted. ClearData empties the slot but
 * keeps the processor.
 */
using System;
using System.ComponentModel.Composition;
using Tellevex.AdvancedChart.Common.Contracts;
using Tellevex.AdvancedChart.Common.Models;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Exceptions;
using Tellevex.WealthLab.Models;
using Tellevex.Ralrivik.Commons.Composition;


namespace Tellevex.AdvancedChart.Models
{
    public class ExternalSymbolIndicatorHelper : ExternalSymbolIndicatorHelperBase
    {
        class ExternalData
        {
            public DataSeries DataSeries { get; set; }
            public Bars Bars { get; set; }
            public StreamingDataProcessor Processor { get; set; }
        }

        ExternalData _indicatorData;

        /// <summary>
        /// The processor is created once here and survives ClearData and every reload.
        /// </summary>
        public ExternalSymbolIndicatorHelper(string symbol, string symbolDesc, string friendlyName)
            : base(null, symbol, symbolDesc, friendlyName)
        {
            _indicatorData = new ExternalData();
            _indicatorData.Processor = new StreamingDataProcessor();
        }

        [Import(AllowDefault = true, AllowRecomposition = true)]
        public IBarsDataProvider BarsDataProvider { get; set; }

        public void SetSymbol(String symbol)
        {
            this.ParamDefaults[0] = symbol;
        }

        public override void MakeRequest(IndicatorDescriptor indDesc)
        {
            // Provider imports are resolved on the first request rather than at construction.
            if (this.BarsDataProvider == null)
            {
                ServiceManager.SatisfyImportsOnce(this);

                //Need to set the BarsCache to manage its own in memory cache.
                if (this.BarsDataProvider != null)
                {
                    this.BarsDataProvider.BarsCache = new SingleSymbolBarsCache();
                }
            }

            // Nothing is requested while the provider, the chart or its bars are missing.
            if (this.BarsDataProvider != null && this.Chart != null && this.Chart.Bars != null)
            {
                var timeScale = GetTimeScale();
                this.BarsDataProvider.LoadBars(
                    indDesc.Parameters[0].ToString(), timeScale.TimePeriod, timeScale.FrequencyScale, timeScale.CustomFrequency, true, (bars) =>
                    {
                        UpdateBars(indDesc, bars);
                        OnRequestCompleted(indDesc, bars);
                    }, (e) =>
                    {
                        // Failures reach only the base class; no callback or exception details are
                        // passed on.
                        OnRequestError(indDesc);
                    }
                );
            }
        }

        protected override DataSeries GetDataSeries()
        {
            return _indicatorData.DataSeries;
        }

        public override void ClearData()
        {
            _indicatorData.Bars = null;
            _indicatorData.DataSeries = null;
        }

        public void ProcessStreamingTick(string symbol, Bar bar, Bars mainSymbolBars, bool extendedHourEnabled)
        {
            var processor = _indicatorData.Processor;
            var bars = _indicatorData.Bars;

            // Either no bars have loaded yet or ClearData has run, so there is nothing for the
            // tick to update.
            if (bars == null)
            {
                return;
            }

            var isTickProcessed = processor.Process(symbol, bar, bars, mainSymbolBars.IsIntraday && extendedHourEnabled);

            if (isTickProcessed)
            {
                _indicatorData.DataSeries = GenerateDataSeries(bars, mainSymbolBars);
            }
        }

        private TimeScale GetTimeScale()
        {
            return TimeScale.FromBarDataScale(this.Chart.Bars.DataScale);
        }

        protected override void UpdateDataSeries(DataSeries ds)
        {
            _indicatorData.DataSeries = ds;
        }

        /// <summary>
        /// The descriptor is ignored: every request overwrites the same single slot.
        /// </summary>
        private void UpdateBars(IndicatorDescriptor indDesc, Bars bars)
        {
            _indicatorData.Bars = bars;
        }
    }
}
