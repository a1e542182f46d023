using System;
using System.Collections.Generic;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities
{
    /// <summary>
    /// A queue of PriorityItem nodes that gives back the item of greatest priority (by the
    /// priority's CompareTo) first; items of equal priority come back in the order they were
    /// queued. Not thread-safe: the callers lock around it.
    /// </summary>
    public class PriorityQueue<P, T> where P : IComparable<P>
    {
        private readonly List<PriorityItem<P, T>> _items = new List<PriorityItem<P, T>>();

        public int Count
        {
            get { return _items.Count; }
        }

        public void Enqueue(P priority, T data)
        {
            // After every item that is not below the new one, so equal priorities stay in order.
            int index = _items.Count;
            while (index > 0 && _items[index - 1].Priority.CompareTo(priority) < 0)
            {
                index--;
            }
            _items.Insert(index, new PriorityItem<P, T>(priority, data));
        }

        /// <summary>
        /// Removes and returns the node of greatest priority. Throws when the queue is empty.
        /// </summary>
        public PriorityItem<P, T> DequeueBase()
        {
            if (_items.Count == 0)
            {
                throw new InvalidOperationException("The queue is empty.");
            }
            PriorityItem<P, T> item = _items[0];
            _items.RemoveAt(0);
            return item;
        }

        /// <summary>
        /// Removes and returns the data of greatest priority. Throws when the queue is empty.
        /// </summary>
        public T Dequeue()
        {
            return DequeueBase().Data;
        }
    }
}
