/*
 * Carries the previous and new AlertState of one transition to event handlers, and the internal
 * constructor limits creation to this assembly.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    public class AlertStateChangedEventArgs : EventArgs
    {
        internal AlertStateChangedEventArgs(AlertState oldstate, AlertState newstate)
        {
            m_OldState = oldstate;
            m_NewState = newstate;
        }

        public AlertState OldState
        {
            get { return m_OldState; }
        }

        public AlertState NewState
        {
            get { return m_NewState; }
        }

        private AlertState m_OldState;
        private AlertState m_NewState;
    }
}
