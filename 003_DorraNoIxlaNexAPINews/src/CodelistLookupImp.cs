/*
 * Looks up a code list for a prefix in two asynchronous stages: a historical search for one
 * headline matching the prefix, then a story read of that headline, whose content is parsed from a
 * table into topic codes. All mutable state is guarded by one lock. Cancel, timeout and dispose
 * clear the stage fields, and each completion handler returns early when its field is already
 * null, so a late completion is ignored. Results, errors, cancels and timeouts go through
 * OnCompleted, which clears the one-shot callback and timer and raises the event and callback on a
 * pool thread.
 */
namespace DorraNo.IxlaNex.API.News
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Threading;
	using System.Xml;

	internal class CodelistLookupImp : ICodeListLookup, IDisposable
	{
		private IEventLogger			m_Logger;
		private IxlaNexSession			m_Session;
		/// <summary>
		/// Guards every field below; all stage handlers and OnCompleted run while holding it.
		/// </summary>
		private object					m_SyncLock		= new object();
		private bool					m_Disposed;
		private object					m_UserToken;
		private IHistoricalSearch		m_Search;
		private IStoryRead				m_StoryRead;
		private Timer					m_Timer;
		/// <summary>
		/// One-shot callback for the current lookup, cleared by OnCompleted so it fires at most
		/// once.
		/// </summary>
		private EventHandler<CodeListEventArgs>		m_CompletedCallBack;

		public CodelistLookupImp(IxlaNexSession session, IEventLogger logger)
		{
			m_Session = session;
			m_Logger = logger;
		}

		~CodelistLookupImp()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the disposing path unhooks pending stages; the finalizer path just sets the flag.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_Disposed) {
				if (disposing) {
					lock (m_SyncLock) {
						if (m_Search != null) {
							m_Search.Completed -= this.OnSearchCompleted;
							m_Search = null;
						}

						if (m_StoryRead != null) {
							m_StoryRead.Completed -= this.OnStoryReadCompleted;
							m_StoryRead = null;
						}
					}
				}

				m_Disposed = true;
			}
		}

		public void LookupAsync(string codePrefix, object userToken)
		{
			lock (m_SyncLock) {
				this.CodePrefix = codePrefix;

				if (this.Busy) {
					throw new BusyException("CodelistLookup is in progress.");
				}

				m_UserToken = userToken;

				// search codelist
				m_Search = m_Session.CreateHistoricalSearch();
				if (m_Search == null) {
					throw new QueryErrorException("Failed to create search to complete codelist lookup.");
				}

				// One headline is enough because only the first headline's story is read.
				m_Search.HeadlineLimit = 1;
				m_Search.IncludeWireCodes("AM");
				// For example, prefix "XY" gives the filter "PC/CodeList.XY".
				m_Search.FilterString = "PC/CodeList." + this.CodePrefix;

				m_Search.Completed += this.OnSearchCompleted;
				m_Search.StartAsync(userToken);
			}
		}

		/// <summary>
		/// The lock is reentrant, so the nested LookupAsync call can take it again. The timer fires
		/// once; its callback blocks on the lock until this method returns, even with a zero
		/// timeout.
		/// </summary>
		public void LookupAsync(string codePrefix, object userToken, uint timedOutms)
		{
			lock (m_SyncLock) {
				LookupAsync(codePrefix, userToken);

				// start timer
				m_Timer = new Timer(this.OnTimedOut, userToken, timedOutms, Timeout.Infinite);
			}
		}

		public void LookupAsync(string codePrefix, object userToken, EventHandler<CodeListEventArgs> callback)
		{
			lock (m_SyncLock) {
				LookupAsync(codePrefix, userToken);
				// Set after the search starts, but the completion handler needs the same lock, so
				// it cannot deliver before the callback is stored.
				m_CompletedCallBack = callback;
			}
		}

		public void LookupAsync(string codePrefix, object userToken, uint timedOutms, EventHandler<CodeListEventArgs> callback)
		{
			lock (m_SyncLock) {
				LookupAsync(codePrefix, userToken, timedOutms);
				m_CompletedCallBack = callback;
			}
		}

		private void OnSearchCompleted(object sender, HistoricalSearchCompletedEventArgs e)
		{
			lock (m_SyncLock) {
				// A null search means a cancel, timeout or dispose already finished this stage.
				if (m_Search == null) {
					return;
				}

				m_Search.Completed -= this.OnSearchCompleted;
				m_Search = null;

				if (e.Cancelled || e.Error != null) {
					OnCompleted(new CodeListEventArgs(new List<ITopicCode>(), e.Error, e.Cancelled, e.UserToken));
					return;
				}

				// No matching headline yields an empty list with no error.
				if (e.Headlines.Count == 0) {
					OnCompleted(new CodeListEventArgs(new List<ITopicCode>(), null, false, e.UserToken));
					return;
				}

				m_StoryRead = m_Session.CreateStoryRead();
				if (m_StoryRead == null) {
					// This failure is thrown from the event handler and does not pass through
					// OnCompleted.
					throw new QueryErrorException("Failed to create storyread to complete codelist lookup.");
				}

				m_StoryRead.ResourceID = e.Headlines[0].ResourceID;
				m_StoryRead.StyleSheet = "XMLNEWS";
				m_StoryRead.Completed += this.OnStoryReadCompleted;

				try {
					m_StoryRead.StartReadAsync(e.UserToken);
				}
				catch (Exception ex) {
					// Unhooking and clearing the read makes Busy false again before the error is
					// reported.
					m_StoryRead.Completed -= this.OnStoryReadCompleted;
					m_StoryRead = null;

					OnCompleted(new CodeListEventArgs(new List<ITopicCode>(), new StoryReadErrorException(ex.Message), false, e.UserToken));
				}
			}
		}

		private void OnTimedOut(object userToken)
		{
			lock (m_SyncLock) {
				// A null timer means OnCompleted has already run and disposed it.
				if (m_Timer == null) {
					return;
				}

				m_Timer.Dispose();
				m_Timer = null;

				if (m_Search != null) {
					m_Search.Completed -= this.OnSearchCompleted;
					m_Search = null;
				}

				if (m_StoryRead != null) {
					m_StoryRead.Completed -= this.OnStoryReadCompleted;
					m_StoryRead = null;
				}

				OnCompleted(new CodeListEventArgs(new List<ITopicCode>(), new TimeoutException("CodelistLookup timed out"), false, userToken));
			}
		}

		private void OnStoryReadCompleted(object sender, StoryReadCompletedEventArgs e)
		{
			lock (m_SyncLock) {
				if (m_StoryRead == null) {
					return;
				}

				m_StoryRead.Completed -= this.OnStoryReadCompleted;
				m_StoryRead = null;

				if (e.Cancelled || e.Error != null) {
					OnCompleted(new CodeListEventArgs(new List<ITopicCode>(), e.Error, e.Cancelled, e.UserToken));
					return;
				}

				// process codelist story
				List<ITopicCode> codeList = ProcessCodeList(e.Content);

				OnCompleted(new CodeListEventArgs(codeList, null, false, e.UserToken));
			}
		}

		#region ICodeListLookup Members

		public bool Busy
		{
			get
			{
				bool result;

				lock (m_SyncLock) {
					// Only the two stages count; a pending timer alone does not make the lookup
					// busy.
					result = (m_Search != null || m_StoryRead != null);
				}

				return result;
			}
		}

		public void Cancel()
		{
			lock (m_SyncLock) {
				if (m_Search != null) {
					m_Search.Completed -= this.OnSearchCompleted;
					m_Search = null;
				}

				if (m_StoryRead != null) {
					m_StoryRead.Completed -= this.OnStoryReadCompleted;
					m_StoryRead = null;
				}

				// Reports a cancellation even when no stage was pending, using the last lookup's
				// token.
				OnCompleted(new CodeListEventArgs(new List<ITopicCode>(), null, true, m_UserToken));
			}
		}

		public object Tag { get; set; }

		#endregion

		#region Codelist Parsing

		/// <summary>
		/// Takes the text from the first "&lt;table&gt;" through the first "&lt;/table&gt;" and
		/// expects a two-cell header row, then rows of key and name cells. For example, a header
		/// row followed by the cells "A" and "Alpha" yields one TopicCode("A", "Alpha"). Any
		/// failure, including a missing table, is logged, and the codes added so far are returned.
		/// </summary>
		private List<ITopicCode> ProcessCodeList(string data)
		{
			List<ITopicCode> codeList = new List<ITopicCode>();

			try {
				string start = "<table>";
				string end = "</table>";
				int startIndex = data.IndexOf(start);
				string tableData = data.Substring(startIndex, data.IndexOf(end) + end.Length - startIndex);

				// parse table
				using (XmlReader reader = XmlReader.Create(new StringReader(tableData))) {
					reader.Read();
					reader.ReadStartElement("table");

					// Moves down to the first row when another node comes before it.
					if (!reader.IsStartElement("tr")) {
						reader.ReadToDescendant("tr");
					}

					// read header
					reader.ReadStartElement("tr");
					reader.ReadStartElement("th");
					reader.ReadContentAsString();
					reader.ReadEndElement();
					reader.ReadStartElement("th");
					reader.ReadContentAsString();
					reader.ReadEndElement();
					reader.ReadEndElement();

					// read table content
					while (reader.IsStartElement("tr") || reader.ReadToNextSibling("tr")) {
						reader.ReadStartElement("tr");

						reader.ReadStartElement("td");
						string key = reader.ReadContentAsString();
						reader.ReadEndElement();

						reader.ReadStartElement("td");
						string name = reader.ReadContentAsString();
						reader.ReadEndElement();

						reader.ReadEndElement();

						codeList.Add(new TopicCode(key, name));
					}
				}
			}
			catch (Exception ex) {
				m_Logger.LogError(ModuleLogID.Error, "Codes parsing error:" + ex.Message);
			}

			return codeList;
		}

		#endregion

		public string CodePrefix { get; private set; }

		/// <summary>
		/// Backing delegate for the explicit Completed accessors.
		/// </summary>
		event EventHandler<CodeListEventArgs> completed;
		public event EventHandler<CodeListEventArgs> Completed
		{
			add
			{
				completed += value;
			}
			remove
			{
				completed -= value;
			}
		}

		private void OnCompleted(CodeListEventArgs e)
		{
			// Copies are taken while the caller holds the lock, so a new lookup cannot change what
			// this completion delivers.
			EventHandler<CodeListEventArgs> copy = completed;
			EventHandler<CodeListEventArgs> callbackCopy = m_CompletedCallBack;
			m_CompletedCallBack = null;

			if (m_Timer != null) {
				m_Timer.Dispose();
				m_Timer = null;
			}

			// Handlers run on a pool thread, so they may start another lookup; their exceptions
			// are logged and do not stop the callback.
			MyThreadPool.Execute(new WaitCallback(delegate(object state) {
				if (copy != null) {
					try {
						copy(this, e);
					}
					catch (Exception ex) {
						m_Logger.LogError(ModuleLogID.Error, ex.Message);
					}
				}

				if (callbackCopy != null) {
					try {
						callbackCopy(this, e);

					}
					catch (Exception ex) {
						m_Logger.LogError(ModuleLogID.Error, ex.Message);
					}
				}
			}));
		}
	}
}
