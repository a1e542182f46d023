using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Represents an EqualityComparer used on an IEnumerable of ExpirationData - this Comparer
    /// simply compares the Date value of the ExpirationData instances to detrmine
    /// equality. The ExpirationData class to date is filled with extraneous and
    /// potentially inconsistent data, so we want to only compare a key value.
    /// </summary>
    public class ExpirationDataComparer : EqualityComparer<ExpirationData>
    {
        /// <summary>
        /// Two expirations are equal when both are null, or when both are non-null and have the
        /// same Date. Every other field is ignored.
        /// </summary>
        public override bool Equals(ExpirationData x, ExpirationData y)
        {
            if (x == null)
            {
                return y == null;
            }
            if (y == null)
            {
                // We already know the x not null, so:
                return x == null;
            }

            // Only Date is compared, so two instances that differ in any other data count as
            // duplicates.
            return x.Date == y.Date;
        }

        public override int GetHashCode(ExpirationData obj)
        {
            // The hash uses Date alone so that it agrees with Equals. Items with equal dates
            // always land in the same hash bucket.
            return obj.Date.GetHashCode();
        }
    }
}
