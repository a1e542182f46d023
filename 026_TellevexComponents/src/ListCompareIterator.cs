/*
 * Walks two lists in step, merge style, reporting pairs that are equal and items that are found on
 * one side only. Equal items only line up when both lists are sorted ascending under CompareTo.
 * The constructor sets State from the first pair. Each Advance moves Index1, Index2 or both
 * according to State and then recomputes it, and once State is Unmatch nothing in the class
 * changes it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tellevex.Components
{
    public class ListCompareIterator<T> where T : IComparable
    {
        private readonly IList<T> _l1;
        private readonly IList<T> _l2;
        private int _index1;
        private int _index2;

        public ListCompareIterator(IList<T> list1, IList<T> list2)
        {
            State = ListCompareStateType.Unmatch;

            _l1 = list1;
            _l2 = list2;

            // early exit for empty lists
            if (_l1.Count == 0 || _l2.Count == 0)
                return;

            // check for matching first items

            if (_l1[0].Equals(_l2[0]))
                State = ListCompareStateType.Match;
            else
                State = (_l1[0].CompareTo(_l2[0]) < 0
                             ? ListCompareStateType.Item1
                             : ListCompareStateType.Item2);
        }

        /// <summary>
        /// Moving past the end of list 1 forces State to Unmatch, which stops Advance before it
        /// reads out of range.
        /// </summary>
        public int Index1
        {
            get { return _index1; }
            internal set
            {
                _index1 = value;
                if (_index1 >= _l1.Count)
                    State = ListCompareStateType.Unmatch;
            }
        }

        public int Index2
        {
            get { return _index2; }
            internal set
            {
                _index2 = value;
                if (_index2 >= _l2.Count)
                    State = ListCompareStateType.Unmatch;
            }
        }

        public ListCompareStateType State { get; private set; }

        /// <summary>
        /// Example with [1,3] and [2,3]: the walk starts at Item1 since 1 &lt; 2. Advance compares
        /// 3 with 2 and gives Item2, then 3 with 3 and gives Match. The next call pushes both
        /// indexes past the end and gives Unmatch.
        /// </summary>
        public ListCompareStateType Advance()
        {
            if (State == ListCompareStateType.Unmatch)
                return State;

            // progress the appropriate index
            if (State == ListCompareStateType.Match)
            {
                Index1++;
                Index2++;
            }
            else if (State == ListCompareStateType.Item1)
                Index1++;
            else
                Index2++;

            // The index setters above may have just set Unmatch, so this check keeps the lines
            // below from indexing past the end.
            if (State == ListCompareStateType.Unmatch)
                return State;

            if (_l1[_index1].Equals(_l2[_index2]))
            {
                State = ListCompareStateType.Match;
                return State;
            }
            
            // end of list 1 or end of list 2 exist but there are no more matches
            if ((_index1 == _l1.Count - 1 && _l1[_index1].CompareTo(_l2[_index2]) < 0) ||
                (_index2 == _l2.Count - 1 && _l2[_index2].CompareTo(_l1[_index1]) < 0))
            {
                // One list is on its last item, and that item is smaller than the other side's
                // current item, so no later pair can be equal.
                State = ListCompareStateType.Unmatch;
                return State;
            }

            // The next state comes from the current pair: the side holding the smaller item is
            // the one that advances next.
            if (_l1[_index1].CompareTo(_l2[_index2]) < 0)
                State = ListCompareStateType.Item1;
            else
                State = ListCompareStateType.Item2;

            return State;
        }
    }
}
