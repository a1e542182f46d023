/*
 * Wraps one symbol's OptionStatistics together with a fetch time and a LiveVolCacheItemState. It
 * raises PropertyChanged for each, so bindings refresh when a cache update replaces the figures or
 * changes their state. Symbol is fixed at construction. The other three properties notify only
 * when the value actually changes.
 */
using System;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Holds the option statistics of one symbol together with when they were fetched and their
    /// cache state, so bindings and quote items can show both the figures and whether they are
    /// current.
    /// </summary>
    public class OptionStatisticsContainer : Tellevex.Kali.Common.PAL.ObservableObject
    {
        private OptionStatistics _statistics;
        private DateTime _timeStamp;
        private LiveVolCacheItemState _state;

        public OptionStatisticsContainer(string symbol)
        {
            Symbol = symbol;
        }

        public string Symbol { get; private set; }

        public OptionStatistics Statistics
        {
            get { return _statistics; }
            set
            {
                // This is a reference comparison. Assigning the same OptionStatistics instance
                // raises nothing, even if its fields were edited in place, because
                // OptionStatistics does not notify.
                if (_statistics != value)
                {
                    _statistics = value;
                    RaisePropertyChanged(StatisticsPropertyChangedEventArgs);
                }
            }
        }

        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                // DateTime equality compares ticks only. Two stamps with the same ticks but a
                // different Kind therefore raise nothing.
                if (_timeStamp != value)
                {
                    _timeStamp = value;
                    RaisePropertyChanged(TimeStampPropertyChangedEventArgs);
                }
            }
        }

        public LiveVolCacheItemState State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    RaisePropertyChanged(StatePropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// These are created once and shared by every container, so each notification reuses the
        /// same event-args object. The strings must match the property names for bindings to react.
        /// </summary>
        private static System.ComponentModel.PropertyChangedEventArgs StatisticsPropertyChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("Statistics");
        private static System.ComponentModel.PropertyChangedEventArgs TimeStampPropertyChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("TimeStamp");
        private static System.ComponentModel.PropertyChangedEventArgs StatePropertyChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("State");
    }
}
