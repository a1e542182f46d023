/*
 * Carries one account's restriction flag and description, keyed by an account number that is fixed
 * at construction.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class TradingProfileData
    {
        public TradingProfileData(string accountNumber)
        {
            AccountNumber = accountNumber;
        }

        public string AccountNumber { get; private set; }

        public bool IsRestriction81Enabled { get; set; }

        public string Restriction81Description { get; set; }

        public override bool Equals(object obj)
        {
            var asData = obj as TradingProfileData;

            // Null or another type is never equal. A match compares AccountNumber alone, which
            // must be non-null because both Equals and GetHashCode call it directly.
            if (asData == null)
                return false;

            return AccountNumber.Equals(asData.AccountNumber);
        }

        public override int GetHashCode()
        {
            return AccountNumber.GetHashCode();
        }
    }
}
