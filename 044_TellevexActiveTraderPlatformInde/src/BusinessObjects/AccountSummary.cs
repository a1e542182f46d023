/*
 * Describes one account by number, level and entitlement, and carries its history records; every
 * property simply stores and returns what it is given.
 */
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class AccountSummary
    {
        private string _number;
        private string _level;
        private int _entitlement;
        private int _historyCount;
        private IEnumerable<History> _historyList;

        #region Constructor

        public AccountSummary()
        {
        }

        #endregion

        #region Properties

        public string Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public string Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public int Entitlement
        {
            get { return _entitlement; }
            set { _entitlement = value; }
        }


        /// <summary>
        /// Kept apart from HistoryList and not counted from it, so it matches the list's length
        /// only when the caller sets both accordingly.
        /// </summary>
        public int HistoryCount
        {
            get { return _historyCount; }
            set { _historyCount = value; }
        }

        public IEnumerable<History> HistoryList
        {
            get { return _historyList; }
            set { _historyList = value; }
        }

        #endregion
    }
}
