/*
 * Works out which date ranges still have to be fetched from the server, given the ranges already
 * held in a cache. GenerateRequestRangeList sorts both lists and passes each requested range
 * through the cached ranges in turn via GenerateRequestRange, which adds any part before a cached
 * range to a shared output list and returns any part after it. Collapse then joins ranges that sit
 * back to back. Overlap tests two ranges for intersection, and Range is the immutable start and
 * end pair they all use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    public static class DateRangeHelper
    {
        /// <summary>
        /// Generates the request range.
        /// </summary>
        /// <param name="left">Range available in cache.</param>
        /// <param name="right">Range being requested.</param>
        /// <param name="rangetoRequest">Range to request from server.</param>
        public static Range<DateTime> GenerateRequestRange(Range<DateTime> left,
            Range<DateTime> right,
            List<Range<DateTime>> rangetoRequest)
        {
            Range<DateTime> resultRange = null;

            // Same start day: left covers the request up to its own end, so only a tail after
            // left, if any, is returned, and null means fully covered.
            if (left.Start.Date.CompareTo(right.Start.Date) == 0)
            {
                if (right.End.Date.CompareTo(left.End.Date) > 0)
                {
                    resultRange = new Range<DateTime>(left.End.Date.AddDays(1), right.End.Date);
                }
            }
            else if (left.Start.Date > right.Start.Date)
            {
                // Left starts later: the part before left, from the request's start to the day
                // before left begins (or to the request's end if that comes first), goes straight
                // into rangetoRequest. Example: left days 5–10, request days 1–15 adds days 1–4
                // and returns days 11–15.
                rangetoRequest.Add(new Range<DateTime>(right.Start.Date,
                    right.End.Date < left.Start.Date ? right.End.Date : left.Start.Date.AddDays(-1)));

                if (left.Start.Date <= right.End.Date &&
                    left.End.Date < right.End.Date)
                {
                    resultRange = new Range<DateTime>(left.End.Date.AddDays(1), right.End.Date);
                }
            }
            else if (right.Start.Date <= left.End.Date)
            {
                // The request starts inside left, so only a tail past left's end can remain.
                if (right.End.Date > left.End.Date)
                {
                    resultRange = new Range<DateTime>(left.End.Date.AddDays(1), right.End.Date);
                }
            }
            else
            {
                // The request starts after left ends, so left covers none of it and it passes on
                // unchanged to the next cached range.
                resultRange = right;
            }

            return resultRange;
        }

        /// <summary>
        /// Generates the request range list.
        /// </summary>
        /// <param name="availableRangeList">The available range list.</param>
        /// <param name="requestedRangeList">The requested range list.</param>
        public static List<Range<DateTime>> GenerateRequestRangeList(List<Range<DateTime>> availableRangeList,
            List<Range<DateTime>> requestedRangeList)
        {
            List<Range<DateTime>> needDataRange = new List<Range<DateTime>>();
            availableRangeList = (from range in availableRangeList
                                  orderby range.Start
                                  select range).ToList();
            requestedRangeList = (from range in requestedRangeList
                                  orderby range.Start
                                  select range).ToList();

            foreach (Range<DateTime> requestRange in requestedRangeList)
            {
                Range<DateTime> resultRange = requestRange;
                // The cached ranges are sorted, so the tail left over by one cached range is
                // checked against the next; once nothing is left, the request is fully covered.
                foreach (Range<DateTime> availableRange in availableRangeList)
                {
                    if (resultRange != null)
                        resultRange = GenerateRequestRange(availableRange, resultRange, needDataRange);
                    else
                        break;
                    if (resultRange == null)
                        break;
                }

                if (resultRange != null)
                {
                    needDataRange.Add(resultRange);
                }
                // Collapse returns a new list, so needDataRange is rebuilt after each request and
                // later calls add to that new list.
                needDataRange = Collapse(needDataRange);

            }
            return needDataRange;
        }

        public static List<Range<DateTime>> Collapse(List<Range<DateTime>> expandedRange)
        {
            List<Range<DateTime>> sortedListOfRanges = (from r in expandedRange orderby r.Start select r).ToList();
            List<Range<DateTime>> collapsedList = new List<Range<DateTime>>();

            if (sortedListOfRanges.Count > 0)
            {
                DateTime start = sortedListOfRanges[0].Start;
                DateTime end = sortedListOfRanges[0].End;

                for (int i = 1; i < sortedListOfRanges.Count; i++)
                {
                    // Joins only a range starting exactly one day after the running end, comparing
                    // full DateTime values; overlapping ranges or ones with a gap stay separate.
                    // Example: days 1–4, 5–9 and 12–13 give days 1–9 and 12–13.
                    if (end.AddDays(1).Equals(sortedListOfRanges[i].Start))
                    {
                        end = sortedListOfRanges[i].End;
                    }
                    else
                    {
                        collapsedList.Add(new Range<DateTime>(start, end));
                        start = sortedListOfRanges[i].Start;
                        end = sortedListOfRanges[i].End;
                    }
                }
                collapsedList.Add(new Range<DateTime>(start, end));
            }

            return collapsedList;
        }

        /// <summary>
        /// To check the range is overlap with each other
        /// </summary>
        /// <param name="left">Range</param>
        /// <param name="right">Disabled Range</param>
        /// <returns>true if the range is in range</returns>
        public static bool Overlap(Range<DateTime> left, Range<DateTime> right)
        {
            // Bounds are inclusive and full DateTime values are compared, time included, so ranges
            // touching at a single instant count as overlapping.
            if (left.Start.CompareTo(right.Start) == 0)
            {
                return true;
            }
            else if (left.Start.CompareTo(right.Start) > 0)
            {
                return left.Start.CompareTo(right.End) <= 0;
            }
            else
            {
                return right.Start.CompareTo(left.End) <= 0;
            }
        }
    }

    public class Range<T>
    {
        /// <summary>
        /// Nothing checks that Start is not after End.
        /// </summary>
        public readonly T Start;
        public readonly T End;

        public Range(T start, T end)
        {
            this.Start = start;
            this.End = end;
        }
    }
}
