namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using BusinessObjects;
    using Kali.Common.PAL;
    using Kali.Common.Util;

    /// <summary>
    /// View Model for the individual rows in the Time and Sales grid.
    /// </summary>
    public class TimeAndSalesWrapper : ObservableObject
    {
        private TimeAndSale _item;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="item"></param>
        public TimeAndSalesWrapper(TimeAndSale item) 
        {
            _item = item;
        }

        /// <summary>
        /// Raises PropertyChanged when set.
        /// </summary>
        public TimeAndSale Item
        {
            get
            {
                return _item;
            }

            set
            {
                _item = value;
                RaisePropertyChanged("Item");
            }
        }
    }

    /// <summary>
    /// Regulates notifications Collection Changed events for new items displayed in the Time and Sales grid.
    /// Handles any timers needed to ensure that all updates are throttled to the desired interval.
    /// </summary>
    public class ObservableTimeAndSalesData : INotifyCollectionChanged, IEnumerable
    {
        private List<TimeAndSalesWrapper> _displayedTimeAndSalesList;
        private LinkedList<TimeAndSale> _streamingTimeAndSalesList;
        
        private System.Windows.Threading.DispatcherTimer _timer;
        private bool _tickReceived = false;
        private TimeSpan _updateInterval;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ObservableTimeAndSalesData()
        {
            _displayedTimeAndSalesList = new List<TimeAndSalesWrapper>();
            _streamingTimeAndSalesList = new LinkedList<ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.TimeAndSale>();
            // Throttle period of 300 ms, so the full grid is repainted at most about three times a
            // second.
            _updateInterval = new TimeSpan(0, 0, 0, 0, 300);
        }

        /// <summary>
        /// Sets the number of visible rows in the time and sales grid.
        /// </summary>
        public int NumberOfTimeAndSaleRows { get; set; }
        

        private event NotifyCollectionChangedEventHandler _collectionChanged;
        /// <summary>
        /// CollectionChanged event handler.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                _collectionChanged += value;
            }
            remove
            {
                _collectionChanged -= value;
            }
        }

        /// <summary>
        /// Adds a new item to the top of the time and sales list.  
        /// Also drops the last item off the time and sales list to maintain the number of visible rows to the sales grid.
        /// Delivery of notifications to the displayed list for re-painting is throttled to avoid overpainting.
        /// </summary>
        /// <param name="timeAndSale">New TimeAndSale item.</param>
        public void AddFirst(TimeAndSale timeAndSale)
        {
            NotifyCollectionChangedEventArgs arg;
            
            // If the visual grid is not filled yet, just add the new item to the visible list.
            if (_displayedTimeAndSalesList.Count < NumberOfTimeAndSaleRows)
            {
                _displayedTimeAndSalesList.Insert(0, new TimeAndSalesWrapper(timeAndSale));
                _streamingTimeAndSalesList.AddFirst(timeAndSale);

                // The Add event carries the wrapper that was just inserted, and index 0 matches
                // where it went.
                if (_collectionChanged != null)
                {
                    arg = new NotifyCollectionChangedEventArgs(
                                    NotifyCollectionChangedAction.Add,
                                    _displayedTimeAndSalesList[0],
                                    0);

                    _collectionChanged(this, arg);
                }
            }
            else // Otherwise, update our streaming list immediately, but update the visible list on a timer to throttle the updates to the grid.
            {
                // If this is the first item added since the last tick, set up our timer.
                if (_timer == null)
                {
                    _timer = new System.Windows.Threading.DispatcherTimer();
                    _timer.Interval = _updateInterval;

                    _timer.Tick += (object e, EventArgs s) =>
                        {
                            // A tick with no new trade since the last one does nothing, which
                            // keeps idle ticks from repainting the grid.
                            if (_tickReceived)
                            {
                                List<TimeAndSale> streamingList = _streamingTimeAndSalesList.ToList();

                                // The existing wrappers are given new items rather than being
                                // replaced, so each row raises only an Item property change and no
                                // collection event is sent.
                                for (int i = 0; i < NumberOfTimeAndSaleRows; i++)
                                {
                                    _displayedTimeAndSalesList[i].Item = streamingList[i];
                                }
                                _tickReceived = false;
                            }
                        };

                    _timer.Start();   
                }

                // The streaming list keeps the same length as the grid, since each new trade at
                // the front pushes the oldest one off the end.
                _streamingTimeAndSalesList.AddFirst(timeAndSale);
                _streamingTimeAndSalesList.RemoveLast();

                // Many trades in one 300 ms period cause only one repaint, which shows the newest
                // rows.
                _tickReceived = true;
            }
        }

        /// <summary>
        /// Resets the collections, cancels the timer, and tells the visual grid to clear it's list.
        /// </summary>
        public void Clear()
        {
            // Both lists are emptied first, so the next AddFirst starts filling the grid again one
            // row at a time.
            _displayedTimeAndSalesList.Clear();
            _streamingTimeAndSalesList.Clear();

            // Cancel the timer if set.  The _tickReceived flag will be ignored once the list is cleared.
            if (_timer != null)
            {
                _timer.Stop();
                // The timer is set to null so the next full-grid AddFirst makes a new one. This
                // also makes sure a stale tick does not index the emptied lists.
                _timer = null;
            }

            // send the Reset message to the time and sales view to clear it's display.
            UISync.Post(new UISync.SimpleSendOrPostDelegate(() =>
                                                            {
            if (_collectionChanged != null)
            {
                                    NotifyCollectionChangedEventArgs arg = new NotifyCollectionChangedEventArgs(
                                                                              NotifyCollectionChangedAction.Reset);

                                    _collectionChanged(this, arg);
            }
                                                            }));
        }

        /// <summary>
        /// IEnumerable.GetEnumerator implementation over the displayed rows.
        /// </summary>
        /// <returns>iterator.</returns>
        public IEnumerator GetEnumerator()
        {
            return _displayedTimeAndSalesList.GetEnumerator();
        }
    }

    /// <summary>
    /// Small class used to cache the last used values for the preset/template feature.  Assumption is that
    /// it will be treated as a readonly structure - once initialized, it will not change.
    /// </summary>
    public struct PersistedData
    {
        // Fields
        // The TradeActionItem representing the last trade action selected (if any).
        public Trade.TradeActionItem TradeAction;

        // The OrderTypeItem representing the last order type selected (if any).
        public Trade.OrderTypeItem OrderType;

        // The route representing the last order route selected (if any).
        public string Route;

        // The TIFItem representing the last tif selected (if any).
        public Trade.TIFItem TIF;

        // The ConditionItem representing the last condition selected (if any).        
        public Trade.ConditionItem Condition;

        // The last limit stop amount entered (if any).
        public double LimitStop;

        // The last stop amount entered (if any).
        public double Stop;

        // The last trail amount entered (if any).
        public double TrailAmt;

        // The last discretionary amount entered (if any).
        public double DiscretionaryAmt;

        // The last displayQuantity entered (if any).
        public string DisplayQty;


        /// <summary>
        /// Constructor to initialize an instance of this structure.
        /// </summary>
        /// <param name="action">TradeActionItem for last used trade action.</param>
        /// <param name="orderType">OrderTypeItem for last used order type.</param>
        /// <param name="route">string containing the last used route.</param>
        /// <param name="tif">TIFItem for the last used TIF.</param>
        /// <param name="condition">ConditionItem for the last used condition.</param>
        /// <param name="limitStop">string containing the last limitStop value.</param>
        /// <param name="stop">string containing the last stop value.</param>
        /// <param name="trailAmt">string containing the last trailAmt value.</param>
        /// <param name="discAmt">string containing the last discAmt value.</param>
        /// <param name="displayQty">string containing the last displayQty value.</param>
        public PersistedData(
                Trade.TradeActionItem action,
                Trade.OrderTypeItem orderType,
                string route,
                Trade.TIFItem tif,
                Trade.ConditionItem condition,
                string limitStop,
                string stop,
                string trailAmt,
                string discAmt,
                string displayQty
            )
        {
            TradeAction = action;
            OrderType = orderType;
            Route = route;
            TIF = tif;
            Condition = condition;
            LimitStop = String.IsNullOrEmpty(limitStop) ? 0.0 : Convert.ToDouble(limitStop);
            Stop = String.IsNullOrEmpty(stop) ? 0.0 : Convert.ToDouble(stop);
            TrailAmt = String.IsNullOrEmpty(trailAmt) ? 0.0 : Convert.ToDouble(trailAmt);
            DiscretionaryAmt = String.IsNullOrEmpty(discAmt) ? 0.0 : Convert.ToDouble(discAmt);
            DisplayQty = displayQty;
        }

        /// <summary>
        /// Returns true if any of the stored values has data.
        /// </summary>
        public bool HasData
        {
            get
            {
                // Entering a zero amount on purpose can't be told apart from entering nothing, so
                // it doesn't count as data.
                return  (TradeAction != null) || (OrderType != null) || !String.IsNullOrEmpty(Route) ||
                        (TIF != null) || (Condition != null) || LimitStop != 0.0 || Stop != 0.0 ||
                        TrailAmt != 0.0 || DiscretionaryAmt != 0.0 || !String.IsNullOrEmpty(DisplayQty);
            }
        }
    }
}
