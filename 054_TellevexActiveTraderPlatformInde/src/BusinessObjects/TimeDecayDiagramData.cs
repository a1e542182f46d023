/*
 * Builds the data behind a time-decay chart: one TimeDecayData per spread for the chosen call or
 * put side, priced at the bid or the ask. The spread whose expiration equals the selected date is
 * flagged. The constructor chooses two selector delegates once, and both the timestamp queries and
 * the per-spread data use them. The drawer timestamp is an "AS OF" text taken from the latest
 * quote time seen. If there is none, it falls back to the date of the earliest quote.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class TimeDecayDiagramData
    {
        /// <summary>
        /// Holds one entry per spread, in the same order as the spreads list passed in.
        /// </summary>
        private List<TimeDecayData> _dataPoints = new List<TimeDecayData>();
        public List<TimeDecayData> DataPoints { get { return _dataPoints; } }
        
        private string _drawerTimestamp;
        public string DrawerTimestamp
        {
            get { return _drawerTimestamp; }
            set { _drawerTimestamp = value; }
        }

        private double _underlyingLastPrice;
        private string _bidAsk;
        private string _callPut;

        private string _yAxisTitle;
        public string YAxisTitle
        {
            get { return _yAxisTitle; }
        }

        public TimeDecayDiagramData()
        {
        }
        
        /// <summary>
        /// A callPut of "Call" picks call sides and anything else picks put sides. A bidAsk of
        /// "Bid" picks bid prices and times and anything else picks ask. The Y-axis title is bidAsk
        /// followed by " Price".
        /// </summary>
        public TimeDecayDiagramData(List<BaseOptionChainItemData> spreads, Quote underlyingQuote, string callPut, string bidAsk, DateTime selectedDate)
        {
            _callPut = callPut;
            _bidAsk = bidAsk;
            _underlyingLastPrice = underlyingQuote.LastPrice;
            _yAxisTitle = bidAsk + " " + "Price";

            // Choosing the side and time selectors once keeps the queries below and the
            // TimeDecayData construction on the same legs.
            Func<BaseOptionChainItemData, OptionChainItemSideData> sideSelector;
            if (callPut.Equals("Call"))
                sideSelector = (spread) => spread.GetCallSide();
            else
                sideSelector = (spread) => spread.GetPutSide();

            Func<OptionLeg, DateTime?> timeSelector;
            if (bidAsk.Equals("Bid"))
                timeSelector = (leg) => leg.OptionQuote.BidTime;
            else
                timeSelector = (leg) => leg.OptionQuote.AskTime;

            // Gathers the bid or ask time of every leg that has a quote and a non-null time.
            // Repeated times stay in the list.
            List<DateTime?> uniqueTimesOnSpreads = spreads
                .Select(sideSelector)
                .SelectMany(side => side.Legs)
                .Where(leg => leg.OptionQuote != null
                    && timeSelector(leg).HasValue)
                .Select(timeSelector)
                .ToList();

            // Earliest QuoteDate across the chosen legs. The generic Min over a nullable result
            // returns null when no leg qualifies.
            DateTime? earliestQuoteUpdate = spreads
                .Select(sideSelector)
                .SelectMany(side => side.Legs)
                .Where(leg => leg.OptionQuote != null
                    && leg.OptionQuote.QuoteDate.HasValue)
                .Min(leg => leg.OptionQuote.QuoteDate);

            foreach (var spread in spreads)
            {
                // Equals on DateTime compares the full value, so the expiration must match
                // selectedDate including its time part.
                bool isSelected = spread.ExpirationDate.Equals(selectedDate);
                _dataPoints.Add(new TimeDecayData(sideSelector(spread).Legs, _underlyingLastPrice, callPut, bidAsk, isSelected));
            }

            // Adding the underlying's last time means the timestamp reflects the newest update
            // across both the options and the underlying. Sorting nullable values places nulls
            // first, so Last takes the greatest time.
            uniqueTimesOnSpreads.Add(underlyingQuote.LastDateTime);
            uniqueTimesOnSpreads.Sort();

            if (uniqueTimesOnSpreads.Count > 0)
            {
                DateTime latest = uniqueTimesOnSpreads.Last().Value;
                // Formats the latest time as hour, minutes, AM/PM, the literal "ET" and then the
                // date.
                string latestTimeStr = latest.ToString("h:mm tt 'ET' MM/dd/yyyy");
                _drawerTimestamp = "AS OF" + " " + latestTimeStr;
            }
            else if (earliestQuoteUpdate.HasValue)
            {
                // The fallback shows the date only, with no time of day.
                string earliestTimeStr = earliestQuoteUpdate.Value.ToString("MM/dd/yyyy");
                _drawerTimestamp = "AS OF" + " " + earliestTimeStr;
            }
        }
    }
}
