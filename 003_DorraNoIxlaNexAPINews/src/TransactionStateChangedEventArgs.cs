/*
 * Carries the previous and new TransactionState of one transition to event handlers, and the
 * internal constructor limits creation to this assembly.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    public class TransactionStateChangedEventArgs : EventArgs
    {
        internal TransactionStateChangedEventArgs(TransactionState oldstate, TransactionState newstate)
        {
            m_OldState = oldstate;
            m_NewState = newstate;
        }

        public TransactionState OldState
        {
            get { return m_OldState; }
        }

        public TransactionState NewState
        {
            get { return m_NewState; }
        }

        private TransactionState m_OldState;
        private TransactionState m_NewState;
    }
}
