/*
 * Turns a set of time-and-sales filters into one query-style string, stored under the key
 * ARGTIMEANDSALES in a one-entry dictionary. Optional text filters are appended only when
 * non-empty, while the start and end times and the row limit are always written, in a fixed order.
 * Symbol is the only part written without a leading ampersand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public class TimeAndSalesRequest
    {
        public string Symbol { get; set; }
        public string Exchange { get; set; }
        public string LowPrice { get; set; }
        public string HighPrice { get; set; }
        public string LowSize { get; set; }
        public string HighSize { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public int MaxRows { get; set; }
        public string SequenceId { get; set; }
        public string Version { get; set; }
        public Guid ViewId { get; set; }
        public int RequestId { get; set; }

        public Dictionary<string, object> GetArgument()
        {
            // A new dictionary and builder are made on each call, so repeated calls give equal but
            // separate results.
            Dictionary<string, object> executionArguments = new Dictionary<string, object>();
            StringBuilder requestArgument = new StringBuilder();
            if (!string.IsNullOrEmpty(this.Symbol))
            {
                // If Symbol is empty, the text begins with the ampersand of whichever part comes
                // next.
                requestArgument.Append(string.Format("p1={0}", this.Symbol));
            }

            if (!string.IsNullOrEmpty(this.Exchange))
            {
                requestArgument.Append(string.Format("&exchange={0}", this.Exchange));
            }

            if (!string.IsNullOrEmpty(this.LowPrice))
            {
                // The price and size limits are parsed with the current culture and written in
                // the invariant culture; text that is not a number throws FormatException here, so none of the
                // argument is built.
                requestArgument.Append(string.Format(CultureInfo.InvariantCulture, "&lowPrice={0}", double.Parse(this.LowPrice)));
            }

            if (!string.IsNullOrEmpty(this.HighPrice))
            {
                // For example, HighPrice "12.5" under a culture with a period decimal gives
                // "&highPrice=12.5", and "12,5" under a comma-decimal culture gives the same
                // output.
                requestArgument.Append(string.Format(CultureInfo.InvariantCulture, "&highPrice={0}", double.Parse(this.HighPrice)));
            }

            if (!string.IsNullOrEmpty(this.LowSize))
            {
                requestArgument.Append(string.Format(CultureInfo.InvariantCulture, "&lowSize={0}", double.Parse(this.LowSize)));
            }

            if (!string.IsNullOrEmpty(this.HighSize))
            {
                requestArgument.Append(string.Format(CultureInfo.InvariantCulture, "&highSize={0}", double.Parse(this.HighSize)));
            }


            // Both times are always written, converted through
            // TimeAndSalesServices.ConvertToUnixTimestamp, even when left at DateTime's default
            // value.
            requestArgument.Append(string.Format("&startTime={0}", TimeAndSalesServices.ConvertToUnixTimestamp(this.StartTime)));
            requestArgument.Append(string.Format("&endTime={0}", TimeAndSalesServices.ConvertToUnixTimestamp(this.EndTime)));

            if (!string.IsNullOrEmpty(this.StartDate))
            {
                requestArgument.Append(string.Format("&startDate={0}", this.StartDate));
            }

            if (!string.IsNullOrEmpty(this.EndDate))
            {
                requestArgument.Append(string.Format("&endDate={0}", this.EndDate));
            }

            // MaxRows is always sent, so an unset value goes out as maxRows=0.
            requestArgument.Append(string.Format("&maxRows={0}", this.MaxRows));

            if (!string.IsNullOrEmpty(this.SequenceId))
            {
                requestArgument.Append(string.Format("&sequenceId={0}", this.SequenceId));
            }


            // The whole string is the single value; for example, Symbol "ABC", MaxRows 50 and no
            // other filters give "p1=ABC&startTime=…&endTime=…&maxRows=50".
            executionArguments.Add("ARGTIMEANDSALES", requestArgument.ToString());
            return executionArguments;
        }
    }
}
