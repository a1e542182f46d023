/*
 * Walks ListCompareIterator over two ascending int lists, recording the state before and after
 * each Advance, including a walk where one list is empty.
 */
using System.Collections.Generic;
using Tellevex.Components;
using Xunit;

namespace ActiveTraderPro.Tests.Tellevex.Components
{
    public class ListCompareIteratorTests
    {
        [Fact]
        public void WalksTwoSortedListsToTheirEnd()
        {
            var walk = new ListCompareIterator<int>(new List<int> { 1, 2, 3 }, new List<int> { 2, 3 });
            var states = new List<ListCompareStateType> { walk.State };
            while (walk.State != ListCompareStateType.Unmatch)
                states.Add(walk.Advance());

            // 1 is only in the first list, 2 and 3 match, and running off the end reports Unmatch.
            Assert.Equal(new[] { ListCompareStateType.Item1, ListCompareStateType.Match, ListCompareStateType.Match, ListCompareStateType.Unmatch }, states.ToArray());
        }

        [Fact]
        public void AnEmptyListEndsTheWalkAtOnce()
        {
            var walk = new ListCompareIterator<int>(new List<int>(), new List<int> { 1 });
            // An empty first list is Unmatch from the start, and Advance leaves Index1 at 0.
            Assert.Equal(ListCompareStateType.Unmatch, walk.State);
            Assert.Equal(ListCompareStateType.Unmatch, walk.Advance());
            Assert.Equal(0, walk.Index1);
        }
    }
}
