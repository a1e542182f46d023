/*
 * Carries the streaming mode and the caller's token for StreamingModeLocked handlers. Both are
 * fixed at construction.
 */
using System;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public class StreamingModeLockedEventArgs : System.EventArgs
    {
        public StreamingModeLockedEventArgs(StreamingMode mode, object userToken)
        {
            this.Mode = mode;
            UserToken = userToken;
        }

        public StreamingMode Mode
        {
            get;
            private set;
        }

        public object UserToken
        {
            get;
            private set;
        }
    }
}
