/*
 * Holds members in one list per priority from 0 to size-1, plus a separate list for priority -1,
 * and tracks the highest non-empty priority so Get reads straight from that list. Add, Remove and
 * PositionMember keep the shared count and max_priority current. Members at -1 count toward Size
 * but Get never takes them.
 */
namespace TIBCO.EMS
{
    internal class DPQueue
    {
        private DPQList[] lists = null;
        private DPQList empty = null;
        private int mcount = 0;
        /// <summary>
        /// Stays -1 while no list from 0 upward holds a member.
        /// </summary>
        private int max_priority = -1;

        public DPQueue(int size)
        {
            empty = new DPQList(this, -1);
            lists = new DPQList[size];
            for (int i = 0; i < lists.Length; i++)
            {
                lists[i] = new DPQList(this, i);
            }
            mcount = 0;
            max_priority = -1;
        }

        public int Size
        {
            get { return mcount; }
        }

        public void Clear()
        {
            empty.Clear();
            for (int i = 0; i < lists.Length; i++)
            {
                lists[i].Clear();
            }
            mcount = 0;
            max_priority = -1;
        }

        public void Add(DPQMember member)
        {
            int priority = member.DPQPriority;
            // Any priority other than -1 must lie in 0..size-1, or the array index throws.
            if (priority == -1)
                empty.Add(member);
            else
                lists[priority].Add(member);

            mcount++;
            if (max_priority < priority)
                max_priority = priority;
        }

        public void Remove(DPQMember member)
        {
            DPQList list = member.List;
            if (list == null)
                return;

            // A member whose list belongs to another queue is rejected.
            if (list._Queue != this)
                throw new EMSException("Error in DPQ logic Remove");

            list.Remove(member);
            mcount--;
            if (mcount == 0)
            {
                max_priority = -1;
            }
            else if (list != empty && list.Priority == max_priority && list.Size == 0)
            {
                CalcMaxPriority();
            }
        }

        public void PositionMember(DPQMember member, bool addMode)
        {
            if (member.List == null)
                return;

            int newPriority = member.DPQPriority;
            int currentPriority = member.List.Priority;
            // Otherwise the member is reinserted and the maximum rescanned, e.g. moving from 3 to
            // 5 sets it to 5 unless a higher list has members.
            if (newPriority == currentPriority && addMode)
                return;

            member.List.Remove(member);
            if (newPriority == -1)
                empty.Add(member);
            else
                lists[newPriority].Add(member);

            CalcMaxPriority();
        }

        public DPQMember Get()
        {
            if (mcount == 0 || max_priority == -1)
                return null;

            return lists[max_priority].Get();
        }

        private void CalcMaxPriority()
        {
            max_priority = -1;
            for (int i = lists.Length - 1; i >= 0; i--)
            {
                if (lists[i].Size > 0)
                {
                    max_priority = i;
                    return;
                }
            }
        }
    }
}
