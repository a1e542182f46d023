using System;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities
{
    /// <summary>
    /// Class that represents each node in the Queue.  
    /// </summary>
    public class PriorityItem<P, T> where P : IComparable<P>
    {
        /// <summary>
        /// P must be comparable so items can be ordered by priority. Both fields are public and can
        /// be changed after construction.
        /// </summary>
        public P Priority;		// Stores the priority of the item
        public T Data;			// Stores the actual data

        /// <summary>
        /// Initializes the new node
        /// </summary>
        /// <param name="priority"></param>
        /// <param name="data"></param>
        public PriorityItem(P priority, T data)
        {
            Priority = priority;
            Data = data;
        }
    }

    public class ComparablePriority : IComparable<ComparablePriority>
    {
        public ComparablePriority(PriorityType priority)
        {
            Value = priority;
        }

        public PriorityType Value { get; set; }

        public override string ToString()
        {
            return Value.ToString();
        }

        public int CompareTo(ComparablePriority other)
        {
            // Compares other against this, which inverts the natural order of PriorityType. An
            // ascending sort therefore puts larger values first.
            return (other.Value.CompareTo(Value));
        }
    }
}
