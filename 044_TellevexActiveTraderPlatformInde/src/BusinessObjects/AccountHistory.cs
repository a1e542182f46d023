/*
 * Groups the per-account summaries returned for one date range with the range bounds and an
 * account count. Every property only stores what it is given, with no validation or derivation.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class AccountHistory
    {
        private IEnumerable<AccountSummary> _accountSummaryList;
        private DateTime _fromDate;
        private DateTime _toDate;

        #region Constructor

        public AccountHistory()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Stored on its own and never computed from AccountSummaryList, so whoever fills this
        /// object sets both.
        /// </summary>
        public int AccountCount { get; set; }

        public IEnumerable<AccountSummary> AccountSummaryList
        {
            get { return _accountSummaryList; }
            set { _accountSummaryList = value; }
        }

        public DateTime FromDate
        {
            get { return _fromDate; }
            set { _fromDate = value; }
        }

        public DateTime ToDate
        {
            get { return _toDate; }
            set { _toDate = value; }
        }

        #endregion
    }
}
