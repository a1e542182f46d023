/*
 * Compares two sequences without regard to order, enumerating each more than once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions
{
    public static class ListExtensions
    {
        public static bool ContainsSameMembers<T>(this IEnumerable<T> firstList, IEnumerable<T> secondList) where T : IComparable
        {
            var firstCount = firstList.Count();
            var secondCount = secondList.Count();

            if (firstCount != secondCount) { return false;}
            
            // Intersect yields distinct elements, so any repeated element gives false: {1,1}
            // against {1,1} has an intersect count of 1, not 2.
            var intersect = firstList.Intersect(secondList);

            return intersect.Count() == firstCount;
        }
    }
}
