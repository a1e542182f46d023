/*
 * Holds a current GMT offset together with an alternate offset and an alternate date; the values
 * are set only through the constructor.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class GMTData
    {
        public GMTData()
        {
        }

        public GMTData(int currOffset, int altOffset, DateTime altDate)
        {
            CurrentOffset = currOffset;
            AlternateOffset = altOffset;
            AlternateDate = altDate;
        }

        public int CurrentOffset { get; private set; }
        public int AlternateOffset { get; private set; }
        public DateTime AlternateDate { get; private set; }
    }
}
