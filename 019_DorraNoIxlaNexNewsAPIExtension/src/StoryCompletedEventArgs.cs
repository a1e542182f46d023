/*
 * Delivers the outcome of a story read to StoryCompleted handlers of IStory: cancel and error
 * flags, an error message, the story content as a string and the caller's token. The constructor
 * takes cancelled before error, the reverse of the other args classes here.
 */
using System;
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
	public class StoryCompletedEventArgs : System.EventArgs
	{
        public StoryCompletedEventArgs(bool cancelled, bool error, string errmsg, string content, object usertoken)
		{
            this.Error = error;
            this.Cancelled = cancelled;
            this.ErrMessage = errmsg;
            this.Content = content;
            this.UserToken = usertoken;
		}

		public bool Error
		{
            get;
            private set;
		}

        public bool Cancelled
        {
            get;
            private set;
        }
		
		public string ErrMessage
		{
            get;
            private set;
		}
		
		public string Content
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
