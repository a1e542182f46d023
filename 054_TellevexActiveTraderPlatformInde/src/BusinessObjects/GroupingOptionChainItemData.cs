/*
 * Represents a multi-side option chain row whose expiration date is fixed when it is built and
 * whose security data is a new default Security. It reports itself as not option chain data and
 * always returns a constant sort order of -1.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class GroupingOptionChainItemData : MultiSideOptionChainItemData
    {
        private DateTime _expirationDate;
        private Security _securityData;

        public GroupingOptionChainItemData(OptionStrategy currentStrategy, Quote quote, DateTime expDate)
            : base(currentStrategy, quote)
        {
            _expirationDate = expDate;
            _securityData = new Security();
        }

        public override DateTime ExpirationDate
        {
            get { return _expirationDate; }
        }

        public override Security SecurityData
        {
            get { return _securityData; }
        }

        public override Int32 DefaultSortOrder
        {
            get { return -1; }
        }

        public override Boolean IsOptionChainData
        {
            get { return false; }
        }
    }
}
