/*
 * Sums the intrinsic value and time value of a set of option legs, all priced at either the bid or
 * the ask, and builds a short expiration label for the set. The constructor walks the legs once
 * and calls Calculate for each one, which adds to the two running totals. It also notes whether
 * any leg has a weekly or quarterly expiration type. The label is then built from the first leg's
 * expiration date, with a weekly or quarterly marker or a year suffix.
 */
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class TimeDecayData
    {
        /// <summary>
        /// Running totals that Calculate adds to for every leg. They start at zero, and only the
        /// getters expose them.
        /// </summary>
        private double totalIntrinsicValue = 0;
        public double IntrinsicValue { get { return totalIntrinsicValue; } }
        private double totalTimeValue = 0;
        public double TimeValue { get { return totalTimeValue; } }

        private string expirationDate;
        public string ExpirationDate { get { return expirationDate; } }
        private bool isSelected = false;
        public bool IsSelected { get { return isSelected; } }

        public TimeDecayData(IList<OptionLeg> legs, double underlyingLastPrice, string callPut, string bidAsk, bool isSelected)
        {
            bool hasWeeklyLegs = false;
            bool hasQuarterlyLegs = false;
            this.isSelected = isSelected;
            foreach (OptionLeg leg in legs)
            {
                // Any bidAsk value other than exactly "Bid" prices the leg at its ask. The
                // expiration-type checks are the same in both branches, so the flags do not depend
                // on the price side.
                if (bidAsk.Equals("Bid"))
                {
                    Calculate(underlyingLastPrice, leg.Strike, leg.OptionQuote.BidPrice, callPut);
                    if (ExpirationType.Weekly.Equals(leg.OptionQuote.Security.OptionExpirationType))
                        hasWeeklyLegs = true;
                    else if (ExpirationType.Quarterly.Equals(leg.OptionQuote.Security.OptionExpirationType))
                        hasQuarterlyLegs = true;
                }
                else
                {
                    Calculate(underlyingLastPrice, leg.Strike, leg.OptionQuote.AskPrice, callPut);
                    if (ExpirationType.Weekly.Equals(leg.OptionQuote.Security.OptionExpirationType))
                        hasWeeklyLegs = true;
                    else if (ExpirationType.Quarterly.Equals(leg.OptionQuote.Security.OptionExpirationType))
                        hasQuarterlyLegs = true;
                }
            }

            // Only legs[0] supplies the date, so legs must hold at least one leg. Weekly takes
            // precedence over quarterly. Otherwise the label is the month name alone, with a
            // space, an apostrophe and a two-digit year added when the year is not the current
            // one.
            if (hasWeeklyLegs)
                expirationDate = legs[0].ExpirationDate.ToString("M/d") + " (W)";
            else if (hasQuarterlyLegs)
                expirationDate = legs[0].ExpirationDate.ToString("M/d") + " (Q)";
            else if (legs[0].ExpirationDate.Year != System.DateTime.Now.Year)
                expirationDate = legs[0].ExpirationDate.ToString("MMM ") + "'" + legs[0].ExpirationDate.ToString("yy");
            else
                expirationDate = legs[0].ExpirationDate.ToString("MMM");
        }

        /// <summary>
        /// Splits one premium into intrinsic and time value and adds each to the totals. Intrinsic
        /// value is clamped to the range from 0 to the premium, and time value is the remainder.
        /// For example, a call with last 105, strike 100 and premium 7 gives intrinsic 5 and time
        /// 2. With premium 3 the intrinsic is capped at 3 and the time value is 0. A put at strike
        /// 100 with last 105 gives -5, which is floored to 0, so the whole premium becomes time
        /// value.
        /// </summary>
        private void Calculate(double lastPrice, double strikePrice, double premium, string callPut)
        {
            double intrinsicValue = 0;
            double timeValue = 0;

            // Any callPut value other than exactly "Call" is treated as a put.
            if (callPut.Equals("Call"))
                intrinsicValue = lastPrice - strikePrice;
            else
                intrinsicValue = strikePrice - lastPrice;

            intrinsicValue = intrinsicValue < 0 ? 0 : intrinsicValue;
            intrinsicValue = intrinsicValue > premium ? premium : intrinsicValue;

            timeValue = premium - intrinsicValue;
            timeValue = timeValue < 0 ? 0 : timeValue;

            totalIntrinsicValue += intrinsicValue;
            totalTimeValue += timeValue;
        }
    }
}
