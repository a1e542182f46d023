#region Using external namespace
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
#endregion

namespace DorraNo.IxlaNex.API.News {
    /// <summary>
    /// Implementation of <see cref="IHistoricalSearch"/> interface.
    /// </summary>
    internal class HistoricalSearchImp : IHistoricalSearch, IDisposable  {
        private List<IWireInfo>            m_EntitledWires;     //Entitled wire sources
				private IEventLogger               m_Logger;            //Logger
				private MessageMgr                 m_MsgMgr;            //Connection manager
				private IAccountNumber             m_AcctNumber;        //Account number
				private bool                       m_Disposed;          //True if the object has been disposed

        #region member vars
				private uint                       m_HeadlineLimit = 64;  
				private bool                       m_ReturnTodayCount;
				private bool                       m_ExactHitCount;
				private DateTime                   m_From = DateTime.MinValue;
				private DateTime                   m_To = DateTime.MinValue;
				private bool                       m_ShowChainHeadlineOnly;
				private bool                       m_SuppressHLineOnly;
				private bool                       m_SuppressTempStories;
				private object                     m_Tag;               //User data object client can attach to the search
				private MetaDataType              m_MetaData = API.News.MetaDataType.MT_SYMBOLS_AND_CODES;
				private bool                       m_IsExclude = true;  //Exclude the wire codes
				private string                     m_WireCodes = "";      //Wire Code string
				private uint                       m_IntersetLevel = 1;  //Default interest level
				private string                     m_FilterString = "*";  //Filter string
				private int                         m_Relevance = -1;  //Relevance
        #endregion
				private IMessageContext            m_SearchTask;
				private object                     m_UserToken;
				private Timer                      m_Timer;
				private object                     m_SyncLock = new object(); //Sync lock
				private EventHandler<HistoricalSearchCompletedEventArgs>        m_CompletedHandler;                 //Completed delegate.
				private DateTime                   m_LastHeadlineDateTime = DateTime.MinValue;  
				private EventHandler<HistoricalSearchCompletedEventArgs>        m_CompletedCallBack;
				private string                     m_Name = string.Empty;                      //Name of the search
				/// <summary>
				/// Constructor
				/// </summary>
				/// <param name="acctNumber">Account number</param>
				/// <param name="logger">Logger</param>
				/// <param name="entitledWires">Entitled wire information</param>
				/// <param name="msgmgr">Message Manager</param>
				public HistoricalSearchImp(IAccountNumber acctNumber, IEventLogger logger, List<IWireInfo> entitledWires, MessageMgr msgmgr) {
						m_AcctNumber = acctNumber;     
						m_Logger = logger;
						m_EntitledWires = entitledWires;
						m_MsgMgr = msgmgr;
				}

				/// <summary>
				/// Finalize
				/// </summary>
				~HistoricalSearchImp() {
						Dispose(false);        // false: not called from Dispose().
				}

				/// <summary>
				/// It is possible to call Dispose() or GC finalize the object
				/// </summary>
				public void Dispose() {
						Dispose(true);         // true: called from Dispose().
						GC.SuppressFinalize(this);
				}

				/// <summary>
				/// Dispose contained objects
				/// </summary>
				/// <param name="disposing"></param>
				protected virtual void Dispose(bool disposing) {
						if (! m_Disposed) {
								if (disposing) {
										// Only the Dispose path touches the search context and
										// timer, because a finalizer must not use other managed
										// objects. Cancelling here raises no Completed event.
										Cancel(false);
								}
								m_Disposed = true;
						}	// if (! m_Disposed)
				}

        #region IHistoricalSearch Members
				/// <summary>
				/// Return the count of today headlines
				/// </summary>
				public bool ReturnTodayCount {
						get { return m_ReturnTodayCount; }
						set { m_ReturnTodayCount = value; }
				}
				/// <summary>
				/// Return the count of headlines up to the date
				/// </summary>
				public uint HeadlineLimit {
						get { return m_HeadlineLimit; }
						set { m_HeadlineLimit = value; }
				}
 
				/// <summary>
				/// Specify if accuracy is important when returning headlines
				/// </summary>
				public bool ExactHitCount {
						get { return m_ExactHitCount; }
						set { m_ExactHitCount = value; }
				}

				/// <summary>
				/// Set query for all history
				/// </summary>
				public void ResetToAllHistory() {
						m_From = DateTime.MinValue;
						m_To = DateTime.MinValue;
				}

				/// <summary>
				/// Check if query is for all history
				/// </summary>
				public bool IsAllHistory {
						// DateTime.MinValue marks an unset bound. The four combinations of set and
						// unset bounds are all history, Before, Since and range.
						get { return m_From.Equals(DateTime.MinValue) && m_To.Equals(DateTime.MinValue); }
				}

				/// <summary>
				/// Set query in a date and time range
				/// </summary>
				/// <param name="from"></param>
				/// <param name="to"></param>
				public void Range(DateTime from, DateTime to) {
						//Make sure from date is before to date
						if (DateTime.Compare(from, to) > 0) {
								// Reversed arguments are swapped so m_From is never after m_To.
								DateTime tempDateTime = from;
								from = to;
								to = tempDateTime;
						}
						
						// Passing DateTime.MinValue for either bound makes the query act as Since,
						// Before or all history instead of a range.
						m_From = from;
						m_To = to;
				}

				/// <summary>
				/// Check if the query is in date and time range
				/// </summary>
				public bool IsInRange {
						get { return ! m_From.Equals(DateTime.MinValue) && ! m_To.Equals(DateTime.MinValue); }
				}

				/// <summary>
				/// Return range from and to from a search parameter
				/// </summary>
				/// <param name="from">From date and time</param>
				/// <param name="to">To date and time</param>
				/// <returns>True if the from and to date and time are returned.</returns>
				/// <remarks>The returned from and to are only valid if the call return True.</remarks>
				public bool GetRange(out DateTime from, out DateTime to) {
						from = m_From;
						to = m_To;

						return IsInRange;
				}

				/// <summary>
				/// Check if a search range is before a particular date and time
				/// </summary>
				public bool IsBefore {
						get { return m_From.Equals(DateTime.MinValue) && !m_To.Equals(DateTime.MinValue); }
				}

				/// <summary>
				/// Return the search date and time
				/// </summary>
				public DateTime Before {
						get { return m_To; }
						// Setting Before clears From, so it replaces any range or Since.
						set { m_From = DateTime.MinValue; m_To = value; }
				}
 
				/// <summary>
				/// Check if a search range is since a particular date and time
				/// </summary>
				public bool IsSince {
						get { return ! m_From.Equals(DateTime.MinValue) && m_To.Equals(DateTime.MinValue); }
				}

				/// <summary>
				/// Return the search since date and time
				/// </summary>
				public DateTime Since {
						get { return m_From; }
						// Setting Since clears To, so it replaces any range or Before.
						set { m_From = value; m_To = DateTime.MinValue; }
				}

				/// <summary>
				/// Show chain headline only 
				/// </summary>
				public bool ShowChainHeadOnly {
						get { return m_ShowChainHeadlineOnly;   }
						set { m_ShowChainHeadlineOnly = value; }
				}

				/// <summary>
				/// Suppress all lines only headlines
				/// </summary>
				public bool SuppressHLineOnly {
						get { return m_SuppressHLineOnly; }
						set { m_SuppressHLineOnly = value; }
				}

				/// <summary>
				/// Suppress temporary stories
				/// </summary>
				public bool SuppressTempStories {
						get { return m_SuppressTempStories; }
						set { m_SuppressTempStories = value; }
				}

				/// <summary>
				/// Meta data type
				/// </summary>
				public MetaDataType MetaData {
						get { return m_MetaData; }
						set { m_MetaData = value; }
				}

				/// <summary>
				/// Specifies a list of wire codes to include in the QDX search separated by spaces.
				/// </summary>
				/// <param name="wireCodes">List of wire codes.</param>
				public void IncludeWireCodes(string wireCodes) {
						//Wire codes to include
						if (m_IsExclude || ! m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase)) {
								// Only a change of mode, or a list that differs by more than
								// letter case, replaces the stored list. A null or empty list
								// falls back to the AM default in BuildSearchCommand.
								m_IsExclude = false;
								m_WireCodes = wireCodes;
						}
				}

				/// <summary>
				/// Specifies a list of wire codes to exclude in the QDX search separated by spaces.
				/// </summary>
				/// <param name="wireCodes">List of wire codes.</param>
				public void ExcludeWireCodes(string wireCodes) {
						if (m_IsExclude == false || ! m_WireCodes.Equals(wireCodes, StringComparison.OrdinalIgnoreCase)) {
								m_IsExclude = true;
								m_WireCodes = wireCodes;
						}
				}

				/// <summary>
				/// Return whether the wire codes an include or exclude wire code list.
				/// </summary>
				public bool Include {
						get { return  ! m_IsExclude; }
				}

				/// <summary>
				/// Wire codes
				/// </summary>
				public string WireCodes {
						get { return m_WireCodes; }
				}

				/// <summary>
				/// Interest level of the search
				/// </summary>
				public uint IntersetLevel {
						get { return m_IntersetLevel; }
						set { m_IntersetLevel = value; }
				}

				/// <summary>
				/// Search filter string
				/// </summary>
				public string FilterString {
						get { return m_FilterString; }
						set {
								// Blank input is stored as "*", so the filter is never empty in
								// the command.
								string filter = value.Trim();
								if (!m_FilterString.Equals(filter)) {
									if (string.IsNullOrEmpty(filter)) {
										filter = "*";
									}
									m_FilterString = filter;
								}
						}
				}

				/// <summary>
				/// Relevance, default is -1.
				/// </summary>
				public int Relevance {
						get { return m_Relevance; }
						set { m_Relevance = value; }
				}
				/// <summary>
				/// True if more headlines are expected. More headlines are expected when an exact value is not specified for the HeadlineLimit.
				/// Even if an exact value (that is,  a number prefixed by a periods.) is specified in the HeadlineLimit, IsNextPageAvailable will return True 
				/// when the amount of headlines returned by the News&Analytics Historical Db equals the Headline limit.
				/// </summary> 
				public bool IsNextPageAvailable {
					// Paging state is kept only in m_LastHeadlineDateTime. Errors, short pages and
					// a new StartAsync reset it to MinValue.
					get { return ! m_LastHeadlineDateTime.Equals(DateTime.MinValue); }
				}
				
				/// <summary>
				/// Attach user data to the search object, so that it can be retrieved when search is completed.
				/// </summary>
				public object Tag {
						get { return m_Tag; }
						set { m_Tag = value; }
				}
				/// <summary>
				/// Name of the search
				/// </summary>
				public string Name {
						get { return m_Name; }
						set { m_Name = value; }
				}
				/// <summary>
				/// Start the search on a separate thread so that the search does not block 
				/// the thread that calls it. When search is completed, SearchCompleted event will be raised and 
				/// completed information can be retrieved in SearchCompletedEventArgs parameter.
				/// </summary>
				/// <param name="userToken">User data can be passed to the search. It can be retrieved from the HistoricalSearchCompletedEventArgs event argument.</param>
				/// <exception cref="BusyException">There is a search or text alert in progress.</exception>
				/// <exception cref="NotLoggedInException">User has not logined in with News&Analytics Services.</exception>
				public void StartAsync(object userToken) {
						lock (m_SyncLock) {

								if (Busy) 
										throw new BusyException("Search is in progress.");

								if (! m_AcctNumber.IsAccountNumberValid())
										throw new NotLoggedInException();

                // A new search always starts from the first page. Only StartNextPageAsync reuses
                // the paging position.
                m_LastHeadlineDateTime = DateTime.MinValue;

								//Prepare to send search command
								string searchCommand = BuildSearchCommand();
                m_SearchTask = m_MsgMgr.CreateMessageContext();
                m_SearchTask.NewMessage += new EventHandler<Message>(OnSearchResult);
                SearchMessage message = new SearchMessage(m_AcctNumber, searchCommand);
                m_SearchTask.Tag = message;
                m_UserToken = userToken;

								//Send the search message
                m_SearchTask.SendMessage(message);
						}
				}
 
				/// <summary>
				/// Start the search on a separate thread so that the search does not block 
				/// the thread that calls it. When search is completed, SearchCompleted event will be raised and 
				/// completed information can be retrieved in SearchCompletedEventArgs parameter.
				/// </summary>
				/// <param name="userToken">User data can be passed to the search. It can be retrieved from the HistoricalSearchCompletedEventArgs event argument.</param>
				/// <param name="timedOutms">Amount of time in miliseconds after which an exception will be generated if search is not completed yet.</param>
				/// <exception cref="BusyException">There is a search or text alert in progress.</exception>
				/// <exception cref="NotLoggedInException">User has not logined in with News&Analytics Services.</exception>
				public void StartAsync(object userToken, uint timedOutms) {

						lock (m_SyncLock) {

								// Monitor locks are reentrant, so the nested StartAsync takes
								// m_SyncLock again on this thread. OnSearchResult also locks, so
								// it cannot finish the search before m_Timer is assigned.
								StartAsync(userToken);

                //Start the time out timer
                m_Timer = new Timer(OnSearchTimedOut, null, timedOutms, Timeout.Infinite);
						}
				}
        /// <summary>
				/// Start the search on a separate thread so that the search does not block 
				/// the thread that calls it. When search is completed, callback method will be called and 
				/// completed information can be retrieved in SearchCompletedEventArgs parameter.
        /// </summary>
        /// <param name="userToken">User data can be passed to the search. It can be retrieved from the HistoricalSearchCompletedEventArgs event argument.</param>
				/// <param name="callback">Callback method to retrieve search result.</param>
				/// <exception cref="BusyException">There is a search or text alert in progress.</exception>
				/// <exception cref="NotLoggedInException">User has not logined in with News&Analytics Services.</exception>
				public void StartAsync(object userToken, EventHandler<HistoricalSearchCompletedEventArgs> callback) {

						lock (m_SyncLock) {

								StartAsync(userToken);

								// This is set after the send but still under the lock.
								// OnSearchResult waits for the lock, so the callback is in place
								// before any result is handled.
								m_CompletedCallBack = callback;
						}
				}
        /// <summary>
				/// Start the search on a separate thread so that the search does not block 
				/// the thread that calls it. When search is completed, callback method will be called and 
				/// completed information can be retrieved in SearchCompletedEventArgs parameter.
        /// </summary>
        /// <param name="userToken">User data can be passed to the search. It can be retrieved from the HistoricalSearchCompletedEventArgs event argument.</param>
				/// <param name="timedOutms">Amount of time in miliseconds after which an exception will be generated if search is not completed yet.</param>
				/// <param name="callback">Callback delegate.</param>
				/// <exception cref="BusyException">There is a search or text alert in progress.</exception>
				/// <exception cref="NotLoggedInException">User has not logined in with News&Analytics Services.</exception>
				public void StartAsync(object userToken, uint timedOutms, EventHandler<HistoricalSearchCompletedEventArgs> callback) {

						lock (m_SyncLock) {

								StartAsync(userToken, timedOutms);
								m_CompletedCallBack = callback;
						}
				}

				/// <summary>
				/// Process headlines from search result
				/// </summary>
				/// <param name="rawheadline">Headline returned by News&Analytics Historical Db.</param>
				/// <param name="todaycount">Count of headlines.</param>
				/// <returns>The list of headlines</returns>
				List<IHeadline> ProcessResponse(string rawheadline, ref int todaycount) {

						// -1 means the today count was not requested. 0 is the requested count
						// until the hit count line is read.
						todaycount = ReturnTodayCount ? 0 : -1; 
						List<IHeadline> headlines = new List<IHeadline>();
						StringReader  stringReader = new StringReader(rawheadline);
						string line = stringReader.ReadLine();

						// Only the first line can carry the hit count. For example, a line ending
						// in "|42" gives 42. A line with no '|' or a non-numeric tail leaves the
						// count unchanged.
						if (line != null && line.Contains("ZACM____HITCOUNT")) {
								//Amount of today's headlines is available.
								int loc = line.IndexOf('|');
								int hitCount;
								if (int.TryParse(line.Substring(loc + 1), out hitCount)) {
										todaycount = hitCount;
								}
								line = stringReader.ReadLine();
						} 

						//Loop through all headlines returned
						while (line != null) {

								// Lines that do not parse are logged and skipped, so the list can
								// be shorter than the lines received. A shorter list can end
								// paging in OnSearchResult.
								IHeadline headline = Headline.Parse(line, m_EntitledWires, m_Logger);
								if (headline != null) {
										headlines.Add(headline);
								} else {
										m_Logger.LogError(ModuleLogID.HeadlineError, "Headline parsing error: " + line);
								}
							
								line = stringReader.ReadLine();
						}

						return headlines;
				 }

				/// <summary>
				/// Start the next page search asynchronously. The next page size will be the same as the 
				/// current of the previous search. If a previous search page has not been executed and an attempt
				/// fore the next page search is done, the search will end up as an all history one. 
				/// </summary>
				/// <param name="userToken">User data can be passed to the search. It can be retrieved from the HistoricalSearchCompletedEventArgs event argument</param>
				/// <exception cref="BusyException">There is a search or text alert in progress.</exception>
				/// <exception cref="NotLoggedInException">User has not logined in with News&Analytics Services.</exception>
				public void StartNextPageAsync(object userToken) {
						lock (m_SyncLock) {

								if (Busy) 
										throw new BusyException("Search operation is in progress.");

								if (! m_AcctNumber.IsAccountNumberValid())
										throw new NotLoggedInException();

                // With no next page, Completed is raised at once with an empty list and nothing is
                // sent, so m_SearchTask stays null.
                if (! IsNextPageAvailable) {
                    //No next page available return nothing
                    OnCompleted(new HistoricalSearchCompletedEventArgs(new List<IHeadline>(), ReturnTodayCount ? 0 : -1, null, false, false, Name, userToken));
                    return;
                }

                //Prepare to send search command
                string searchCommand = BuildSearchCommand();
                m_SearchTask = m_MsgMgr.CreateMessageContext();
                m_SearchTask.NewMessage += new EventHandler<Message>(OnSearchResult);
                SearchMessage message = new SearchMessage(m_AcctNumber, searchCommand);
                m_SearchTask.Tag = message;
                m_UserToken = userToken;

                //Send the search message
                m_SearchTask.SendMessage(message);
                                      
						}
				}

				/// <summary>
				/// Start the next page search asynchronously. The next page size will be the same as the 
				/// current of the previous search. If a previous search page has not been executed and an attempt
				/// fore the next page search is done, the search will end up as an all history one. 
				/// </summary>
				/// <param name="userToken">User data can be passed to the search. It can be retrieved from the HistoricalSearchCompletedEventArgs event argument.</param>
				/// <param name="timedOutms">Amount of time in miliseconds after which an exception will be generated if search is not completed yet.</param>
				/// <exception cref="BusyException">There is a search or text alert in progress.</exception>
				/// <exception cref="NotLoggedInException">User has not logined in with News&Analytics Services.</exception>
				public void StartNextPageAsync(object userToken, uint timedOutms) {

						lock (m_SyncLock) {

								StartNextPageAsync(userToken);

                //Start the time out timer
                if (m_SearchTask != null) {
                    // The timer is armed only when a request was sent. With no next page,
                    // StartNextPageAsync completes at once and leaves m_SearchTask null.
                    m_Timer = new Timer(OnSearchTimedOut, null, timedOutms, Timeout.Infinite);
                }
						}
				}

				/// <summary>
				/// Start the next page search asynchronously. The next page size will be the same as the 
				/// current of the previous search. If a previous search page has not been executed and an attempt
				/// fore the next page search is done, the search will end up as an all history one. 
				/// </summary>
				/// <param name="userToken">User data can be passed to the search. It can be retrieved from the HistoricalSearchCompletedEventArgs event argument.</param>
				/// <param name="callback">Callback method to retrieve search result.</param>
				/// <exception cref="BusyException">There is a search or text alert in progress.</exception>
				/// <exception cref="NotLoggedInException">User has not logined in with News&Analytics Services.</exception>
				public void StartNextPageAsync(object userToken, EventHandler<HistoricalSearchCompletedEventArgs> callback) {

						lock (m_SyncLock) {

								EventHandler<HistoricalSearchCompletedEventArgs> previousCallBack = m_CompletedCallBack;
								m_CompletedCallBack = callback;
								try {
										StartNextPageAsync(userToken);
								} catch {
										m_CompletedCallBack = previousCallBack;
										throw;
								}
						}
				}

				/// <summary>
				/// Start the next page search asynchronously. The next page size will be the same as the 
				/// current of the previous search. If a previous search page has not been executed and an attempt
				/// fore the next page search is done, the search will end up as an all history one. 
				/// </summary>
				/// <param name="userToken">User data can be passed to the search. It can be retrieved from the HistoricalSearchCompletedEventArgs event argument.</param>
				/// <param name="timedOutms">Amount of time in miliseconds after which an exception will be generated if search is not completed yet.</param>
				/// <param name="callback">Callback delegate.</param>
				/// <exception cref="BusyException">There is a search or text alert in progress.</exception>
				/// <exception cref="NotLoggedInException">User has not logined in with News&Analytics Services.</exception>
				public void StartNextPageAsync(object userToken, uint timedOutms, EventHandler<HistoricalSearchCompletedEventArgs> callback) {

						lock (m_SyncLock) {

								EventHandler<HistoricalSearchCompletedEventArgs> previousCallBack = m_CompletedCallBack;
								m_CompletedCallBack = callback;
								try {
										StartNextPageAsync(userToken, timedOutms);
								} catch {
										m_CompletedCallBack = previousCallBack;
										throw;
								}
						}
				}

				/// <summary>
				/// Cancel the current search.
				/// </summary>
				public void Cancel() {
						Cancel(true);
				}

  
				/// <summary>
				/// Cancel the current search.
				/// </summary>
				/// <param name="raiseevent">If true, raise the complete event.</param>
				private void Cancel(bool raiseevent) {
					lock (m_SyncLock) {
                if (m_Timer != null) {
										m_Timer.Dispose();
										m_Timer = null;
                }

                if (m_SearchTask != null) {

                    // Unsubscribing before Close keeps a late result from reaching OnSearchResult.
                    // The sender check there covers a result that is already queued.
                    m_SearchTask.NewMessage -= new EventHandler<Message>(OnSearchResult);
                    m_SearchTask.Close();
                    m_SearchTask = null;

										if (raiseevent) {
												//Call this event would release the wait handle waiting for the result.
                        OnCompleted(new HistoricalSearchCompletedEventArgs(new List<IHeadline>(), ReturnTodayCount ? 0 : -1, null, true, IsNextPageAvailable, Name, m_UserToken));
										}
                }
					}
				}

				/// <summary>
				/// Check if a search is inprogress.
				/// </summary>
				/// <returns>Returns true if a search is in progress.</returns>
				public bool Busy {
						get {
								bool busy;
                lock (m_SyncLock) {
                    // A search counts as in progress exactly while m_SearchTask is set. Results,
                    // timeouts and Cancel all clear it under this lock.
                    busy = (null != m_SearchTask);
                }
                return busy;
						}
				}
 
				/// <summary>
				/// Generate date and time search string
				/// </summary>
				string DateString() {
						// m_LastHeadlineDateTime is MinValue for a first page. Any other value
						// means this command asks for the page after the previous result.
						if (m_LastHeadlineDateTime.Equals(DateTime.MinValue)) {
								if (IsAllHistory) {
										return "";
								} else if (IsInRange) {
										// The lower bound is prefixed with '>' and the upper with
										// '<'. Only the date, hour and minute are sent, so seconds
										// are dropped.
										return m_From.ToString(">yyyyMMdd HH:mm ") + m_To.ToString("<yyyyMMdd HH:mm");
								} else if (IsBefore) {
										return m_To.ToString("<yyyyMMdd HH:mm");
								} else {
										return m_From.ToString(">yyyyMMdd HH:mm");
								}
						} else {
								//Set Time to a minute earlier to prevent headline duplicates.
								DateTime newT = m_LastHeadlineDateTime.AddMinutes(-1);
								// A next page keeps the original From bound and replaces only the
								// upper bound. For example, a last headline at 10:30 gives an
								// upper bound of 10:29. Before-only and all-history searches page
								// with the upper bound alone.
								if (IsInRange || IsSince) {
										return m_From.ToString(">yyyyMMdd HH:mm ") + newT.ToString("<yyyyMMdd HH:mm");
								} else {
										return newT.ToString("<yyyyMMdd HH:mm");
								}
						}
				}

				/// <summary>
				/// Build a search command
				/// </summary>
				/// <returns></returns>
				string BuildSearchCommand() {

						// For example, interest level 1, filter "IBM", no dates, an exact limit of
						// 64, SuppressTempStories, MT_SYMBOLS_ONLY and no wire codes with no AM
						// entitlement give "&1 IBM #64. (T1 B7".
						StringBuilder sb = new StringBuilder(12040);

						//Set Filter based on InterestLevel
						sb.Append("&");
						sb.Append(IntersetLevel.ToString());
						sb.Append(" ");
						// '(' opens the attribute list later in the command, so parentheses inside
						// the filter are sent as '|'.
						sb.Append(FilterString.Replace('(','|').Replace(')','|'));

						//Dates
						string dateString = DateString();
						if (!string.IsNullOrEmpty(dateString)) {
								sb.Append(" ");
								sb.Append(dateString);
						}

						//Count
						sb.Append(" ");
						sb.Append("#");
						sb.Append(HeadlineLimit.ToString());
						// A trailing '.' marks the limit as exact, e.g. "#64.".
						if (ExactHitCount) {
								sb.Append(".");
						}

						//Attributes
						StringBuilder attributes = new StringBuilder(64);
						if (SuppressHLineOnly) {
								attributes.Append(" H1");	// Suppress h-line-only
						}
						if (SuppressTempStories) {
								attributes.Append(" T1");	// Suppress Temp
						}
						if (ShowChainHeadOnly) {
								attributes.Append(" C1");	// Suppress chain extns
						}
						
						if (ReturnTodayCount) {
								attributes.Append(" L1");					// Last tag returns Count of Today's Headlines
						}

						// The default -1, or any negative value, adds no relevance attribute. 0
						// sends R+, and n > 0 sends Rn.
						if (Relevance >= 0) {
							if (Relevance == 0) {
								attributes.Append(" R+"); //Get only R+ instead of all not R+
							} else {
								attributes.Append(" R" + Relevance.ToString());
							}
						}
						
						// MT_SYMBOLS_ONLY is sent as B7 instead of its enum value. A type whose
						// value is 0 adds no B attribute.
						int metaData = (int)MetaData;
						if (MetaData == MetaDataType.MT_SYMBOLS_ONLY) {
							metaData = 7;
						}
						

						if (metaData != 0) {
								attributes.Append(" B");
								attributes.Append(metaData.ToString());
						}

						if (attributes.Length > 0) {
								sb.Append(" ");
								sb.Append("(");
								// Each attribute was appended with a leading space. Trim removes
								// the first one so the list starts right after '('.
								sb.Append(attributes.ToString().Trim());
						}

						//Wire code
						IWireInfo w;
						// With no wire codes set, the AM wire is excluded whenever it is among the
						// entitled wires. An explicit include or exclude list replaces that
						// default.
						if (!string.IsNullOrEmpty(m_WireCodes)) {
								sb.Append(" ");
								sb.Append(m_IsExclude ? "] " : "[ ");
								sb.Append(m_WireCodes);
						} else if (WireSources.FindWireInfo(m_EntitledWires, "AM", out w)) {
								sb.Append(" ");
								sb.Append("] AM");
						}

						//Return the string
						return sb.ToString();
				}
 
				/// <summary>
				/// Raise Completed event
				/// </summary>
				/// <param name="e">Event argument</param>
				void OnCompleted(HistoricalSearchCompletedEventArgs e) {
						// Handlers are copied and the callback is cleared before queuing. Each
						// callback therefore serves one completion only, and a later start can set
						// a new one.
						EventHandler<HistoricalSearchCompletedEventArgs> eventCopy = m_CompletedHandler;
						EventHandler<HistoricalSearchCompletedEventArgs> callbackCopy = m_CompletedCallBack;
						m_CompletedCallBack = null;

						// Handlers run on a pool thread that does not hold m_SyncLock. An
						// exception in one is logged and does not stop the other.
						MyThreadPool.Execute(new WaitCallback((state) => {
								if (eventCopy != null) {
										try {
												eventCopy(this, e);
										} catch (Exception ex) {
												m_Logger.LogError(ModuleLogID.Error, ex.Message);
										}
								}

								if (callbackCopy != null) {
										try {
												callbackCopy(this, e);
										} catch (Exception ex) {
												m_Logger.LogError(ModuleLogID.Error, ex.Message);
										}
								}
						}));
				}
				
				/// <summary>
				/// An event will be raised when a search is completed.
				/// </summary>
				public event EventHandler<HistoricalSearchCompletedEventArgs> Completed {
						// Synchronized locks on this instance, not on m_SyncLock.
						[MethodImpl(MethodImplOptions.Synchronized)]
						add { m_CompletedHandler += value; }
						[MethodImpl(MethodImplOptions.Synchronized)]
						remove { m_CompletedHandler -= value; }
				}
  
				#endregion

				#region handlers
				
				/// <summary>
				/// Handle search result
				/// </summary>
				/// <param name="sender"></param>
				/// <param name="e"></param>
				void OnSearchResult(object sender, Message e) {
						MyThreadPool.Execute(new WaitCallback((state) => {
								lock (m_SyncLock) {

                    // Only the current m_SearchTask may complete the search. A result from a
                    // context that was already replaced, cancelled or timed out is dropped here.
                    if (!sender.Equals(m_SearchTask)) { return; }

                    //Kills the timer since we have the result
                    if (m_Timer != null) {
                        m_Timer.Dispose();
                        m_Timer = null;
                    }

                    // The context is cleared before the completion is raised, so Busy is false by
                    // the time a handler runs and a handler can start the next page.
                    m_SearchTask.NewMessage -= new EventHandler<Message>(OnSearchResult);
                    m_SearchTask.Close();
                    m_SearchTask = null;

                    if (e.Error) {
                        Exception error;
                        // Remove(0, 6) drops the six-character "Error:" prefix before the rest of
                        // the text becomes the exception message.
                        if (e.Data.StartsWith("Error: No matching stories found for")) {
                            //No matching stories found
                            error = new NoResultException(e.Data.Remove(0, 6).Trim());
                        } else if (e.Data.StartsWith("Error: Cannot search on this")) {
                            //Query error
                            error = new QueryErrorException(e.Data.Remove(0, 6).Trim());
                        } else if (e.Data.StartsWith("Error: Search generates too many hits")) {
                            //Refine Query
                            error = new RefineQueryErrorException(e.Data.Remove(0, 6).Trim());
                        } else if (string.IsNullOrEmpty(e.Data)) {
                            //Network connection
                            string errorMsg = @"Network connection failed.";
                            // An error with no text is reported as a lost connection rather than a
                            // search engine error.
                            error = new ConnectionFailureException(errorMsg);
                        } else {
                            //Unknown error from News&Analytics Historical Db
                            error = new SearchEngineErrorException(e.Data);
                        }
                        // Any error ends paging, so the event arguments report no next page.
                        m_LastHeadlineDateTime = DateTime.MinValue;
                        OnCompleted(new HistoricalSearchCompletedEventArgs(new List<IHeadline>(), ReturnTodayCount ? 0 : -1, error, false, IsNextPageAvailable, Name, m_UserToken));
                    } else {
                        //Check if we got what we want
                        int tempCount = ReturnTodayCount ? 0 : -1;
                        List<IHeadline> headlines = ProcessResponse(e.Data, ref tempCount);

                        if (headlines.Count != 0) {
                            // The last headline's time becomes the upper bound of the next page
                            // (see DateString).
                            DateTime lastHeadlineDateTime = headlines[headlines.Count - 1].PublishedDateTime;

                            //Compare to search count
                            if (headlines.Count < HeadlineLimit) {
                                // Fewer headlines than HeadlineLimit ends paging. For example, 40
                                // returned against a limit of 64 leaves no next page.
                                m_LastHeadlineDateTime = DateTime.MinValue;
                            } else if (IsSince || IsInRange) {
                                //Compare to from
                                if (lastHeadlineDateTime.CompareTo(m_From) > 0) {
                                    // The last headline is still newer than From, so another page
                                    // can exist inside the range.
                                    m_LastHeadlineDateTime = lastHeadlineDateTime;
                                } else {
                                    //We are finished the search
                                    m_LastHeadlineDateTime = DateTime.MinValue;
                                }
                            } else {
                                // Before-only and all-history searches keep paging as long as a
                                // full page comes back.
                                m_LastHeadlineDateTime = lastHeadlineDateTime;
                            }
                        } else {
                            m_LastHeadlineDateTime = DateTime.MinValue;
                        }

                        OnCompleted(new HistoricalSearchCompletedEventArgs(headlines, tempCount, null, false, IsNextPageAvailable, Name, m_UserToken));
                    }
                		}
						}));
				}
				
				/// <summary>
				/// Check if a search has timed out.
				/// </summary>
				/// <param name="state"></param>
				void OnSearchTimedOut(object state) {

              lock (m_SyncLock) {
                  //Could get here before search inside lock completed
                  if (m_Timer == null) { return; }

                  m_Timer.Dispose();
                  m_Timer = null;

                  // Every path that clears m_SearchTask also clears m_Timer, so a live timer
                  // implies a live search context here.
                  m_SearchTask.NewMessage -= new EventHandler<Message>(OnSearchResult);
                  m_SearchTask.Close();
                  m_SearchTask = null;
                  
                  // A timeout is reported as an error with Cancelled false.
                  OnCompleted(new HistoricalSearchCompletedEventArgs(new List<IHeadline>(), ReturnTodayCount ? 0 : -1, new TimeoutException("Search timed out"), false, false, Name, m_UserToken));
              }
				}
        #endregion
		}
}
