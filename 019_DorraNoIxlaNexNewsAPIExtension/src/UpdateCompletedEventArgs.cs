/*
 * Reports the end of a streaming update to UpdateCompleted handlers of IStreaming: an error flag
 * and message, the caller's token and the UID of the object concerned. All of these are fixed at
 * construction.
 */
using System;
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
	public class UpdateCompletedEventArgs : System.EventArgs
	{
        public UpdateCompletedEventArgs(bool err, string errmsg, object usertoken, string uid)
		{
            this.Error = err;
			this.ErrMessage = errmsg;
			this.UserToken = usertoken;
            this.UID = uid;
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
