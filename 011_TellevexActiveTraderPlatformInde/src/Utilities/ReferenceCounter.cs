using System.Threading;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities
{
    public class ReferenceCounter
    {
        private int _refCount = 0;

        /// <summary>
        /// The count starts at one, so the creator holds the first reference.
        /// </summary>
        public ReferenceCounter()
        {
            AddRef();
        }

        /// <summary>
        /// Reference Count of objects using this counter.
        /// </summary>
        public int RefCount
        {
            get { return _refCount; }
        }

        /// <summary>
        /// Increment the count by one.
        /// </summary>
        public void AddRef()
        {
            Interlocked.Increment(ref this._refCount);
        }

        /// <summary>
        /// Decrememnt the count by one.
        /// </summary>
        public void RemoveRef()
        {
            // Nothing stops the count from going below zero.
            Interlocked.Decrement(ref this._refCount);
        }
    }
}
