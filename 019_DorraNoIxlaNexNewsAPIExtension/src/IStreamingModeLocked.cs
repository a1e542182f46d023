/*
 * Abstract base that offers a StreamingModeLocked event and a Mode property. The event's add and
 * remove accessors update the handler field without a lock, using a compare-and-swap retry loop so
 * that concurrent subscribers do not lose each other's changes.
 */
using System;
using System.Threading;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    /// <summary>
    /// Indicates if the Streaming Mode is locked.
    /// </summary>
    /// <seealso cref="StreamingMode"/>
    public abstract class IStreamingModeLocked
    {
        private EventHandler<StreamingModeLockedEventArgs> m_StreamingModeLocked;

        public event EventHandler<StreamingModeLockedEventArgs> StreamingModeLocked
        {
            add
            {
                EventHandler<StreamingModeLockedEventArgs> current = m_StreamingModeLocked;
                EventHandler<StreamingModeLockedEventArgs> snapshot;
                do
                {
                    snapshot = current;
                    EventHandler<StreamingModeLockedEventArgs> updated = (EventHandler<StreamingModeLockedEventArgs>)Delegate.Combine(snapshot, value);
                    // CompareExchange stores updated only if the field still equals snapshot, and
                    // returns what it found. If another thread changed the field meanwhile, the
                    // loop retries with that newer value.
                    current = Interlocked.CompareExchange(ref m_StreamingModeLocked, updated, snapshot);
                } while (current != snapshot);
            }
            remove
            {
                EventHandler<StreamingModeLockedEventArgs> current = m_StreamingModeLocked;
                EventHandler<StreamingModeLockedEventArgs> snapshot;
                do
                {
                    snapshot = current;
                    EventHandler<StreamingModeLockedEventArgs> updated = (EventHandler<StreamingModeLockedEventArgs>)Delegate.Remove(snapshot, value);
                    current = Interlocked.CompareExchange(ref m_StreamingModeLocked, updated, snapshot);
                } while (current != snapshot);
            }
        }

        /// <summary>
        /// Get the streaming mode
        /// </summary>
        public StreamingMode Mode
        {
            // Returns None (2) whatever state the object is in.
            get { return Extension.StreamingMode.None; }
        }
    }
}
