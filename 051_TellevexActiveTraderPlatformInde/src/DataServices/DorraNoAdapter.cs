/*
 * Connects the application to a news service through a NewsTrade client and turns NewsRequest
 * objects into historic searches and streaming profiles whose headlines fill caller-owned
 * collections. Initialize reads endpoints and the default headline count from configuration and
 * starts two worker threads; Connect starts the client, and OnCxnStatusChanged stores server
 * limits, replays requests held while offline and notifies observers. One thread drains the
 * request priority queue into SubscribeHistoric and SubscribeStreaming; completion handlers push
 * per-key headline batches that the other thread converts and posts to the UI thread.
 * FinalizeService stops both threads and drops the tracking dictionaries.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Text.RegularExpressions;
    using System.Collections.ObjectModel;
    using System.Linq.Expressions;
    
    using DorraNo.IxlaNex.NewsAPI.Extension;
    
    using Tellevex.Kali.Common.Services;

    using Tellevex.Kali.Common.Abstractions;

	using Tellevex.Kali.Common.Util;
    
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
	
	/// <summary>
	/// Keeps at most one NewsTrade client in _newsTrade, created by Connect and cleared by
	/// Disconnect. The topic, story and paging methods send nothing unless IsConnected, while
	/// SubscribeNewsRequest instead parks requests in _pendingQueue. The imported Logger and
	/// SessionModel are used from worker and callback threads as well as from callers.
	/// </summary>
	public class DorraNoAdapter:IDorraNoAdapter
	{
        #region Private Members

        /// <summary>
        /// Both prefixes are removed from the configured streaming and polling URLs in Initialize,
        /// because Connect hands host and port to ConnectionInfo as separate values; a value with
        /// no scheme passes unchanged.
        /// </summary>
        private const string HOST_PREFIX = "http://";

        private const string SECURE_HOST_PREFIX = "https://";

        /// <summary>
        /// These two codes double as code-list lookup types and as keys into _serviceTopicCode;
        /// after each successful connection OnCxnStatusChanged re-requests the list for each of the
        /// two keys whose cache entry exists and is not null.
        /// </summary>
        private const string NewsTopicCode = "FI";

        private const string SectorTopicCode = "FG";
        
		/// <summary>
		/// Supplied by the caller and shared with it: OnLookupCompleted clears and refills the
		/// collection stored under the lookup type on the UI thread, so an entry for that type must
		/// already exist before a lookup is requested.
		/// </summary>
		private Dictionary<string,ObservableCollection<NewsTopicCodes>> _serviceTopicCode;
		
		/// <summary>
		/// Caller-owned headline collections keyed by SearchKey. ProcessNewsHeadLine only inserts
		/// into keys present here, and DoUnsubscribe removes a key, so any batch for that key still
		/// in the response queue is dropped when it is processed.
		/// </summary>
		private Dictionary<string, ObservableCollection<NewsHeadLine>> _serviceHeadLine;
		
		/// <summary>
		/// Single-symbol historic searches whose StartSearchAsync call succeeded, keyed by search
		/// name, which is the SearchKey. SubscribeStreaming attaches an entry as a new profile's
		/// Tag, NextHistoricalData pages through it when no profile exists, and DoUnsubscribe
		/// removes it. Created in Initialize and set to null in FinalizeService.
		/// </summary>
		private Dictionary<string,ISearch> _historicOnlyRequests;

        /// <summary>
        /// Multi-symbol counterpart of _historicOnlyRequests; only DoUnsubscribe reads it, to
        /// detach the completion handler and drop the entry.
        /// </summary>
        private Dictionary<string, IMultiSymbolSearch> _historicMultiSymbolOnlyRequests;

        /// <summary>
        /// Story IDs the caller has marked as read; each converted headline is flagged with
        /// IsStoryRead when its ResourceID is listed here.
        /// </summary>
        private List<string> _storyReadList;

        private NewsTrade _newsTrade;

        private string _streamingHost = string.Empty;
		
		private string _pollingHost = string.Empty;
		
	    /// <summary>
	    /// Filter string length limit reported by the server on connect; zero before that and after
	    /// a disconnect, and GetSearchString rejects any search whose built text is longer than
	    /// this value.
	    /// </summary>
	    private uint _filterSizeLimit;

        /// <summary>
        /// Cookie from the constructor, passed into ConnectionInfo on each Connect.
        /// </summary>
        private string _newsCookie;

        /// <summary>
        /// Search keys whose unsubscribe could not reach a streaming profile. When the next
        /// connection comes up, pending requests with these keys are discarded instead of replayed,
        /// the keys are unsubscribed again and the list is cleared.
        /// </summary>
        private List<string> PendingUnsubscriptionRequests { get; set; }
		
	    /// <summary>
	    /// Guards _requestQueue: SubscribeNewsRequest enqueues under it, and WorkThreadRequestQueue
	    /// drains the whole queue and resets its event while holding it.
	    /// </summary>
	    private readonly object _thisRequestLock = new object();

        /// <summary>
        /// Requests ready to send, ordered by a ComparablePriority built from each request's
        /// PriorityType; filled only while connected.
        /// </summary>
        private PriorityQueue<ComparablePriority, NewsRequest> _requestQueue = new PriorityQueue<ComparablePriority, NewsRequest>();

        /// <summary>
        /// Requests made while not connected; OnCxnStatusChanged empties it with DequeueBase once a
        /// connection succeeds.
        /// </summary>
        private PriorityQueue<ComparablePriority, NewsRequest> _pendingQueue = new PriorityQueue<ComparablePriority, NewsRequest>();
        
        /// <summary>
        /// Headline batches waiting for WorkThreadHeadLineResponseQueue; each batch built by the
        /// completion handlers holds one SearchKey entry. The queue object itself is the lock for
        /// every enqueue, dequeue and count check.
        /// </summary>
        private Queue<Dictionary<string, UnFormattedNewsHeadLines>> _responseHeadLineQueue = new Queue<Dictionary<string, UnFormattedNewsHeadLines>>();

        private string _streamingPort;
		
		private string _pollingPort;
		
		private string _defaultHeadLineCount;
		
		/// <summary>
		/// Each of these locks serializes one path: historic subscription, streaming subscription,
		/// batch conversion, streaming-ready handling and lookup completion. thisProfileLock wraps
		/// the calls into the streaming manager or a profile: creating, updating, submitting and
		/// deleting profiles and reading the profile list, slot state or UID use.
		/// </summary>
		private readonly object thisHistoricLock = new object();
		
		private readonly object thisStreamingLock = new object();

        private readonly object thisProcessHeadLineLock = new object();

        private readonly object thisStreamingHeadLineLock = new object();

        private readonly object thisHistoricHeadLineLock = new object();

        private readonly object thisLookUpLock = new object();

        private readonly object thisProfileLock = new object();
        
		/// <summary>
		/// Set to Connecting by Connect and to Connected or Disconnected by OnCxnStatusChanged and
		/// Disconnect; IsConnected is true only for Connected.
		/// </summary>
		private StreamingState _connectionState;
		
		private IConfiguration _configuration;

        private List<IWireInfo> _providers;
		
		/// <summary>
		/// Stop flag for both worker loops; FinalizeService sets it before signalling their events
		/// so a woken thread exits instead of draining again.
		/// </summary>
		private bool _finalized;
		
		/// <summary>
		/// One subject instance, tagged with the News source, is reused for every connection
		/// notification; only its State changes.
		/// </summary>
		private ConnectionStateSubject _connectionStateSubject;

        private ConnectionInfo _connectionInfo;

        private Thread _threadRequestQueue;

        private Thread _threadHeadLineResponseQueue;

        /// <summary>
        /// Manual-reset events that wake the two workers: producers Set them after enqueueing, and
        /// each worker Resets its event after draining.
        /// </summary>
        private ManualResetEvent _requestRunnerEvent;

        private ManualResetEvent _headLineResponseEvent;

        #endregion

        #region Imports

        ///<summary>Property to hold the Logger</summary>  
        [Import]
        public ILog Logger { get; set; }
		
		/// <summary> Property to hold the UserConfigModel</summary>  
        [Import]
        public Lazy<UserConfigurationModel> UserConfigModel { get; set; }

        /// <summary> Property to hold the Session Model</summary>  
        [Import]
        public SessionModel SessionModel { get; set; }

        #endregion

        #region Constructor
		/// <summary>
        /// Constructor to initialize the Adapter Class
        /// </summary>
        public DorraNoAdapter(IConfiguration config,Dictionary<string,ObservableCollection<NewsTopicCodes>> cacheTopicCode
			,Dictionary<string,ObservableCollection<NewsHeadLine>> cacheHeadLine,List<string> storyReadList ,string newscookie)
		{
			// Filling the imports comes first because Logger is used by the later methods,
			// including Initialize; nothing in the constructor contacts the news service.
			ClassFactory.Container.SatisfyImportsOnce(this);
			_configuration = config;
			_serviceTopicCode = cacheTopicCode;
			_serviceHeadLine = cacheHeadLine;
			_storyReadList = storyReadList;
			_newsCookie = newscookie;
            // Providers and the filter size limit stay empty until a connection reports them, so
            // GetProviders returns null until then.
            _providers = null;
		    _filterSizeLimit = 0;
            PendingUnsubscriptionRequests = new List<string>();
			// The subject starts Unknown and moves to Connected or Disconnected only through
			// NotifyConnectionStatusChange.
			_connectionStateSubject = new ConnectionStateSubject();
            _connectionStateSubject.Source = ConnectionSource.News;
            _connectionStateSubject.State = Tellevex.Kali.Common.Abstractions.ConnectionState.Unknown;
		}
        #endregion

        #region IDorraNoAdapter

        public StreamingState ConnectionState
		{
			get{return _connectionState;}
			private set{_connectionState =value;}
		}
		
		/// <summary>
		/// Returns false when there is no configuration or when any of the five keys is missing,
		/// logging each missing key; in every case it still creates the tracking dictionaries and
		/// events and starts both worker threads. For example, a section lacking only "pollingport"
		/// yields false, yet the threads run and Connect passes a null polling port.
		/// </summary>
		public bool Initialize()
		{
            bool result = true;

			_finalized = false;
            _connectionStateSubject.State = Tellevex.Kali.Common.Abstractions.ConnectionState.Unknown;

			if (_configuration != null)
			{
				string configValue;
				// Each key found overwrites its field; a key that is absent leaves the field at
				// its previous value, so a repeated Initialize keeps earlier settings for it.
				var configDict = _configuration.GetDictionary("DorraNo");

				if (configDict.TryGetValue("streamingurl", out configValue))
				{
					//Host url in web broadcast format
					_streamingHost = configValue;
					if (!string.IsNullOrWhiteSpace(_streamingHost))//Getting Rid of Http and Https
					{
						_streamingHost= _streamingHost.Replace(SECURE_HOST_PREFIX, string.Empty);
						_streamingHost = _streamingHost.Replace(HOST_PREFIX, string.Empty);
					}
				        
				}
				else
				{
					Logger.Error("No Streaming Host Specified");
				    result = false;
				}
                
				if (configDict.TryGetValue("streamingport", out configValue))
				    _streamingPort = configValue;
				else
				{
					Logger.Error("No Streaming Port Specified");
				    result = false;
				}
				if (configDict.TryGetValue("pollingurl", out configValue))
				{
					 _pollingHost = configValue;
					if (!string.IsNullOrWhiteSpace(_pollingHost))//Getting Rid of Http and Https
					{
						_pollingHost = _pollingHost.Replace(SECURE_HOST_PREFIX, string.Empty);
						_pollingHost = _pollingHost.Replace(HOST_PREFIX, string.Empty);
					}
				}
				else
				{
					Logger.Error("No Polling Host Specified");
				    result = false;
				}
				if (configDict.TryGetValue("pollingport", out configValue))
					_pollingPort = configValue;
				else
				{
					Logger.Error("No Polling Port Specified");
				    result = false;
				}
				// Kept as text; SubscribeHistoric converts it with Convert.ToUInt32 for each
				// Default-count request, so a non-numeric value throws there and is logged by that
				// method's catch.
				if (configDict.TryGetValue("newsheadlinecount", out configValue))
					_defaultHeadLineCount = configValue;
				else
				{
					Logger.Error("No Head Line Specified");
				    result = false;
				}
			}
            else
            {
                result = false;
            }

            // Recreated on every Initialize, so searches tracked before an earlier FinalizeService
            // are not carried over.
            _historicOnlyRequests = new Dictionary<string, ISearch>();

            _historicMultiSymbolOnlyRequests = new Dictionary<string, IMultiSymbolSearch>();

			// Both events start unsignaled, so the new threads block in WaitOne until the first
			// request or headline batch arrives.
			_requestRunnerEvent = new ManualResetEvent(false);

            _headLineResponseEvent = new ManualResetEvent(false);

            // Threads created this way are foreground threads, so they keep the process alive
            // until FinalizeService stops them.
            _threadRequestQueue = new Thread(this.WorkThreadRequestQueue);

            _threadHeadLineResponseQueue = new Thread(this.WorkThreadHeadLineResponseQueue);
            
			_threadRequestQueue.Start();

			_threadHeadLineResponseQueue.Start();

			return result;
		}
		
		public void FinalizeService()
        {
            Logger.Debug("Disposing news adapter");

            // The flag must be set before the events are signalled: each worker checks it right
            // after WaitOne returns and leaves its loop instead of draining again.
            _finalized = true;
            
            _connectionStateSubject.State = Tellevex.Kali.Common.Abstractions.ConnectionState.Unknown;

            _requestRunnerEvent.Set();
            _requestRunnerEvent.Dispose();

            _headLineResponseEvent.Set();
            _headLineResponseEvent.Dispose();

            // The tracking dictionaries are set to null here, so historic tracking and unsubscribe
            // lookups need a fresh Initialize before the adapter is used again.
            _historicOnlyRequests.Clear();
            _historicOnlyRequests = null;

            _historicMultiSymbolOnlyRequests.Clear();
            _historicMultiSymbolOnlyRequests = null;

            // A thread still alive after the signal is aborted, and its field is cleared either
            // way.
            if (_threadRequestQueue != null)
            {
                if (_threadRequestQueue.IsAlive)
                {
                    try
                    {
                        _threadRequestQueue.Abort();
                    }
                    catch (ThreadAbortException ex)
                    {
                        Logger.Error(MethodInfo.GetCurrentMethod(), "Disposing request queue", ex);
                    }
                }
                _threadRequestQueue = null;
            }
            
            if (_threadHeadLineResponseQueue != null)
            {
                if (_threadHeadLineResponseQueue.IsAlive)
                {
                    try
                    {
                        _threadHeadLineResponseQueue.Abort();
                    }
                    catch (ThreadAbortException ex)
                    {
                        Logger.Error(MethodInfo.GetCurrentMethod(), "Disposing headline request queue", ex);
                    }
                }
                _threadHeadLineResponseQueue = null;
            }
        }
		
		public bool Connect()
		{
			try
			{
                // "ATP" and "1.0" are fixed values passed with the streaming and polling endpoints
                // read by Initialize and the cookie from the constructor; settings missing after
                // Initialize go through as empty or null strings.
                ConnectionInfo connectionInfo = new ConnectionInfo("ATP", "1.0", _streamingHost, _streamingPort, _pollingHost, _pollingPort,
                                                 true, _newsCookie);

                // A new client is built on every call. The status handler is attached before Start
                // so the first status change reaches OnCxnStatusChanged; true means only that
                // Start was issued, since success or failure arrives later through that handler.
                // Any exception during setup is logged and returns false.
                _newsTrade = new NewsTrade(connectionInfo, new TimeSpan(0, 0, 0, 10), 10);


                _newsTrade.EventsLogger.Enabled = true;
                //Subscribe to Connection status change event.					
                _newsTrade.CxnStatusChanged += OnCxnStatusChanged;
                //changing connection status
                ConnectionState = StreamingState.Connecting;
                //Start Connection
                _newsTrade.Start(null);

				return true;
			}
			catch (Exception ex)
			{
                Logger.Error(MethodInfo.GetCurrentMethod(), "Error Connecting to DorraNo", ex);

                return false;
			}
		}

	    public bool Disconnect()
		{
            // Acts only while Connected or Connecting and always returns true. It sets the state
            // before stopping the client but raises no observer notification itself; notifications
            // come from OnCxnStatusChanged, which calls this method for a finalized connection.
            if (ConnectionState == StreamingState.Connected || ConnectionState == StreamingState.Connecting)
            {
                //raising connection status.					
                ConnectionState = StreamingState.Disconnected;

                _newsTrade.CxnStatusChanged -= OnCxnStatusChanged;

                _newsTrade.Stop();

                _newsTrade = null;
                _connectionInfo = null;
                _providers = null;
                // Limit and providers return to their unconnected values, so GetSearchString and
                // GetProviders behave as they did before Connect.
                _filterSizeLimit = 0;
            }
			return true;
		}
		
		public bool IsConnected{ get { return (ConnectionState == StreamingState.Connected);  }}
		
		public void RequestTopicCodes(string type)
		{
			// The type is passed both as the code list to fetch and as the user token;
			// OnLookupCompleted uses the token to pick the _serviceTopicCode entry to refill. When
			// not connected nothing is requested.
			if(IsConnected)
			{
				ICodeListLookup lookup = null;
				
				lookup = this._newsTrade.CreateCodeListLookupObject();
				lookup.LookupCompleted+=OnLookupCompleted;
				lookup.LookupAsync(type,type);
			}
		}

        public void RequestNewsStory(string storyID, Request<NewsStoryRequest, ResponseWrapper<NewsStory>> request)
        {
            // The caller's request travels in the story's Tag and the story itself is the async
            // user state; OnStoryCompleted reads the request back from the Tag to complete it.
            // When not connected nothing is sent and the request is not completed.
            if(IsConnected)
            {
                IStory story = this._newsTrade.CreateStoryObject();
                story.ResourceID = storyID;
                story.Tag = request;
                story.StoryCompleted+=OnStoryCompleted;
                story.ReadStoryAsync(storyID, story);

                Logger.Debug(MethodInfo.GetCurrentMethod(), string.Format("Story Requested : {0}",storyID));
            }
        }

        public bool SubscribeNewsRequest(NewsRequest newsrequest)
		{
			// While connected, the request is queued under _thisRequestLock and the worker is
			// woken; the lock keeps it from landing between the worker's drain and its event
			// reset. Offline requests go to _pendingQueue and are replayed by OnCxnStatusChanged
			// after the next successful connection. Returns false only when queueing on the
			// connected path throws.
			if(IsConnected)
			{
			    try 
			    {
			        lock (_thisRequestLock)
			        {
                        _requestQueue.Enqueue(new ComparablePriority(newsrequest.PriorityType), newsrequest);
			        }
			        _requestRunnerEvent.Set();

                    Logger.Debug(MethodInfo.GetCurrentMethod(), "News Request Queued in Request Queue");

                    return true;
			    } 
				catch (Exception ex)
				{
                    Logger.Error(MethodInfo.GetCurrentMethod(), "Error Adding News Request to Request Queue", ex);

                    return false;
				}
			}
			else
			{
                try
                {
                    _pendingQueue.Enqueue(new ComparablePriority(newsrequest.PriorityType), newsrequest);

                    Logger.Debug(MethodInfo.GetCurrentMethod(), "Not connected. Request sent to Pending Queue!");
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.Error(MethodInfo.GetCurrentMethod(), "Failed to send Request to Pending Queue!", ex);
                    return true;
                }
			}
		}

        public void UnSubscribeNewsRequest(NewsRequest newsrequest)
        {
            // Passes true so that a key with no reachable profile is remembered and unsubscribed
            // after the next connection.
            UnSubscribeNewsRequest(newsrequest.SearchKey, true);
        }
 
        /// <summary>
        /// Unsubscribes only when connected and a streaming profile with this UID exists; then the
        /// pending flag is cleared so the key is not recorded. Otherwise, including when not
        /// connected or when an exception is logged, the finally block records the key if the flag
        /// was true. A key tracked only as a historic search, with no profile, is not touched here.
        /// Example: while disconnected, ("K", true) adds "K"; on reconnect OnCxnStatusChanged drops
        /// pending "K" requests and calls this again with false.
        /// </summary>
        public void UnSubscribeNewsRequest(string SearchKey, bool addToPendingUnsubscriptionRequests = false)
		{
			if(string.IsNullOrWhiteSpace(SearchKey))
			{
			    Logger.Error(MethodInfo.GetCurrentMethod(), "Error UnSubscribing. Search key empty");
			    return;
			}
            try
			{
				if(IsConnected)
				{
					var streamingmgr= this._newsTrade.StreamingMgr;
					
					IStreaming streamingObject;
					
                    if (streamingmgr != null && TryGetProfile(SearchKey, out streamingObject))
				    {
                        DoUnsubscribe(SearchKey, streamingObject);
                        addToPendingUnsubscriptionRequests = false;
				        Logger.Debug(MethodInfo.GetCurrentMethod(),
				                     string.Format(
				                         "Total subscriptions {0} (Pending queue {1} + request queue {2}) - {3}/{4} slots used",
				                         (_pendingQueue.Count + _requestQueue.Count), _pendingQueue.Count,
				                         _requestQueue.Count,
				                         _newsTrade == null || _newsTrade.StreamingMgr == null
				                             ? 0
				                             : _newsTrade.StreamingMgr.SlotInUse,
				                         _newsTrade == null || _newsTrade.StreamingMgr == null
				                             ? 0
				                             : _newsTrade.StreamingMgr.SlotAllowed));
				    }

				}
			}
			catch(Exception ex)
			{
				Logger.Error(MethodInfo.GetCurrentMethod(),"Error UnSubscribing the NewsRequest", ex);
			}
            finally
            {
                if (addToPendingUnsubscriptionRequests)
                {
                    PendingUnsubscriptionRequests.Add(SearchKey);
                    Logger.Debug(MethodInfo.GetCurrentMethod(),
                                 string.Format(
                                     "Added to pending unsubscribe. Total subscriptions {0}(Pending queue {1} + request queue {2})",
                                     (_pendingQueue.Count + _requestQueue.Count), _pendingQueue.Count, _requestQueue.Count));
                }
            }
        }

        /// <summary>
        /// Wire sources captured from the client on connect; null before the first connection and
        /// after a disconnect.
        /// </summary>
        public List<IWireInfo> GetProviders()
        {
            return _providers;
        }

		/// <summary>
		/// Finds the search to page in one of two places: if a profile with this key carries an
		/// ISearch Tag whose own Tag is a NewsRequest, the search comes from the profile; otherwise
		/// it comes from _historicOnlyRequests, with the request taken from the search's Tag. The
		/// headline count change lands on that shared request object, and the request is the page's
		/// user token, so OnHistoricSearchCompleted files the page under its SearchKey. Does
		/// nothing when not connected.
		/// </summary>
		public void NextHistoricalData(string searchKey)
        {
            if (IsConnected)
            {
                try
                {
                    ISearch search = null;

                    NewsRequest newsrequest = GetNewsRequestByKey(searchKey);

                    if (newsrequest == null)
                    {
                        // Search can be for Streaming or Historic
                        if (_historicOnlyRequests.TryGetValue(searchKey, out search))
                        {
                            if (search != null)
                            {
                                //keeping Request object under tag to retrieve when search completes
                                newsrequest = search.Tag as NewsRequest;
                                Logger.Debug(MethodInfo.GetCurrentMethod(), "Historical object from historic only Request");
                            }
                        }
                    }
                    else
                    {
                        IStreaming profileObject;
                        if (TryGetProfile(searchKey, out profileObject))
                        {
                            search = profileObject.Tag as ISearch;
                            Logger.Debug(MethodInfo.GetCurrentMethod(), "Historical object from Streaming profile");
                        }
                    }

                    if (search != null)
                    {
                        if (search.IsNextPageAvailable)
                        {
                            //Resetting MaximumHeadlineCount to 20 for Scrolling
                            newsrequest.MaximumHeadlineCount = 20;
                            //keeping Request object under tag to retrieve when search completes
                            search.StartNextPageAsyn(newsrequest);
                            Logger.Debug(MethodInfo.GetCurrentMethod(), "Next page - " + newsrequest.SearchKey);
                        }
                        else
                        {
                            Logger.Debug(MethodInfo.GetCurrentMethod(), "No further history available");
                        }
                    }
                    else
                    {
                        Logger.Error(MethodInfo.GetCurrentMethod(),
                                     "Search Key Not Available! Cannot Get Next Historical Data");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(MethodInfo.GetCurrentMethod(), "Error Getting Next Historical Data", ex);
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// A NewsStory is built only when the sender is a story and the result has neither an error
        /// nor a cancellation; the ".NaE" marker is removed from the content. The caller's request
        /// from the story Tag is then completed with Success and the story, or with Fail and a null
        /// response. The handler is detached afterwards, since RequestNewsStory creates a fresh
        /// story object for every read.
        /// </summary>
        private void OnStoryCompleted(object sender, StoryCompletedEventArgs e)
        {
            IStory story = sender as IStory;
            NewsStory news = null;
            bool isValid = false;

            if (story == null)
            {
                Logger.Warn(MethodInfo.GetCurrentMethod(),string.Format("No Data Recived for Story {0}", story.ResourceID));
            }
            else if (e.Error)
            {
                Logger.Error(MethodInfo.GetCurrentMethod(),string.Format("{0} OnStoryCompleted - {1}", story.ResourceID, e.ErrMessage));
            }
            else if(e.Cancelled)
            {
                Logger.Error(MethodInfo.GetCurrentMethod(),string.Format("{0} OnStoryCompleted - Request cancelled !", story.ResourceID));
            }
            else
            {
                news = new NewsStory();
                news.StoryID = story.ResourceID;
                if (!string.IsNullOrEmpty(e.Content))
                {
                    news.StoryContext = e.Content.Replace(".NaE",string.Empty);
                }
                isValid = true;
            }

            if (story != null)
            {
                Request<NewsStoryRequest, ResponseWrapper<NewsStory>> storyNews = story.Tag as Request<NewsStoryRequest, ResponseWrapper<NewsStory>>;
                if (storyNews != null)
                {
                    storyNews.InvokeComplete(new ResponseWrapper<NewsStory>(null) { Status = isValid ? ResponseStatusCode.Success : ResponseStatusCode.Fail, Response = news });
                }
            }
            story.StoryCompleted-=OnStoryCompleted;
        }
        /// <summary>
        /// The lock covers only posting the refill and detaching the handler; the refill itself
        /// runs later on the UI thread, where it clears the cached collection for the token key and
        /// rebuilds it through ConvertTopicCodes. lockTaken makes the finally release the monitor
        /// only if it was acquired.
        /// </summary>
        private void OnLookupCompleted(object sender, CodeListEventArgs e)
		{
		    ICodeListLookup lookup;
            bool lockTaken = false;
		    UISync.SimpleSendOrPostDelegate method = null;
            try
			{
                Monitor.Enter(thisLookUpLock, ref lockTaken);

			    lookup = sender as ICodeListLookup;
				
                if (method == null)
                {
                    method = delegate
                                 {
                                     this._serviceTopicCode[e.UserToken.ToString()].Clear();
                                     ConvertTopicCodes(e.CodeList, this._serviceTopicCode[e.UserToken.ToString()]);
                                 };
                }

			    UISync.Post(method);

			    lookup.LookupCompleted-=OnLookupCompleted;
			}
			finally
			{
				if (lockTaken)
                {
                    Monitor.Exit(thisLookUpLock);
                }
			}
		}
       
        /// <summary>
        /// Builds a two-level tree in input order: a code without a dot becomes a top-level node
        /// and the current parent, and a dotted code becomes a child of the most recent parent,
        /// whatever its prefix. Example: "A", "A.1", "B", "B.1" give A{A.1} and B{B.1}; "A" then
        /// "B.1" puts B.1 under A; a dotted code before any parent is dropped, with a warning when
        /// warnings are enabled. Top-level nodes are appended sorted by Description; children keep
        /// input order.
        /// </summary>
        private void ConvertTopicCodes(IEnumerable<ITopicCode> codes, Collection<NewsTopicCodes> topicCodes)
        {
            Collection<NewsTopicCodes> topLevelCodes = new Collection<NewsTopicCodes>();
		    NewsTopicCodes parentNode = null;

            foreach (var code in codes)
            {
				NewsTopicCodes topicNode = new NewsTopicCodes();
				topicNode.Code = code.Code;
				topicNode.Description = code.Description;
                if (topicNode.Code.Contains("."))
                {
				    if (parentNode != null)
				    {
					    parentNode.HasChildren = true;
					    parentNode.Children = parentNode.Children ?? new ObservableCollection<NewsTopicCodes>(); 
					    parentNode.Children.Add(topicNode);
				    }
                    else if (Logger.IsWarnEnabled)
                    {
                        string warnMessage = string.Format("Convert topic codes - parent missing for {0} - {1}", topicNode.Code, topicNode.Description);
                        Logger.Warn(MethodInfo.GetCurrentMethod(), warnMessage);
                    }
                }
                else
                {
					parentNode = topicNode;
                    topLevelCodes.Add(topicNode);
                }
			}

            foreach (var topicCode in topLevelCodes.OrderBy(tc => tc.Description))
            {
                topicCodes.Add(topicCode);
            }
		}
		
        /// <summary>
        /// Three outcomes: connected, finalized or otherwise disconnected; each ends by logging the
        /// message and notifying observers of the resulting state. On connect it stores connection
        /// details, re-requests cached topic lists, sets SessionModel.NewsServer from the first
        /// topic code or to empty, and reads the filter limit and wire sources before replaying
        /// anything, so replayed requests see the new limit.
        /// </summary>
        private void OnCxnStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
		{

            if (e.Connected)
            {
                _connectionInfo = e.CxnInfo;
                // connected successfully
                ConnectionState = StreamingState.Connected;

                if (_serviceTopicCode != null && _serviceTopicCode.ContainsKey(NewsTopicCode) && _serviceTopicCode[NewsTopicCode] != null)
                {
                    // calling topic code whenever connection is made again
                    RequestTopicCodes(NewsTopicCode);
                }

                if (_serviceTopicCode != null && _serviceTopicCode.ContainsKey(SectorTopicCode) && _serviceTopicCode[SectorTopicCode] != null)
                {
                    // calling topic code whenever connection is made again
                    RequestTopicCodes(SectorTopicCode);
                }

                if (_newsTrade != null && _newsTrade.TopicCodes != null && _newsTrade.TopicCodes.Count > 0)
                    SessionModel.NewsServer = _newsTrade.TopicCodes[0].Code;
                else
                    SessionModel.NewsServer = string.Empty;

                _filterSizeLimit = _newsTrade.ServerInfo.FilterStringLengthLimit;
                _providers = _newsTrade.WireSources;
                Logger.Info(MethodInfo.GetCurrentMethod(), "Connected : " + _streamingHost);

                // pending requests registered
                while (_pendingQueue.Count > 0)
                {
                    // Each pending request is replayed through SubscribeNewsRequest, which, now
                    // connected, moves it to the request queue; a request whose key was
                    // unsubscribed while offline is discarded instead and its headline cache entry
                    // removed.
                    var item = _pendingQueue.DequeueBase();
                    if (PendingUnsubscriptionRequests.All(k => k != item.Data.SearchKey))
                    {
                        SubscribeNewsRequest(item.Data);
                    }
                    else if (_serviceHeadLine != null && _serviceHeadLine.ContainsKey(item.Data.SearchKey))
                    {
                        _serviceHeadLine.Remove(item.Data.SearchKey);
                    }
                }
                if (PendingUnsubscriptionRequests.Count > 0)
                {
                    // UnSubscribeNewsRequest is called with the default false here: passing true
                    // could add keys to the list while ForEach walks it, which List.ForEach
                    // rejects with an exception. The list is cleared afterwards.
                    PendingUnsubscriptionRequests.ForEach(key => UnSubscribeNewsRequest(key));
                    PendingUnsubscriptionRequests.Clear();
                }
            }
            else if (e.Finalized)
            {
                // Disconnect moves a Connected or Connecting state to Disconnected and releases
                // the client, so the notification below reports Disconnected.
                Disconnect();
                _filterSizeLimit = 0;
                _providers = null;
            }
            else
            {
                // not connected.
                ConnectionState = StreamingState.Disconnected;
                SessionModel.NewsServer = string.Empty;
            }

            Logger.Debug(MethodInfo.GetCurrentMethod(), "ConnectionStatusChanged message : " + e.Message);
            
            NotifyConnectionStatusChange(ConnectionState);
		}

        /// <summary>
        /// Only Connected and Disconnected reach observers; Connecting and any other state are
        /// logged and nothing more.
        /// </summary>
        private void NotifyConnectionStatusChange(StreamingState newState)
        {
            Logger.Info(MethodInfo.GetCurrentMethod(), "News: new status = " + newState);
                        
            switch (newState)
            {
                case StreamingState.Connected:
                    _connectionStateSubject.State = Tellevex.Kali.Common.Abstractions.ConnectionState.Connected;
                    MessagingService<ConnectionStateSubject>.Instance.NotifyObservers(_connectionStateSubject);
                    break;
                case StreamingState.Disconnected:
                     _connectionStateSubject.State = Tellevex.Kali.Common.Abstractions.ConnectionState.Disconnected;
                     MessagingService<ConnectionStateSubject>.Instance.NotifyObservers(_connectionStateSubject);
                    break;
                default:
                    break;
            }
        }        
		
		/// <summary>
        /// Thread Works requests which comes from UI 
        /// </summary>
		private void WorkThreadRequestQueue()
		{
            bool lockTaken;
			try
			{
				while (!_finalized)//till app stops
				{
					// Blocks until SubscribeNewsRequest or FinalizeService sets the event; the
					// flag is checked again after waking because FinalizeService wakes the thread
					// only to stop it.
					_requestRunnerEvent.WaitOne();
					
					if (_finalized)
						break;

                    lockTaken = false;
					try
					{
                        // The whole queue is drained while holding _thisRequestLock, and the event
                        // is reset before the lock is released; a producer enqueues under the same
                        // lock and sets the event afterwards, so no request is left waiting with
                        // the event reset. Each request is subscribed synchronously on this
                        // thread.
                        Monitor.Enter(_thisRequestLock, ref lockTaken);

                        try
						{
							//till request queue empty
							while (_requestQueue.Count > 0)
								DoSubscribeNewsRequest(_requestQueue.Dequeue());
						}
						finally
						{
							if (!_finalized)
								_requestRunnerEvent.Reset();
						}
					}
					finally
					{
                        if(lockTaken)
                            Monitor.Exit(_thisRequestLock);
					}
				}
			}
			catch (ObjectDisposedException ex)
			{
				 // Ends the thread when the event has been disposed by FinalizeService while the
				 // loop still uses it.
				 Logger.Error(MethodBase.GetCurrentMethod(), ex);
			}
			
		}
		
		/// <summary>
		/// The response queue is filled by service event handlers under a lock on the queue; this
		/// thread drains it after each signal.
		/// </summary>
		private void WorkThreadHeadLineResponseQueue()
		{
			try
			{
				while (!_finalized)//till app stops
				{
					_headLineResponseEvent.WaitOne();
					if (_finalized) 
			            break;
					
			        try
					{
						//till request queue empty
						Dictionary<string, UnFormattedNewsHeadLines> headLine;
						// One batch is taken per lock acquisition and converted outside the queue
						// lock, so completion handlers can keep enqueueing while conversion runs.
						while ((headLine = DequeueHeadLine()) != null)
							ProcessNewsHeadLine(headLine);
					}
					finally
					{
						// The event is reset after the queue is drained and set again when an item
						// arrived meanwhile, so no item waits for a later signal.
						if (!_finalized)
						{
							_headLineResponseEvent.Reset();
							lock (_responseHeadLineQueue)
							{
								if (_responseHeadLineQueue.Count > 0)
									_headLineResponseEvent.Set();
							}
						}
					}
				}
			}
			catch (ObjectDisposedException ex)
			{
				 Logger.Error(MethodBase.GetCurrentMethod(), ex);
			}
		}
		
		/// <summary>
		/// Returns null when the queue is empty, which ends the drain loop.
		/// </summary>
		private Dictionary<string, UnFormattedNewsHeadLines> DequeueHeadLine()
		{
			lock (_responseHeadLineQueue)
			{
				return _responseHeadLineQueue.Count > 0 ? _responseHeadLineQueue.Dequeue() : null;
			}
		}
		
		/// <summary>
		/// Converts each raw headline of keys still present in _serviceHeadLine on this worker
		/// thread, then posts each insertion to the UI thread, so the cached collections change
		/// only there. Headlines for unknown keys or batches without headlines are skipped, and
		/// exceptions during conversion are logged rather than stopping the worker. One
		/// NewsAlertSubject serves the whole batch, its State replaced before each notification.
		/// </summary>
		private void ProcessNewsHeadLine(Dictionary<string, UnFormattedNewsHeadLines> headLineBatch)
		{
			bool lockTaken = false;
            try
			{
				Monitor.Enter(thisProcessHeadLineLock, ref lockTaken);
				
                if(headLineBatch != null)
                {
                    NewsAlertSubject newsAlertSubject = new NewsAlertSubject();
                    for (int index = 0; index < headLineBatch.Count; index++)
                    {
                        ObservableCollection<NewsHeadLine> headlines;
                        if (_serviceHeadLine.TryGetValue(headLineBatch.ElementAt(index).Key, out headlines))
                        {
                            UnFormattedNewsHeadLines unformattedHeadlines = headLineBatch.ElementAt(index).Value;

                            if (unformattedHeadlines != null && unformattedHeadlines.HeadLines != null)
                            {
                                foreach (var headline in unformattedHeadlines.HeadLines)
                                {
                                    NewsHeadLine newHeadLine = new NewsHeadLine(headline.ResourceID, headline.HeadlineText);
                                    newHeadLine.IsUpdate = headline.IsUpdate;
                                    newHeadLine.Provider = headline.WireDescription;
                                    newHeadLine.ProviderID = headline.ProvideName;
                                    newHeadLine.StoryDate = headline.PublishedDateTime;
                                    newHeadLine.SymbolList = GetValidSymbols(headline.TickerSymbols, unformattedHeadlines.RequestedSymbols);
                                    newHeadLine.Synopsis = headline.Synopsis;
                                    newHeadLine.SearchKey = headLineBatch.ElementAt(index).Key;//To Identify Headline belongs to which Request
                                    // IsStoryRead is decided once, when the batch is converted;
                                    // later changes to the read list do not update headlines
                                    // already inserted.
                                    newHeadLine.IsStoryRead = _storyReadList.Contains(headline.ResourceID);

                                    UISync.Post(delegate
                                                    {
                                                        //Find the Index Position and Insert
                                                        if (!headlines.Any(h => h.StoryId.Equals(newHeadLine.StoryId)))
                                                        {
                                                            // Counts leading entries whose StoryDate is not
                                                            // earlier than the new headline's, so the collection
                                                            // stays newest first and equal dates go after
                                                            // existing ones; duplicates by story ID were already
                                                            // skipped above. Example: dates 10:05, 10:00, 9:50
                                                            // and a new 10:00 give index 2.
                                                            int insertIndex = 0;
                                                            foreach(var hdline in headlines)
                                                            {
                                                                if(hdline.StoryDate < newHeadLine.StoryDate)
                                                                  break;

                                                                insertIndex++;
                                                            }

                                                            // Historic and paging batches never alert, since
                                                            // IsStreamingData is set only by
                                                            // OnStreamingSearchStreamingReady; the scan below
                                                            // runs before the insert, so the new story cannot
                                                            // match its own entry.
                                                            if (unformattedHeadlines.IsStreamingData)
                                                            {
                                                                string storyId = string.Empty;

                                                                //check whether this HeadLine belongs to Another Request
                                                                //If it is then dont show Alert
                                                                foreach (var key in _serviceHeadLine.Keys)
                                                                {
                                                                    ObservableCollection<NewsHeadLine> hdlines = _serviceHeadLine[key];
                                                                    storyId = hdlines.Where(objNewsHeadline => objNewsHeadline.StoryId.Equals(newHeadLine.StoryId)).Select(objNewsHeadline => objNewsHeadline.StoryId).FirstOrDefault();
                                                                    if (!string.IsNullOrEmpty(storyId))
                                                                        break;
                                                                }
                                                                
                                                                if (string.IsNullOrEmpty(storyId))
                                                                {
                                                                    //Alert Observers about new HeadLine Recieved
                                                                    newsAlertSubject.State = newHeadLine;
                                                                    MessagingService<NewsAlertSubject>.Instance.NotifyObservers(newsAlertSubject);
                                                                }
                                                            }
                                                            headlines.Insert(insertIndex, newHeadLine);
                                                        }
                                                    });
                                }
                            }
                        }
                    }
                }
			}
            catch (Exception ex)
            {
                Logger.Error(MethodInfo.GetCurrentMethod(), "Error Processing HeadLine", ex);
            }
            finally
            {
				if (lockTaken)
					Monitor.Exit(thisProcessHeadLineLock);
			}
		}

        /// <summary>
        /// Normalizes the tickers by removing ".NaE", turning ";" into "," and "^" back into the
        /// "." that TranslateToTwoPartSubject replaced, then keeps each distinct requested symbol
        /// that equals a ticker exactly, in request order and comma-joined; no match or no tickers
        /// gives null. Example: tickers "BRK^B;IBM" with requested IBM, BRK.B, IBM give
        /// "IBM,BRK.B".
        /// </summary>
        private string GetValidSymbols(string tickersymbols, List<string> requestedsymbols)
        {
            StringBuilder sbSymbols = new StringBuilder();

            if (!string.IsNullOrEmpty(tickersymbols))
            {
                tickersymbols = tickersymbols.Replace(".NaE", string.Empty);
                tickersymbols = tickersymbols.Replace(";", ",");
                tickersymbols = tickersymbols.Replace("^", ".");
            }

            string[] symbols = string.IsNullOrEmpty(tickersymbols) ? null : tickersymbols.Split(',');

            if (requestedsymbols != null && !string.IsNullOrEmpty(tickersymbols))
            {
                foreach (string symbol in requestedsymbols.Distinct())
                {
					//in case if requested page(Lets say watchlist) have multiple request for the same symbol. 
					// for eg DJIA story and DJIA comp have DJIA twice

					if (symbols != null && symbols.Contains(symbol))
                    {
                        if (sbSymbols.Length > 0)
                            sbSymbols.Append(",");

                        sbSymbols.Append(symbol);

                    }
                }
            }

            if (sbSymbols.Length > 0)
            {
                return sbSymbols.ToString().TrimEnd();
            }

            return null;
        }

        /// <summary>
        /// StreamingAndHistoric runs the historic search first, which, when its start succeeds,
        /// puts the search object in _historicOnlyRequests before SubscribeStreaming looks there
        /// for one to attach as the profile Tag. Other SubscribeType values are ignored, and
        /// exceptions are logged at debug level.
        /// </summary>
        private void DoSubscribeNewsRequest(NewsRequest newsRequest)
		{
            try
            {
                if (newsRequest.SubscribeType == SubscribeType.StreamingAndHistoric)
                {
                    SubscribeHistoric(newsRequest);
                    SubscribeStreaming(newsRequest);
                }
                else if (newsRequest.SubscribeType == SubscribeType.Streaming)
                {
                    SubscribeStreaming(newsRequest);
                }
                else if (newsRequest.SubscribeType == SubscribeType.Historic)
                {
                    SubscribeHistoric(newsRequest);
                }
            }
            catch (Exception ex)
            {
				Logger.Debug(MethodInfo.GetCurrentMethod(),"Error Subscribing News Request", ex);
            }
		}

        private void SubscribeHistoric(NewsRequest newsRequest)
		{
			/*
			 Historical news can be subscribed as streaming and Historic. 
			 If the subscription is for Streaming and Historic type, then DorraNo internally handles both the scenario with interleaved requests
			 If the Subscription is a specific Search i.e., Historic then System should handle interleaved requests. 
            */
            try
            {
                // Stops early, with a logged error, when there is no client, no streaming manager,
                // no search object or no valid search string; in those cases nothing is tracked
                // and no headlines arrive for the request.
                lock (thisHistoricLock)
                {
                    string searchString = null;

                    if (_newsTrade == null)
                    {
                        Logger.Error(MethodInfo.GetCurrentMethod(), "News Trade object null !!");
                        return;
                    }

                    var manager = _newsTrade.StreamingMgr;

                    if (manager == null)
                    {
                        Logger.Error(MethodInfo.GetCurrentMethod(), "Streaming Manager null !!");
                        return;
                    }

                    if (newsRequest.SubscribeType == SubscribeType.StreamingAndHistoric || newsRequest.SubscribeType == SubscribeType.Historic)
                    {
                        ISearch histSearchObject = null;
                        IMultiSymbolSearch multiSymbolSearchObject = null;
                        IStreaming streamingObject = null;

                        // For a single-symbol request whose key already has a profile, the search
                        // stored in that profile's Tag is reused; a multi-symbol request gets a
                        // newly created search below.
                        if (IsUIDInUse(newsRequest.SearchKey) && TryGetProfile(newsRequest.SearchKey, out streamingObject))
                        {
                            if (!newsRequest.IsMultiSymbol)
                            {
                                histSearchObject = streamingObject.Tag as ISearch;
                            }
                            else
                            {
                                multiSymbolSearchObject = streamingObject.Tag as IMultiSymbolSearch;
                            }
                        }

                        if (!newsRequest.IsMultiSymbol && histSearchObject == null)
                        {
                            histSearchObject = this._newsTrade.CreateSearchObject();
                        }
                        else
                        {
                            multiSymbolSearchObject = this._newsTrade.CreateMultiSymbolSearchObject();
                        }
                        //Creating either Histsearch or MultiSearchObject
                        //We can use both under the same name as the search Key/UID is unique always

                        if (!newsRequest.IsMultiSymbol && histSearchObject == null)
                        {
                            Logger.Error(MethodInfo.GetCurrentMethod(), "Cannot create historical search !!");
                            return;
                        }

                        if (newsRequest.IsMultiSymbol && multiSymbolSearchObject == null)
                        {
                            Logger.Error(MethodInfo.GetCurrentMethod(), "Cannot create multi symbol historical search !!");
                            return;
                        }

                        searchString = GetSearchString(newsRequest);

                        if (searchString == null)
                        {
                            Logger.Error(MethodInfo.GetCurrentMethod(), "Invalid Search String");
                            return;
                        }

                        if (!newsRequest.IsMultiSymbol)
                        {
                            histSearchObject.Name = newsRequest.SearchKey;
                            histSearchObject.FilterString = searchString;
                        }
                        else
                        {
                            multiSymbolSearchObject.Name = newsRequest.SearchKey;
                            multiSymbolSearchObject.FilterString = searchString;
                        }

                        // Default converts the configured count, UserDefined uses the request's
                        // MaximumHeadlineCount and Single asks for one headline; any other source
                        // leaves the search's own limit in place.
                        switch (newsRequest.NewsHeadLineCountSource)
                        {
                            case HeadLineCountSource.Default:
                                if (!newsRequest.IsMultiSymbol)
                                {
                                    histSearchObject.HeadlineLimit = Convert.ToUInt32(this._defaultHeadLineCount);
                                }
                                else
                                {
                                    multiSymbolSearchObject.HeadlineLimit = Convert.ToUInt32(this._defaultHeadLineCount);
                                }
                                break;
                            case HeadLineCountSource.UserDefined:
                                if (!newsRequest.IsMultiSymbol)
                                {
                                    histSearchObject.HeadlineLimit = newsRequest.MaximumHeadlineCount;
                                }
                                else
                                {
                                    multiSymbolSearchObject.HeadlineLimit = newsRequest.MaximumHeadlineCount;
                                }
                                break;
                            case HeadLineCountSource.Single:
                                if (!newsRequest.IsMultiSymbol)
                                {
                                    histSearchObject.HeadlineLimit = 1;
                                }
                                else
                                {
                                    multiSymbolSearchObject.HeadlineLimit = 1;
                                }
                                break;
                        }
                        //Lets Handle the case when there are no providers then string.Empty should be passed
                        if (string.IsNullOrEmpty(newsRequest.Providers))
                        {
                            Logger.Debug(searchString);
                            if (!newsRequest.IsMultiSymbol)
                            {
                                histSearchObject.ExcludeWires(string.Empty);
                            }
                            else
                            {
                                multiSymbolSearchObject.ExcludeWires(string.Empty);
                            }
                        }
                        else
                        {
                            // Commas are removed before the list is passed on, so "A,B" is sent as
                            // "AB"; the streaming path does the same.
                            string providers = newsRequest.Providers;
                            providers = providers.Replace(",", string.Empty);
                            Logger.Debug(string.Format(CultureInfo.InvariantCulture,
                                                       "Historical: {0} , Providers {1}", searchString, providers));
                            if (!newsRequest.IsMultiSymbol)
                            {
                                histSearchObject.IncludeWires(providers);
                            }
                            else
                            {
                                multiSymbolSearchObject.IncludeWires(providers);
                            }
                        }
                        if (!newsRequest.IsMultiSymbol)
                        {
                            histSearchObject.ShowChainHeadOnly = false;
                            histSearchObject.SuppressHLineOnly = false;
                            histSearchObject.SuppressTempStories = false;
                            histSearchObject.MetaDataType = MetaDataType.FULL_METADATA;
                            // DateRangeType.All searches all history; any other range type passes
                            // the request's FromDate and ToDate.
                            if (newsRequest.DateRange.RangeType == DateRange.DateRangeType.All)
                            {
                                histSearchObject.ResetToAllHistory();
                            }
                            else
                            {
                                histSearchObject.Range(newsRequest.DateRange.FromDate, newsRequest.DateRange.ToDate);
                            }
                            // The request is stored in the Tag and also passed as the user token,
                            // so OnHistoricSearchCompleted can key the results by SearchKey; the
                            // search is tracked only when StartSearchAsync reports success.
                            histSearchObject.Tag = newsRequest;
                            histSearchObject.SearchCompleted += OnHistoricSearchCompleted;
                            if (!histSearchObject.StartSearchAsync(newsRequest))
                            {
                                Logger.Error("Historic Search StartSearchAsync Failed!!!");
                            }
                            else
                            {
                                //keeping details also in other collection for final cleanup
                                TrackHistoricRequests(histSearchObject.Name, histSearchObject);
                            }
                        }
                        else
                        {
                            // Unlike the single-symbol path, no date range or suppression flags
                            // are applied; the request is again both Tag and user token, and
                            // tracking again depends on a successful start.
                            multiSymbolSearchObject.MetaDataType = MetaDataType.FULL_METADATA;
                            multiSymbolSearchObject.DaysBack = 0;
                            multiSymbolSearchObject.Tag = newsRequest;
                            multiSymbolSearchObject.Completed += OnMultiSymbolHistoricSearchCompleted;
                            if (!multiSymbolSearchObject.StartSearchAsync(newsRequest)) //Issue Request for Multi Symbol Search
                            {
                                Logger.Error("MultiSymbol Historic Search StartSearchAsync Failed!!!");
                            }
                            else
                            {
                                //keeping details also in other collection for final cleanup
                                TrackHistoricRequests(multiSymbolSearchObject.Name, multiSymbolSearchObject);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
				Logger.Error(MethodInfo.GetCurrentMethod(),"Error in Headline Request", ex);
            }
		}

        /// <summary>
        /// Adds or replaces, so the dictionary holds the latest search per key.
        /// </summary>
        private void TrackHistoricRequests(string searchkey, ISearch search)
        {
            if (_historicOnlyRequests.ContainsKey(searchkey))
            {
                _historicOnlyRequests[searchkey] = search;
            }
            else
            {
                _historicOnlyRequests.Add(searchkey, search);
            }
        }

        private void TrackHistoricRequests(string searchkey, IMultiSymbolSearch search)
        {
            if (_historicMultiSymbolOnlyRequests.ContainsKey(searchkey))
            {
                _historicMultiSymbolOnlyRequests[searchkey] = search;
            }
            else
            {
                _historicMultiSymbolOnlyRequests.Add(searchkey, search);
            }
        }

        private void SubscribeStreaming(NewsRequest newsRequest)
		{
            try
            {
                lock (thisStreamingLock)
                {
                    string searchString = null;
					bool isReqUIdActive = false;
					bool isHistoricRequest = false;

                    if (_newsTrade == null)
                    {
                        Logger.Error(MethodInfo.GetCurrentMethod(), "News Trade object null !!");
                        return;
                    }

                    var manager = _newsTrade.StreamingMgr;

					//This indicates Acquire is down and null reference exception is thrown.
                    if (manager == null)
                    {
                        Logger.Error(MethodInfo.GetCurrentMethod(), "Streaming Manager null !!");
                        return;
                    }

                    IStreaming streamingObject = null;

                    ISearch histSearchObject = null;

                    if (IsUIDInUse(newsRequest.SearchKey) && TryGetProfile(newsRequest.SearchKey, out streamingObject))
                    {
						isReqUIdActive = true;
                        histSearchObject = streamingObject.Tag as ISearch;
                    }

                    if (newsRequest.SubscribeType == SubscribeType.StreamingAndHistoric || newsRequest.SubscribeType == SubscribeType.Streaming)
                    {
                        // A range other than All counts as purely historic only when neither its
                        // FromDate nor its ToDate falls on today, and such a request gets no
                        // profile. Example: yesterday to today streams, while three days ago to
                        // yesterday does not.
                        if (newsRequest.DateRange.RangeType != DateRange.DateRangeType.All)
                        {
                            if (newsRequest.DateRange.FromDate.Date != DateTime.Today.Date)
                            {
                                if (newsRequest.DateRange.ToDate.Date != DateTime.Today.Date)
                                {
									isHistoricRequest = true;
                                }
                            }
                        }

                        if (!isHistoricRequest)
                        {
                            // IsSlotAvailable is false when not connected or when the manager
                            // reports no free slot, and the request is then dropped with a log
                            // entry.
                            if (!IsSlotAvailable)
                            {
                                Logger.Error(MethodInfo.GetCurrentMethod(), "Streaming Slot Full");
                                return;
                            }

                            // A new profile is created only for a key not already in use; an
                            // existing one is reconfigured and sent with UpdateAsync below.
                            if (!isReqUIdActive)
                            {
                                lock (thisProfileLock)
                                {
                                    streamingObject = manager.CreateStreamingObject(newsRequest.SearchKey);
                                }
                            }

                            if (streamingObject == null)
                            {
                                Logger.Error(MethodInfo.GetCurrentMethod(), "Cannot Create Streaming Object");
                                return;
                            }

                            searchString = GetSearchString(newsRequest);

                            if (searchString == null)
                            {
                                Logger.Error(MethodInfo.GetCurrentMethod(), "Invalid Search String");
                                return;
                            }

                            // A reused profile is reconfigured from scratch: filter, display
                            // flags, metadata level and wire selection are all set again before
                            // UpdateAsync or SubmitAsync.
                            streamingObject.FilterString = searchString;

                            streamingObject.ShowAll = false;
                            streamingObject.BackFillEnabled = false;
                            streamingObject.HLineTagOnly = false;
                            streamingObject.SuppressTempStories = false;

                            streamingObject.MetaDataType = MetaDataType.FULL_METADATA;

                            if (string.IsNullOrEmpty(newsRequest.Providers))
                            {
                                streamingObject.ExcludeWires(string.Empty);
                            }
                            else
                            {
                                string providers = newsRequest.Providers;
                                providers = providers.Replace(",", string.Empty);
                                streamingObject.IncludeWires(providers);
                            }

                            // Tag choice: the search already on an existing profile stays;
                            // otherwise a tracked historic search for this key is attached, and
                            // only when none exists does the request itself become the Tag. The
                            // streaming and search handlers fall back to profile.Tag as an ISearch
                            // when their user token is null.
                            if (histSearchObject == null)
                            {
                                if (_historicOnlyRequests.TryGetValue(newsRequest.SearchKey,out histSearchObject))
                                {
                                    //Incase Streaming request is interleave with the historic request like tags and IDs, then the 
                                    //old historic request should be attached to the streaming request so that the same can be reused 
                                    // when the connection is lost
                                    streamingObject.Tag = histSearchObject;
                                }
                                else
                                {
                                    streamingObject.Tag = newsRequest;
                                }
                            }
                            else
                            {
                                streamingObject.Tag = histSearchObject;
                            }

                            // Both paths pass the request as user token so
                            // OnStreamingSearchStreamingReady can key headlines by SearchKey; only
                            // the update path listens for UpdateCompleted, which just logs.
                            if (isReqUIdActive)
                            {
                                streamingObject.UpdateCompleted += OnStreamingSearchUpdateCompleted;
                                streamingObject.StreamingReady += OnStreamingSearchStreamingReady;
                                bool isUpdated;
                                lock (thisProfileLock)
                                {
                                    isUpdated = streamingObject.UpdateAsync(newsRequest);
                                    Logger.Debug(MethodInfo.GetCurrentMethod(),
                                                 string.Format("Updated streaming news: key {0} - {1} : Result {2}",
                                                               streamingObject.UID, streamingObject.FilterString, isUpdated));
                                }
                            }
                            else
                            {
                                streamingObject.StreamingReady += OnStreamingSearchStreamingReady;
                                bool isCreated;
                                lock (thisProfileLock)
                                {
                                    isCreated = streamingObject.SubmitAsync(newsRequest);
                                    Logger.Debug(MethodInfo.GetCurrentMethod(),
                                                 string.Format("Created streaming news: key {0} - {1} : Result {2}",
                                                               streamingObject.UID, streamingObject.FilterString, isCreated));
                                }
                            }

                        }

						}

                }
			}
            catch (Exception ex)
            {
                Logger.Error(MethodInfo.GetCurrentMethod(), "Error Subscribing Streaming", ex);
            }
		}

        /// <summary>
        /// The request comes from the user token, set by StartSearchAsync and StartNextPageAsyn, or
        /// else from the Tag of the search stored on the sending profile. Error results, empty
        /// pages and results with no request are dropped. A non-empty page becomes a one-entry
        /// batch that is enqueued under the queue lock before the event is set, so the worker's
        /// reset-and-recheck cannot miss it.
        /// </summary>
        private void OnHistoricSearchCompleted(object sender, SearchCompletedEventArgs e)
        {
            NewsRequest newsRequest = null;

            if (e.UserToken != null)
            {
                newsRequest = e.UserToken as NewsRequest;
            }
            else
            {
                IStreaming profile = sender as IStreaming;
                ISearch search = profile.Tag as ISearch;
                if (search != null) newsRequest = search.Tag as NewsRequest;
            }

            if (newsRequest != null)
            {
                if (!e.Error)
                {
                    try
                    {
                        // The headlines are keyed by the request, whether it came from the
                        // token or through the profile.
                        var req = newsRequest;
                        Dictionary<string, UnFormattedNewsHeadLines> headLineDictionary = new Dictionary<string, UnFormattedNewsHeadLines>();
                        if (e.Headlines != null && e.Headlines.Count > 0)
                        {
                            UnFormattedNewsHeadLines headlines = new UnFormattedNewsHeadLines()
                            {
                                HeadLines = e.Headlines,
                                RequestedSymbols = (req.SymbolList),
                            };
                            headLineDictionary.Add(req.SearchKey, headlines);
                            lock (_responseHeadLineQueue) _responseHeadLineQueue.Enqueue(headLineDictionary);
                            _headLineResponseEvent.Set();
                        }
                    }
                    catch (Exception ex)
                    {
						Logger.Error(MethodInfo.GetCurrentMethod(),"Error Adding HeadLine Response to Queue", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as OnHistoricSearchCompleted for multi-symbol searches; its batches are not
        /// marked as streaming, so they never raise alerts.
        /// </summary>
        private void OnMultiSymbolHistoricSearchCompleted(object sender, MultiSymbolSearchCompletedEventArgs e)
        {
            NewsRequest newsRequest = null;

            if (e.UserToken != null)
            {
                newsRequest = e.UserToken as NewsRequest;
            }
            else
            {
                IStreaming profile = sender as IStreaming;
                IMultiSymbolSearch search = profile.Tag as IMultiSymbolSearch;
                if (search != null)
                    newsRequest = search.Tag as NewsRequest;
            }

            if (newsRequest != null)
            {
                if (!e.Error)
                {
                    try
                    {
                        var req = newsRequest;
                        Dictionary<string, UnFormattedNewsHeadLines> headLineDictionary = new Dictionary<string, UnFormattedNewsHeadLines>();
                        if (e.Headlines != null && e.Headlines.Count > 0)
                        {
                            UnFormattedNewsHeadLines headlines = new UnFormattedNewsHeadLines()
                            {
                                HeadLines = e.Headlines,
                                RequestedSymbols = (req.SymbolList),
                            };
                            headLineDictionary.Add(req.SearchKey, headlines);
                            lock (_responseHeadLineQueue) _responseHeadLineQueue.Enqueue(headLineDictionary);
                            _headLineResponseEvent.Set();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(MethodInfo.GetCurrentMethod(), "Error Adding Multi Symbol HeadLine Response to Queue", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a request only for a profile whose Tag is an ISearch tagged with a NewsRequest;
        /// a profile tagged with the request itself, or no profile, gives null, and
        /// NextHistoricalData then falls back to _historicOnlyRequests.
        /// </summary>
        private NewsRequest GetNewsRequestByKey(string searchKey)
        {
            try
            {
                IStreaming profileObject;

                if (TryGetProfile(searchKey, out profileObject))
                {
                    ISearch search = profileObject.Tag as ISearch;

                    if (search != null)
                    {
                        return search.Tag as NewsRequest;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(MethodInfo.GetCurrentMethod(), "Error Getting Streaming NewsRequest By Key", ex);
            }
            return null;
        }

        /// <summary>
        /// The cache entry is removed first, so batches for this key still in the response queue
        /// find no collection and are skipped. If the profile's Tag is a search, that search is
        /// detached from the profile; otherwise the key's entry is removed from the single- or
        /// multi-symbol tracking dictionary. The search's completion handler is detached, and a
        /// given profile is deleted under thisProfileLock.
        /// </summary>
        private void DoUnsubscribe(string searchKey, IStreaming profileObject)
        {
            ISearch histSearchObject = null;
            IMultiSymbolSearch multiSymbolHistSearchObject = null;
            //Remove from the cache first
            if (_serviceHeadLine.ContainsKey(searchKey)) _serviceHeadLine.Remove(searchKey);
            if (profileObject != null)
            {
                histSearchObject = profileObject.Tag as ISearch;
                profileObject.UpdateCompleted -= OnStreamingSearchUpdateCompleted;
                profileObject.StreamingReady -= OnStreamingSearchStreamingReady;
            }

            if (histSearchObject == null)
            {
                //in certain cases we need to cleanup here still 
                if (_historicOnlyRequests.TryGetValue(searchKey, out histSearchObject))
                {
                    _historicOnlyRequests.Remove(searchKey);
                }
                else if (_historicMultiSymbolOnlyRequests.TryGetValue(searchKey,out multiSymbolHistSearchObject))
                {
                    _historicMultiSymbolOnlyRequests.Remove(searchKey);
                }
            }
            else
            {
                profileObject.Tag = null;
            }

            if (histSearchObject != null)
            {
                histSearchObject.SearchCompleted -= OnHistoricSearchCompleted;
                histSearchObject = null;
            }
            else if(multiSymbolHistSearchObject!=null)
            {
                multiSymbolHistSearchObject.Completed -= OnMultiSymbolHistoricSearchCompleted;
                multiSymbolHistSearchObject = null;
            }

            if (profileObject != null)
            {
                lock (thisProfileLock)
                {
                    bool isDeleted = profileObject.DeleteAsync(null);
                    
                    Logger.Debug(MethodInfo.GetCurrentMethod(), string.Format("Deleting streaming news: key {0} - {1} : Result {2}",
                                                profileObject.UID, profileObject.FilterString, isDeleted));
                }
            }
        }

        /// <summary>
        /// Logs the UID and any error message; nothing else depends on this event.
        /// </summary>
        private void OnStreamingSearchUpdateCompleted(object sender, UpdateCompletedEventArgs e)
        {
            Logger.Debug(MethodInfo.GetCurrentMethod(), string.Format("Update complete: {0}{1}", e.UID, e.Error ? " : " + e.ErrMessage : ""));
        }

        /// <summary>
        /// Works like OnHistoricSearchCompleted but marks batches with IsStreamingData, which lets
        /// ProcessNewsHeadLine raise alerts. Only argument-null, format and not-supported
        /// exceptions are caught here; any other exception propagates to the code raising the
        /// event.
        /// </summary>
        private void OnStreamingSearchStreamingReady(object sender, StreamingEventArgs e)
        {
            Logger.Debug(MethodInfo.GetCurrentMethod(), string.Format("Streaming ready: {0}{1}", e.UID, e.Error ? " : " + e.ErrMessage : ""));

            lock (thisStreamingHeadLineLock)
            {
                NewsRequest newsRequest = null;

                if (e.UserToken != null)
                {
                    newsRequest = e.UserToken as NewsRequest;
                }
                else
                {
                    IStreaming profile = sender as IStreaming;
                    ISearch search = profile.Tag as ISearch;
                    if (search != null)
                        newsRequest = search.Tag as NewsRequest;
                }

                if (newsRequest != null)
                {
                    if (!e.Error)
                    {
                        try
                        {
                            Dictionary<string, UnFormattedNewsHeadLines> headLineDictionary = new Dictionary<string, UnFormattedNewsHeadLines>();
                            if (e.Headlines != null && e.Headlines.Count > 0)
                            {
                                UnFormattedNewsHeadLines headlines = new UnFormattedNewsHeadLines()
                                {
                                    HeadLines = e.Headlines,
                                    RequestedSymbols = (newsRequest.SymbolList),
                                    IsStreamingData = true
                                };
                                headLineDictionary.Add(newsRequest.SearchKey, headlines);
                                lock (_responseHeadLineQueue) _responseHeadLineQueue.Enqueue(headLineDictionary);
                                _headLineResponseEvent.Set();
                            }
                        }
                        catch (ArgumentNullException argNullex)
                        {
                            Logger.Error(MethodInfo.GetCurrentMethod(),"Error Getting Streaming Headline", argNullex);
                        }
                        catch (NotSupportedException notSupportedEx)
                        {
                            Logger.Error(MethodInfo.GetCurrentMethod(),"Error Getting Streaming Headline", notSupportedEx);
                        }
                        catch (FormatException formatEx)
                        {
                            Logger.Error(MethodInfo.GetCurrentMethod(), "Error Getting Streaming Headline", formatEx);
                        }
                    }
                }
            }
        }

        #region SearchString

        /// <summary>
        /// Builds the filter text from the request's band type: symbols come from
        /// TranslateToTwoPartSubject and keywords are joined with spaces. Apart from filter
        /// keywords, multi-symbol requests contribute only the symbol part in the simple and
        /// advanced bands and nothing in the others. Example: an advanced single-symbol request
        /// with symbol IBM, keywords earnings and beat, and NewsTypes X builds "/IBM.NaE earnings
        /// beat +(X)" before the final checks.
        /// </summary>
        private string GetSearchString(NewsRequest newsRequest)
        {
			string searchString = null;
			string symbolSearch;
			string searchKeywordString = string.Empty;
            StringBuilder searchKeyword = new StringBuilder();
            StringBuilder sbSearchString = new StringBuilder();

			symbolSearch = TranslateToTwoPartSubject(newsRequest.SymbolList, newsRequest.IsMultiSymbol);

            // Each keyword is followed by a space and the trailing space is trimmed below, so
            // keywords a and b give "a b".
            if (newsRequest.KeywordList != null)
            {
                newsRequest.KeywordList.ForEach(symbol => searchKeyword.AppendFormat("{0} ", symbol));
            }

            if(searchKeyword.Length > 0)
            {
                searchKeywordString = searchKeyword.ToString().TrimEnd();
            }

            switch (newsRequest.SearchType)
            {
                case NewsBandType.SimpleSearch:
                    if (!string.IsNullOrEmpty(symbolSearch))
                        sbSearchString.AppendFormat(CultureInfo.InvariantCulture, "{0}", symbolSearch);
                    break;
                case NewsBandType.AdvancedSearch:
                    if (!string.IsNullOrEmpty(symbolSearch)) //No NewsStream Symbol ==> search all news/stories for non symbol things (e.g. news tags)
                        sbSearchString.AppendFormat(CultureInfo.InvariantCulture, "{0}", symbolSearch);
                    if (!newsRequest.IsMultiSymbol)
                    {
                        if (!string.IsNullOrEmpty(searchKeywordString))
                        {
                            if (sbSearchString.Length > 0)
                                sbSearchString.Append(" ");
                            sbSearchString.AppendFormat(CultureInfo.InvariantCulture, "{0}", searchKeywordString);
                        }
                        if (!string.IsNullOrEmpty(newsRequest.NewsTypes))
                            sbSearchString.AppendFormat(CultureInfo.InvariantCulture, " +({0})", newsRequest.NewsTypes);
                        if (!string.IsNullOrEmpty(newsRequest.Sectors))
                            sbSearchString.AppendFormat(CultureInfo.InvariantCulture, " +({0})", newsRequest.Sectors);
                        //Sorting wires alone.
                        if (sbSearchString.Length == 0 && !string.IsNullOrEmpty(newsRequest.Providers))
                        {
                            // With no symbol, keyword, type or sector text but a wire list
                            // present, the advanced band sends "*" and leaves the selection to the
                            // wires set by the subscribing method.
                            sbSearchString.Clear();
                            sbSearchString.Append("*");
                        }
                    }
                    break;
                case NewsBandType.QuickSearch:
                    // The quick band uses SearchTypeKeyName verbatim, ignoring symbols and
                    // keywords, and only for single-symbol requests.
                    if (!string.IsNullOrEmpty(newsRequest.SearchTypeKeyName)) //No NewsStream Symbol ==> search all news/stories for non symbol things (e.g. news tags)
                        if (!newsRequest.IsMultiSymbol)
                            sbSearchString.AppendFormat(CultureInfo.InvariantCulture, "{0}", newsRequest.SearchTypeKeyName);
                    break;
                case NewsBandType.WatchList:
                case NewsBandType.Positions:
                case NewsBandType.OpenOrders:
                    if (!string.IsNullOrEmpty(symbolSearch)) //No NewsStream Symbol ==> search all news/stories for non symbol things (e.g. news tags)
                        if (!newsRequest.IsMultiSymbol)
                            sbSearchString.AppendFormat(CultureInfo.InvariantCulture, "{0}", symbolSearch);
                    break;
            }
            // Filter keywords, when filtering is on, are appended as " +(a,b)" for every band,
            // multi-symbol requests included.
            if (newsRequest.IsFilterOn && newsRequest.FilterKeywords != null && newsRequest.FilterKeywords.Length > 0)
            {
                sbSearchString.Append(" +(");
                sbSearchString.Append(String.Join(",", newsRequest.FilterKeywords));
                sbSearchString.Append(")");
            }
            // Final checks in order: empty single-symbol text becomes "*", blank multi-symbol text
            // becomes null, single-symbol text must pass IsValidFilterString, and the built length
            // must not exceed _filterSizeLimit. The length test uses the builder, so a "*"
            // substitution passes it, while any non-empty text fails while the limit is still 0.
            searchString = sbSearchString.ToString();

            //finalise the string and modify if needed. 
            //be handle if string is empty/wildcard etc before then sending to NewStream subscription request
            if (string.IsNullOrEmpty(searchString) && !newsRequest.IsMultiSymbol)
            {
                searchString = "*";// This is a valid search string and means anything return everything that qualifies
            }
            else if (string.IsNullOrWhiteSpace(searchString) && newsRequest.IsMultiSymbol)
            {
                searchString = null;
                Logger.Error(MethodInfo.GetCurrentMethod(), "Multi Symbol Search String invalid!!!");
            }

            if (!_newsTrade.IsValidFilterString(searchString) && !newsRequest.IsMultiSymbol)
            {
                searchString = null;
                Logger.Error(MethodInfo.GetCurrentMethod(), "Streaming search string invalid");
            }
            if (sbSearchString.Length > _filterSizeLimit)
            {
                searchString = null;
                Logger.Error(MethodInfo.GetCurrentMethod(), "Streaming search string too long.");
            }
            return searchString;
        }

        private static bool IsInternationalSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
                return false;
            // Accepts an optional leading "-" or ".", a root of letters, digits or underscores, a
            // colon, then letters or digits, with trailing whitespace allowed; "ABC:XY" matches,
            // while "ABC" and "A.B" do not.
            return System.Text.RegularExpressions.Regex.Match(symbol, "^[-.]?[0-9a-zA-Z_]+:[0-9a-zA-Z]+\\s*$").Success;   // allow for leading dash in case we support NKEY spot prices
        }

        private static bool IsCurrency(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
                return false;
            // Letters followed by "=" and optional trailing whitespace, such as "ABC="; anything
            // else is not treated as a currency.
            return Regex.Match(symbol, "^[a-zA-Z]+=\\s*$").Success;
        }

        private static bool IsIndex(string symbol)
        {
            bool isIndex = false;
            if (!string.IsNullOrEmpty(symbol))
            {
                // A dot followed by letters only, such as ".ABC".
                isIndex = Regex.Match(symbol, "^[.][a-zA-Z]+$").Success;
            }
            return isIndex;
        }
        ///
        /// <summary>
        /// With IntP, we cannot send non-currency symbol names as you can with NewsStream - we need to translate symbols into
        /// a 2-part subject if we want may consistency of results across the canModify entitlements for technical analysis and IxlaNex.
        /// Another consequence of this is that the symbol name and the subject will still be seperated with a space (as with 
        /// NewsStream). This may be a separate filter in NewsStore for 2-part news/stories.
        /// The 2 part subject seems convoluted because it is.
        /// If the requested symbol has a ".NaE" at the end (shouldn't) then just pass it thru and hope the publisher has 
        /// tagged the news with the stock with a market ID (that seems to be the case most of the time).
        /// 
        /// Also, the .NaE can be appended to a symbol that is already converted to a 2 part symbol and there is no problem.
        /// 
        /// All currencies are alalso 2-part subjects and passed thru.
        /// 
        /// For stocks, it is $MarketName/$SymbolRootMarked_$SymbolExtMarker$.NaE 
        /// where $SymbolExtMarker$ is only appended with the symbol is listed on more than 1 markets. The symbol is passed comma delimited. Watch for white 
        /// space. 
        /// 
        /// </summary>
        /// <param name="symbolList"></param>
        /// <param name="isMultiSymbol"></param>
        /// <returns></returns>
        ///
        private string TranslateToTwoPartSubject(List<string> symbolList, bool isMultiSymbol)
        {
            // convert symbols to 2 part symbols if a symbols doesn't allready have an exchwnge appended
            // comma seperated newstre symboils become space seperated IntP symbols
            if (symbolList == null || symbolList.Count == 0)
            {
                // A null or empty list gives an empty string, which GetSearchString treats as
                // having no symbol part.
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();

            // Duplicates are removed in first-seen order, and empty entries are skipped below.
            var symbols = symbolList.Distinct();//Distinct the Symbols Added for each request since multiple providers for the same symbol can come up with the same symbol twice

            foreach (string symbol in symbols)
            {
                if (!string.IsNullOrEmpty(symbol))
                {
                    // Currency symbols go through unchanged for single-symbol requests and are
                    // left out entirely for multi-symbol ones; every other symbol gets a leading
                    // "/". Example: ABC=, BRK.B, XYZ:AB and DEF.NaE for a single-symbol request
                    // give "ABC= /BRK^B.NaE /XYZ:AB /DEF.NaE".
                    if (IsCurrency(symbol) == true)
                    {
                        if (!isMultiSymbol) sb.Append(symbol).Append(" ");
                    }
                    else
                    {
                        sb.Append("/");
                        if (symbol.Contains(".NaE"))
                        {
                            sb.Append(symbol).Append(" ");
                        }
                        else
                        {
                            // Dots become "^" before the suffix is chosen, and GetValidSymbols
                            // turns them back when matching headline tickers; international
                            // symbols get no suffix.
                            sb.Append(symbol.Replace('.', '^'));
                            if (IsInternationalSymbol(symbol))
                            {
                                sb.Append(" ");
                            }
                            else
                            {
                                sb.Append(".NaE ");
                            }
                        }
                    }
                }
            }
            return sb.ToString().TrimEnd();
        }

        #endregion      

        /// <summary>
        /// Looks the key up among the manager's profiles by UID, copying the list under
        /// thisProfileLock before searching it. Returns false, with a null out value, when not
        /// connected, when there is no manager, when no UID matches or when the lookup throws.
        /// </summary>
        private bool TryGetProfile(string searchKey, out IStreaming profile)
        {
            bool hasValue = false;
            profile = null;
            try
            {
                if (IsConnected)
                {
                    var mgr = _newsTrade.StreamingMgr;
                    if (mgr != null)
                    {
                        lock(thisProfileLock)
                        {
                        List<IStreaming> profileCopy = mgr.StreamingObjects.ToList();
                        profile = profileCopy.FirstOrDefault(item => item.UID == searchKey);
                    }
                }
            }                
            }
            catch (Exception ex)
            {
                profile = null;
                Logger.Error(MethodInfo.GetCurrentMethod(),"Streaming search profile failed - ", ex);
            }
            finally
            {
                hasValue = profile != null;
                if (Logger.IsDebugEnabled)
                    Logger.Debug(MethodInfo.GetCurrentMethod(), string.Format("Streaming search profile - {0} - {1}", searchKey, hasValue));
            }
            return hasValue;
        }

        /// <summary>
        /// False when not connected, when there is no manager or when the manager's check throws;
        /// otherwise the manager's answer, read under thisProfileLock.
        /// </summary>
        private bool IsUIDInUse(string searchKey)
        {
            bool hasValue = false;
            try
            {
                if (IsConnected)
                {
                    var mgr = this._newsTrade.StreamingMgr;
                    if (mgr != null)
                    {
                        lock(thisProfileLock)
                        {
                        hasValue = mgr.IsUIDInUse(searchKey);
                    }                        
                } 
            }
            }
            catch (Exception ex)
            {
                hasValue = false;
                Logger.Error(MethodInfo.GetCurrentMethod(),"IsUIDInUse failed - ", ex);
            }
            return hasValue;
        }

        /// <summary>
        /// False unless connected with a streaming manager whose slot check, read under
        /// thisProfileLock, reports a free slot; a thrown exception also gives false.
        /// </summary>
        private bool IsSlotAvailable
        {
            get
            {
                bool hasValue = false;
                try
                {
                    if (IsConnected)
                    {
                        var mgr = _newsTrade.StreamingMgr;
                        if (mgr != null)
                        {
                            lock(thisProfileLock)
                            {
                            hasValue = mgr.IsSlotAvailable;
                        }
                    }
                }
                }
                catch (Exception ex)
                {
                    hasValue = false;
                    Logger.Error(MethodInfo.GetCurrentMethod(),"IsSlotAvailable failed - ", ex);
                }
                return hasValue;
            }
        }
    }
# endregion
}
