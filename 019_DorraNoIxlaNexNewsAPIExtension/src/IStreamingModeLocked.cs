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
        /// <summary>
        /// Backing delegate for a lock-free event accessor.
        /// </summary>
        private EventHandler<StreamingModeLockedEventArgs> m_StreamingModeLocked;

        public event EventHandler<StreamingModeLockedEventArgs> StreamingModeLocked
        {
            add
            {
                // Lock-free add: combine with a snapshot and publish only if no other thread
                // changed the field meanwhile, otherwise retry with the newer value.
                EventHandler<StreamingModeLockedEventArgs> h1 = m_StreamingModeLocked;
                EventHandler<StreamingModeLockedEventArgs> h2;
                do
                {
                    h2 = h1;
                    EventHandler<StreamingModeLockedEventArgs> h3 = (EventHandler<StreamingModeLockedEventArgs>)Delegate.Combine(h2, value);
                    // CompareExchange returns the value it found; if that differs from the
                    // snapshot another thread won, so the loop retries.
                    h1 = Interlocked.CompareExchange(ref m_StreamingModeLocked, h3, h2);
                } while (h1 != h2);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that isn't
                // present leaves the list unchanged.
                EventHandler<StreamingModeLockedEventArgs> h1 = m_StreamingModeLocked;
                EventHandler<StreamingModeLockedEventArgs> h2;
                do
                {
                    h2 = h1;
                    EventHandler<StreamingModeLockedEventArgs> h3 = (EventHandler<StreamingModeLockedEventArgs>)Delegate.Remove(h2, value);
                    h1 = Interlocked.CompareExchange(ref m_StreamingModeLocked, h3, h2);
                } while (h1 != h2);
            }
        }

        /// <summary>
        /// Get the streaming mode
        /// </summary>
        public StreamingMode Mode
        {
            // Always reports None here; the base class doesn't track a mode.
            get { return Extension.StreamingMode.None; }
        }
    }
}
