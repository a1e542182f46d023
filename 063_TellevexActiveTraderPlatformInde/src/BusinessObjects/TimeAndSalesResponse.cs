/*
 * Holds the result of one time-and-sales request (the request, its id, a latest timestamp and an
 * observable list of rows) and tells bound listeners when its cache status changes. Only
 * ItemStatus raises a change notification, so replacing Items or setting the other properties goes
 * unannounced.
 */
using System;
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.PAL;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class TimeAndSalesResponse : ObservableObject
    {
        /// <summary>
        /// One shared args instance is reused for every ItemStatus notification, so no object is
        /// allocated per change.
        /// </summary>
        private static readonly PropertyChangedEventArgs ItemStatusPropertyChangedEventArgs = new PropertyChangedEventArgs("ItemStatus");

        public ObservableCollection<HistoricalTimeAndSales> Items { get; set; }
        public int RequestId { get; set; }
        public DateTime LastDateTime { get; set; }
        public TimeAndSalesRequest Request { get; set; }

        public TimeAndSalesResponse()
        {
            this.Items = new System.Collections.ObjectModel.ObservableCollection<HistoricalTimeAndSales>();
        }

        private TimeAndSalesCacheItemStatus _itemStatus;
        public TimeAndSalesCacheItemStatus ItemStatus 
        {
            get
            {
                return _itemStatus;
            }
            set
            {
                if (_itemStatus != value)
                {
                    _itemStatus = value;
                    this.RaisePropertyChanged(ItemStatusPropertyChangedEventArgs);
                }
            }
        }
        
    }
}
