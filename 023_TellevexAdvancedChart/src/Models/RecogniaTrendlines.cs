/*
 * Holds a security's stop levels and its support and resistance levels, and exposes one Stop,
 * Support and Resistance value chosen by the current risk factor, stop placement and trading
 * horizon. Changing a selector, or adding to or removing from either collection, raises
 * PropertyChanged for the derived values that depend on it. This lets bound views re-read them
 * without the derived properties storing anything.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Tellevex.AdvancedChart.Enums;
using Tellevex.Ralrivik.Commons;
using Tellevex.Ralrivik.Commons.Services.Recognia;

namespace Tellevex.AdvancedChart.Models
{
    public class RecogniaTrendLines : ViewModelBase
    {
        /// <summary>
        /// Defaults: stop below price, high risk, intermediate-term horizon.
        /// </summary>
        private RecogniaStopPlacement _stopPlacement = RecogniaStopPlacement.Below;
        private RecogniaStopRiskFactor _riskFactor = RecogniaStopRiskFactor.HighRisk;
        private RecogniaEventTradingHorizon _tradingHorizon = RecogniaEventTradingHorizon.IntermediateTerm;

        /// <summary>
        /// Both collections are created once and never replaced, so the CollectionChanged handlers
        /// subscribed in the constructor stay attached for the object's lifetime.
        /// </summary>
        private ObservableCollection<RecogniaStop> _recogniaStops;
        private ObservableCollection<RecogniaSupportResistance> _recogniaSupportResistances;

        public RecogniaTrendLines()
        {
            _recogniaStops = new ObservableCollection<RecogniaStop>();
            _recogniaSupportResistances = new ObservableCollection<RecogniaSupportResistance>();

            _recogniaStops.CollectionChanged += OnrecogniaStopsCollectionChanged;
            _recogniaSupportResistances.CollectionChanged += OnrecogniaSupportResistancesCollectionChanged;
        }

        /// <summary>
        /// Takes the first stop whose risk factor matches StopRiskFactor, then returns Lower for
        /// Below or Upper for Above. It returns 0 when no stop matches or the placement is any
        /// other value. For example, a HighRisk stop with Lower 10 and Upper 12, under the default
        /// settings, yields 10.
        /// </summary>
        public double Stop
        {
            get
            {
                var stop =
                    _recogniaStops.Where(st => st.RiskFactor == StopRiskFactor).FirstOrDefault();
                if (stop == null)
                    return 0;

                switch (StopPlacement)
                {
                    case RecogniaStopPlacement.Below:
                        return stop.Lower;
                    case RecogniaStopPlacement.Above:
                        return stop.Upper;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Takes the first Support entry for the current horizon, or 0 if none exists, so 0 cannot
        /// be told apart from a real price of 0.
        /// </summary>
        public double Support
        {
            get
            {
                var match =
                    _recogniaSupportResistances.Where(
                        sp => sp.Type == RecogniaTrendLineType.Support && sp.TradingHorizon == TradingHorizon).FirstOrDefault();

                if (match == null)
                    return 0;

                return match.Price;
            }
        }

        /// <summary>
        /// Mirrors Support but for Resistance entries; the first match for the horizon wins.
        /// </summary>
        public double Resistance
        {
            get
            {
                var match =
                    _recogniaSupportResistances.Where(
                        sp => sp.Type == RecogniaTrendLineType.Resistance && sp.TradingHorizon == TradingHorizon).FirstOrDefault();

                if (match == null)
                    return 0;

                return match.Price;
            }
        }

        public RecogniaStopPlacement StopPlacement
        {
            get
            {
                return _stopPlacement;
            }
            set
            {
                // The equality check suppresses notifications when the value is unchanged. Stop is
                // re-announced because its result depends on placement.
                if (_stopPlacement != value)
                {
                    _stopPlacement = value;
                    RaisePropertyChanged("StopPlacement");
                    RaisePropertyChanged("Stop");
                }
            }
        }

        public RecogniaStopRiskFactor StopRiskFactor
        {
            get
            {
                return _riskFactor;
            }
            set
            {
                // Stop also depends on the risk factor, so it is re-announced here.
                if (_riskFactor != value)
                {
                    _riskFactor = value;
                    RaisePropertyChanged("StopRiskFactor");
                    RaisePropertyChanged("Stop");
                }
            }
        }

        public RecogniaEventTradingHorizon TradingHorizon
        {
            get
            {
                return _tradingHorizon;
            }
            set
            {
                // The horizon filters both Support and Resistance, so both are re-announced.
                if (_tradingHorizon != value)
                {
                    _tradingHorizon = value;
                    RaisePropertyChanged("TradingHorizon");
                    RaisePropertyChanged("Support");
                    RaisePropertyChanged("Resistance");
                }
            }
        }

        public ObservableCollection<RecogniaStop> RecogniaStops
        {
            get
            {
                return _recogniaStops;
            }
        }   

        public ObservableCollection<RecogniaSupportResistance> RecogniaSupportResistances
        {
            get
            {
                return _recogniaSupportResistances;
            }
        }

        /// <summary>
        /// Fires on any add, remove, replace or reset. Editing an item already in the collection
        /// does not raise CollectionChanged, so that alone does not re-announce these values.
        /// </summary>
        void OnrecogniaSupportResistancesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Support");
            RaisePropertyChanged("Resistance");
        }

        /// <summary>
        /// Any change to the stop list may change which stop matches, so Stop is re-announced.
        /// </summary>
        void OnrecogniaStopsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("Stop");
        }
    }
}
