using System;
using System.Collections.Generic;
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Carries one history request through its fetch, holding the caller's request, the account
    /// being fetched, the date window actually sent, and counters for retries and sub-requests.
    /// </summary>
    public class HistoryWrapper
    {
        /// <summary>
        /// Gets or sets the original request parameter.
        /// </summary>
        /// <value>
        /// The original request parameter.
        /// </value>
        public HistoryRequest OriginalRequestParam { get; set; }

        /// <summary>
        /// Gets or sets the account in flight.
        /// </summary>
        /// <value>
        /// The account in flight.
        /// </value>
        public String AccountInFlight { get; set; }

        /// <summary>
        /// Gets or sets the request from.
        /// </summary>
        /// <value>
        /// The request from.
        /// </value>
        public DateTime FromDate { get; set; }

        /// <summary>
        /// Gets or sets the request to.
        /// </summary>
        /// <value>
        /// The request to.
        /// </value>
        public DateTime ToDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [populate intra day].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [populate intra day]; otherwise, <c>false</c>.
        /// </value>
        public bool PopulateIntraDay { get; set; }

        /// <summary>
        /// Gets or sets the retry count.
        /// </summary>
        /// <value>
        /// The retry count.
        /// </value>
        public int RetryCount { get; set; }

        /// <summary>
        /// Gets or sets the type of the request.
        /// </summary>
        /// <value>
        /// The type of the request.
        /// </value>
        public HistoryRequestType RequestType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show settlement in core accounts].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show settlement in core accounts]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowSettlementInCoreAccounts { get; set; }

        public int VMRequestCount { get; set; }
        public int SubrequestCount { get; set; }
    }

    /// <summary>
    /// Cache key for history data. A date-range key matches on account and calendar day only, so a
    /// time of day in the start or end dates never splits one range into two keys.
    /// </summary>
    public class HistoryKey
    {
        private string _acctNum;
        private DateTime _startDate;
        private DateTime _endDate;
        private bool _isIntraday = false;

        public HistoryKey(string acctNum, DateTime startDate, DateTime endDate)
        {
            _acctNum = acctNum;
            _startDate = startDate;
            _endDate = endDate;
            _isIntraday = false;
        }

        /// <summary>
        /// Intraday key for the account. The dates keep their default value, so the key's hash
        /// depends only on the account.
        /// </summary>
        public HistoryKey(string acctNum)
        {
            _acctNum = acctNum;
            _isIntraday = true;
        }

        /// <summary>
        /// Compares the two objects
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A direct cast, so comparing with an object that is not a HistoryKey throws rather
            // than returning false.
            HistoryKey other = (HistoryKey)obj;
            // An intraday key compares on the account alone, and the flag of the other key is not
            // checked. A range key with the same account still tests equal when it is on the left
            // of this call.
            if (_isIntraday)
            {
                return _acctNum.Equals(other._acctNum);
            }
            else
            {
                // A range key needs the account, the start day and the end day to all match. The
                // time of day is dropped on both sides.
                return _acctNum.Equals(other._acctNum)
                    && _startDate.Date == other._startDate.Date
                   && _endDate.Date == other._endDate.Date;
            }
        }

        public override int GetHashCode()
        {
            // Hashes the same date-only values that Equals compares, so keys that differ only in
            // time of day land in the same bucket. The intraday flag is mixed in as well, so an
            // intraday key and a range key for one account usually hash apart.
            return _acctNum.GetHashCode() ^ _startDate.Date.GetHashCode()
                ^ _endDate.Date.GetHashCode()
                ^ _isIntraday.GetHashCode();
        }
    }

    public class HistoryRequest
    {
        /// <summary>
        /// Sets the account number
        /// </summary>
        public string AccountNumber { get; set; }

        /// <summary>
        /// Sets the account name
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// Sets From date
        /// </summary>
        /// <value>
        /// format - mm/dd/yyyy
        /// </value>
        public DateTime FromDate { get; set; }

        /// <summary>
        /// Sets To date
        /// </summary>
        /// <value>
        /// format - mm/dd/yyyy
        /// </value>
        public DateTime ToDate { get; set; }

        /// <summary>
        /// Sets the ShowSettlementInCoreAccounts
        /// </summary>
        public bool ShowSettlementInCoreAccounts { get; set; }
    }

    /// <summary>
    /// Cached list of history rows for one request. ItemStatus raises change notification so a
    /// bound view can follow loading progress.
    /// </summary>
    public class HistoryCacheItem : Kali.Common.PAL.ObservableObject
    {
        private HistoryCacheItemStatus _itemStatus;
        /// <summary>
        /// Item List
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<History> Items { get; set; }

        /// <summary>
        /// Set the cache status
        /// </summary>
        public HistoryCacheItemStatus ItemStatus
        {
            get { return _itemStatus; }
            set
            {
                // Raises the event only on a real change, so setting the same status again does
                // not trigger listeners.
                if (_itemStatus != value)
                {
                    _itemStatus = value;
                    RaisePropertyChanged("ItemStatus");
                }
            }
        }

        /// <summary>
        /// Error message if any
        /// </summary>
        public string ErrorMsg { get; set; }

    }

    /// <summary>
    /// Pairs historical and intraday results, so each part keeps its own status and error message.
    /// </summary>
    public class HistoryResponse
    {
        /// <summary>
        /// Gets or sets the historical transactions.
        /// </summary>
        /// <value>
        /// The historical transactions.
        /// </value>
        public HistoryCacheItem HistoricalData { get; set; }

        /// <summary>
        /// Gets or sets the intraday transactions.
        /// </summary>
        /// <value>
        /// The intraday transactions.
        /// </value>
        public HistoryCacheItem IntradayData { get; set; }

    }
}
