/*
 * Adapts an N.ICodeListLookup to this namespace's ICodeListLookup by forwarding lookups to it and
 * re-raising its Completed event as LookupCompleted with converted arguments. The wrapped lookup
 * is owned here, and Dispose unhooks and disposes it.
 */
namespace DorraNo.IxlaNex.NewsAPI.Extension
{
    using System;
    using N = DorraNo.IxlaNex.API.News;

    internal class CodelistLookupStreamingImp : ICodeListLookup, IDisposable
    {
		private N.ICodeListLookup m_CodelistLookup;
		private bool m_Disposed;

        internal CodelistLookupStreamingImp(N.ICodeListLookup codelistLookup)
        {
			m_CodelistLookup = codelistLookup;
			m_CodelistLookup.Tag = this;
			m_CodelistLookup.Completed += OnCompleted;
        }

        private void OnCompleted(object sender, N.CodeListEventArgs e)
        {
            // With no subscriber, the completion is dropped and no arguments are built.
            if (LookupCompleted != null)
            {
                bool isError = (e.Error != null);
                // When there is no error, subscribers get an empty message rather than null.
                string errMsg = "";
                if (isError)
                {
                    errMsg = e.Error.Message;
                }
                CodeListEventArgs args = new CodeListEventArgs(TopicCodeStreamingImp.Create(e.CodeList), isError, e.Cancelled, errMsg, e.UserToken);
                LookupCompleted(this, args);
            }
        }

        public bool LookupAsync(string codePrefix, object userToken)
        {
			m_CodelistLookup.LookupAsync(codePrefix, userToken);
            // Returns true on every call, so results come only through LookupCompleted.
            return true;
		}

        public string CodePrefix
        {
            get
            {
				return m_CodelistLookup.CodePrefix;
		    }
        }

		public event EventHandler<CodeListEventArgs> LookupCompleted;

		#region IDisposable implementation

		~CodelistLookupStreamingImp()
		{
			// Passes false so the managed wrapped lookup is left alone during finalization.
			Dispose(false);
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			if (!m_Disposed)
			{
				if (disposing)
				{
					// Unhooking first keeps late completions from reaching this wrapper.
					m_CodelistLookup.Completed -= OnCompleted;
					m_CodelistLookup.Tag = null;
					
					// Dispose managed resources.
					m_CodelistLookup.Dispose();
					m_CodelistLookup = null;
				}
				
				// Release unmanaged resources. If disposing is false,
				// only the following code is executed.
				
				m_Disposed = true;
			}
		}

        #endregion 
	}
}
