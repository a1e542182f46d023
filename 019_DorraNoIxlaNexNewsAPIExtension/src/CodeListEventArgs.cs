/*
 * Carries the outcome of a code list lookup to LookupCompleted handlers of ICodeListLookup: the
 * topic codes found, error and cancel flags, an error message and the token the caller passed in.
 * All values are set once in the constructor and are read-only afterwards.
 */
using DorraNo.IxlaNex.NewsAPI.Extension;

namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    public class CodeListEventArgs : System.EventArgs
    {
        public CodeListEventArgs(
            System.Collections.Generic.List<ITopicCode> cls, 
            bool err, bool cancelled,
            string errmsg, object usertoken)
        {
            this.CodeList = cls;
            this.Error = err;
            this.Cancelled = cancelled;
            this.ErrMessage = errmsg;
            this.UserToken = usertoken;
        }

        public System.Collections.Generic.List<ITopicCode> CodeList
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

        public bool Cancelled
        {
            get;
            private set;
        }
    }
}
