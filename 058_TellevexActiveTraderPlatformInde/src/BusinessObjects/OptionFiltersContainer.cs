/*
 * Holds a list of filter quote items together with a time stamp and a cache state. Each setter
 * raises a change notification only when the new value differs from the stored one. The list is
 * compared by reference, so editing the current list in place raises nothing; only assigning a
 * different list instance does.
 */
using System;
using System.Collections.Generic;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class OptionFiltersContainer : Tellevex.Kali.Common.PAL.ObservableObject
    {
        private List<FilterQuoteItem> _optionFilterItems;
        private DateTime _timeStamp;
        private LiveVolCacheItemState _state;

        public List<FilterQuoteItem> OptionFilterItems
        {
            get { return _optionFilterItems; }
            set
            {
                if (_optionFilterItems != value)
                {
                    this._optionFilterItems = value;
                    RaisePropertyChanged(OptionFilterItemsPropertyChangedEventArgs);
                }
            }
        }
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                // DateTime equality compares ticks only, so two stamps with the same ticks but a
                // different Kind count as equal and raise nothing.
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
        /// Static, so one args instance per property name serves every container and every raise.
        /// </summary>
        private static System.ComponentModel.PropertyChangedEventArgs OptionFilterItemsPropertyChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("OptionFilterItems");
        private static System.ComponentModel.PropertyChangedEventArgs TimeStampPropertyChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("TimeStamp");
        private static System.ComponentModel.PropertyChangedEventArgs StatePropertyChangedEventArgs = new System.ComponentModel.PropertyChangedEventArgs("State");
    }
}
