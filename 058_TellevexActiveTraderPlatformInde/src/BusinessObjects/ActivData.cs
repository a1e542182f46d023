/*
 * Holds session data as a session id plus a list of time zones, each with descriptive text fields
 * and a list of dated offsets. The constructors create the collections empty, so callers can add
 * to them at once. OffSetMap keeps its offset as text and parses it into a TimeSpan on every read
 * of Offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalbeBex.Calculator;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class ActivData
    {
        public ActivData()
        {
            TimeZoneList = new List<ActivTimeZone>();
        }
        public string SessionId
        {
            get;
            set;
        }

        public List<ActivTimeZone> TimeZoneList
        {
            get;
            set;
        }
    }
    public class ActivTimeZone
    {
        public ActivTimeZone()
        {
            OffsetList = new List<OffSetMap>();
        }
        public string Name
        {
            get;
            set;
        }
        
        public string Country
        {
            get;
            set;
        }
        public string Exchange
        {
            get;
            set;
        }
        public string TZ_Win
        {
            get;
            set;
        }
        public string Type
        {
            get;
            set;
        }
        public List<OffSetMap> OffsetList
        {
            get;
            set;
        }
    }
    public class OffSetMap
    {
        public string OffsetString
        {
            get;
            set;
        }
        /// <summary>
        /// Parses text of the form hours:minutes:seconds and takes the sign from the hour token's
        /// text, so the sign also reaches minutes and seconds: "-05:30:00" gives minus 5h30m, and
        /// "-00:30:00" gives minus 30 minutes even though "-00" parses to zero. Text that is null,
        /// empty or has no colon yields a zero TimeSpan.
        /// </summary>
        public TimeSpan Offset
        {
            get
            {
                TimeSpan _ts = default(TimeSpan);
                if (!string.IsNullOrEmpty(OffsetString) && OffsetString.Contains(":"))
                {
                    string[] tokens = OffsetString.Split(':');
                    int sign = tokens[0].TrimStart().StartsWith("-") ? -1 : 1;
                    _ts = new TimeSpan(int.Parse(tokens[0]), sign * int.Parse(tokens[1]), sign * int.Parse(tokens[2]));
                }
                return _ts;
            }

        }
        public DateTime OffsetDate
        {
            get;
            set;
        }
    }
}
