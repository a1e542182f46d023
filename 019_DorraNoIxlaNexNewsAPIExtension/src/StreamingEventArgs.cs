/*
 * Delivers headlines from a streaming subscription to StreamingReady handlers, along with an error
 * flag and message, the caller's token and the UID of the streaming object.
 */
using System;
using System.Collections.Generic;
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public class StreamingEventArgs : System.EventArgs
    {
        /// <summary>
        /// Success form: chains to the full constructor with no error and an empty message, so
        /// ErrMessage is not null on this path.
        /// </summary>
        public StreamingEventArgs(List<IHeadline> hls, object usertoken, string uid) 
            : this (hls, false, "", usertoken, uid)
        {
        }

        public StreamingEventArgs(List<IHeadline> hls, bool err, string errmsg, object usertoken, string uid)

        {
            this.Headlines = hls;
            this.Error = err;
            this.ErrMessage = errmsg;
            this.UserToken = usertoken;
            this.UID = uid;
        }

        public System.Collections.Generic.List<IHeadline> Headlines
        {
            get;
            private set;
        }

        public bool Error
        {
            get;
            private set;
        }

        public string ErrMessage
        {
            get;
            private set;
        }

        public object UserToken
        {
            get;
            private set;
        }

        public string UID
        {
            get;
            private set;
        }
    }
}
