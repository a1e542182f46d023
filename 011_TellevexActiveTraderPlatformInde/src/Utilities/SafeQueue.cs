using System.Collections.Generic;
using System.Threading;
using System.Text;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities
{
    /// <summary>
    /// A simple GENERIC Safe Queue.  The Queue will first add values and de-queue
    /// values in FIFO order.  You can enqueue a value by calling the "Enqueue" 
    /// function.  If you do not know if the queue is lock, use the "TryEnqueue" method.
    /// Similarly, use either "Dequeue" or "TryDequeue for de-queue operation.
    /// </summary>
    public class SafeQueue<T>
    {
        /// <summary>
        /// Every member locks on this private instance. It is never handed out, so only this class
        /// takes the lock.
        /// </summary>
        private Queue<T> _inputQueue = new Queue<T>();

        /// <summary>
        /// Enqueue the value to the end of the queue
        /// </summary>
        /// <param name="qValue">Value to be enqueued</param>
        public void Enqueue(T qValue)
        {
            // Blocks until the lock is free. The Try variants return false instead of waiting.
            Monitor.Enter(this._inputQueue);
            try
            {
                this._inputQueue.Enqueue(qValue);
            }
            finally
            {
                Monitor.Exit(this._inputQueue);
            }
        }

        /// <summary>
        /// Enqueue the value to the end of the queue only if the queue is not locked.
        /// </summary>
        /// <param name="qValue"></param>
        /// <returns>True if enqueued; False otherwise.</returns>
        public bool TryEnqueue(T qValue)
        {
            // Try to acquire a lock on the queue.
            if (Monitor.TryEnter(this._inputQueue) == true)
            {
                //Add the element to the queue.
                try
                {
                    // False from TryEnqueue means only that the lock was busy. The queue has no
                    // capacity limit.
                    this._inputQueue.Enqueue(qValue);
                }
                finally
                {
                    Monitor.Exit(this._inputQueue);
                }

                // Return TRUE.
                return (true);
            }
            else
            {
                // Failed to acquire a lock.
                return (false);
            }
        }

        /// <summary>
        /// Enqueue the value to the end of the queue only if the queue is not locked.
        /// </summary>
        /// <param name="qValue">Value to enqueue</param>
        /// <param name="waitTime">Time to wait if someone is able to lock the queue</param>
        /// <returns>True if enqueued; False otherwise.</returns>
        public bool TryEnqueue(T qValue, int waitTime)
        {
            // Try to acquire a lock on the queue.
            if (Monitor.TryEnter(this._inputQueue, waitTime) == true)
            {
                //Add the element to the queue.
                try
                {
                    // waitTime is in milliseconds. Timeout.Infinite (-1) waits forever, and other
                    // negative values make TryEnter throw ArgumentOutOfRangeException.
                    this._inputQueue.Enqueue(qValue);
                }
                finally
                {
                    Monitor.Exit(this._inputQueue);
                }

                // Return TRUE.
                return (true);
            }
            else
            {
                // Failed to acquire a lock.
                return (false);
            }
        }

        /// <summary>
        /// Dequeue the first value entered in the queue
        /// </summary>
        /// <returns>First value entered in the queue</returns>
        public T Dequeue()
        {
            Monitor.Enter(this._inputQueue);
            try
            {
                // Throws InvalidOperationException on an empty queue, and the finally still
                // releases the lock. TryDequeue returns false instead.
                return (this._inputQueue.Dequeue());
            }
            finally
            {
                Monitor.Exit(this._inputQueue);
            }
        }

        /// <summary>
        /// Try to dequeue the first value of the queue if a lock can be acquired.
        /// If the value has been dequeued, then the "value" will carry the value; otherwise
        /// the value will just return "default(T)"
        /// </summary>
        /// <param name="qValue">Value to be obtained</param>
        /// <returns>True if the value has been obtained; false otherwise</returns>
        public bool TryDequeue(out T qValue)
        {
            // Set before locking so qValue is default(T) on every false return.
            qValue = default(T);

            // Try to acquire a lock on the queue.
            if (Monitor.TryEnter(this._inputQueue) == true)
            {
                // Remove the element from the queue.
                try
                {
                    // False is returned both for a busy lock and for an empty queue, so callers
                    // cannot tell the two apart.
                    if (this._inputQueue.Count == 0)
                    {
                        // Returning inside the try still runs the finally, so the lock is
                        // released.
                        return (false);
                    }

                    qValue = this._inputQueue.Dequeue();
                }
                finally
                {
                    Monitor.Exit(this._inputQueue);
                }

                // Return TRUE.
                return (true);
            }
            else
            {
                // Failed to acquire a lock.
                return (false);
            }
        }

        /// <summary>
        /// Try to dequeue the first value of the queue if a lock can be acquired.
        /// If the value has been dequeued, then the "value" will carry the value; otherwise
        /// the value will just return "default(T)"
        /// </summary>
        /// <param name="qValue">Value to be obtained</param>
        /// <param name="waitTime">Time to wait if someone is able to lock the queue</param>
        /// <returns>True if the value has been obtained; false otherwise</returns>
        public bool TryDequeue(out T qValue, int waitTime)
        {
            // Set before locking so qValue is default(T) on both the timeout and the empty path.
            qValue = default(T);
            // Try to acquire a lock on the queue.
            if (Monitor.TryEnter(this._inputQueue, waitTime) == true)
            {
                // Remove the element from the queue.
                try
                {
                    if (this._inputQueue.Count == 0)
                    {
                        return (false);
                    }

                    qValue = this._inputQueue.Dequeue();
                }
                finally
                {
                    Monitor.Exit(this._inputQueue);
                }

                // Return TRUE.
                return (true);
            }
            else
            {
                // Failed to acquire a lock.
                return (false);
            }
        }

        /// <summary>
        /// If the value exists in the queue, remove the value from the queue
        /// </summary>
        /// <param name="qValue">Value to be removed from the queue if maches</param>
        /// <returns>Number of Elements removed from the queue</returns>
        public int Remove(T qValue)
        {
            int count = 0;

            //Remove the element from the queue.
            Monitor.Enter(this._inputQueue);
            try
            {
                // Rotates the queue exactly once. Each of the original Count items is dequeued and
                // either put back or dropped, so the kept items keep their order. Removing a from
                // [a, b, a, c] leaves [b, c] and returns 2.
                for (int iter = this._inputQueue.Count; iter > 0; iter--)
                {
                    T item = this._inputQueue.Dequeue();
                    // Matching uses the element's own Equals override, so value semantics depend
                    // on T.
                    if (object.Equals(item, qValue) == false)
                    {
                        this._inputQueue.Enqueue(item);
                    }
                    else
                    {
                        count++;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this._inputQueue);
            }

            return count;
        }

        /// <summary>
        /// Prints all the elements of the queue
        /// </summary>
        /// <returns>The string of elements in the queue</returns>
        public string PrintAllElements()
        {
            StringBuilder sb = new StringBuilder();
            Monitor.Enter(this._inputQueue);
            try
            {
                foreach (T item in this._inputQueue)
                {
                    sb.AppendLine(item.ToString());
                }
            }
            finally
            {
                Monitor.Exit(this._inputQueue);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Produce a list of objects in the queues.
        /// </summary>
        /// <returns>list of objects</returns>
        public List<T> ToList()
        {
            // The copy is taken under the lock, so the list can be iterated while other threads
            // change the queue.
            List<T> result = new List<T>();
            Monitor.Enter(this._inputQueue);
            try
            {
                foreach (T item in this._inputQueue)
                {
                    result.Add(item);
                }
            }
            finally
            {
                Monitor.Exit(this._inputQueue);
            }
            return result;
        }
        
        /// <summary>
        /// Clears all the elements in the queue.
        /// </summary>
        public void Clear()
        {
            Monitor.Enter(this._inputQueue);
            try
            {
                this._inputQueue.Clear();
            }
            finally
            {
                Monitor.Exit(this._inputQueue);
            }
        }

        /// <summary>
        /// Check if the queue contains elements in it.
        /// </summary>
        /// <returns>true if empty; false otherwise</returns>
        public bool IsEmpty
        {
            // Built on Count, so it can likewise be outdated when acted on.
            get { return (this.Count == 0); }
        }

        /// <summary>
        /// Gets the number of elements in the queue
        /// </summary>
        public int Count
        {
            // Read without the lock, so the value can change before the caller acts on it.
            get { return (this._inputQueue.Count); }
        }

        /// <summary>
        /// Peek into the first value in the queue
        /// </summary>
        /// <returns>First value in the queue, or default(T) if the queue is empty</returns>
        public T Peek()
        {
            // An empty queue returns default(T). For reference types, null can therefore mean
            // either empty or a stored null.
            T retValue = default(T);
            Monitor.Enter(this._inputQueue);
            try
            {
                if (this._inputQueue.Count != 0)
                {
                    retValue = this._inputQueue.Peek();
                }
            }
            finally
            {
                Monitor.Exit(this._inputQueue);
            }
            return retValue;
        }
    }
}
