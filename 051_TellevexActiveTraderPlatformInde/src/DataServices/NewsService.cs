/*
 * Serves news data to callers through request objects: provider lists, topic and sector code
 * lists, headline subscriptions, story text and read marks. Initialize builds a DorraNoAdapter
 * over the service's own dictionaries and story-read list, so the adapter and this class share
 * those collection instances. Most calls first hand the caller a read-only live view of a cached
 * collection and then ask the adapter to fetch, so results arrive later as collection changes.
 * Initialize must run before any request that uses the adapter, and FinalizeService drops the
 * adapter and clears the caches. A ReConnect application message reconnects the current adapter.
 */
#define CODE_ANALYSIS
using DorraNo.IxlaNex.NewsAPI.Extension;
using DorraNo.IxlaNex.NewsAPI.Interface;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Services;
using Tellevex.Kali.Common.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    [Export(typeof(INewsService)), PartCreationPolicy(CreationPolicy.Shared)]
    [SuppressMessage("Microsoft.Design", "CA1001:Implement IDisposable on 'NewsServices' because it creates members of the following IDisposable types: 'Timer'")]
    [Export(typeof(IInitializeDataService))]
    public class NewsService : INewsService, IInitializeDataService, IMessagingListener
    {
        ILog _logger;
        IConfiguration _config;
        /// <summary>
        /// Dictionary key and adapter request value for news topic codes; every lookup type other
        /// than NewsTopic uses SectorTopicCode instead.
        /// </summary>
        const string NewsTopicCode = "FI";
        const string SectorTopicCode = "FG";
        private DorraNoAdapter _amAdapter;
        
        /// <summary>
        /// Writable topic-code collections by key, shared with the adapter; _readOnlyTopicCodes
        /// wraps each one under the same key, callers only receive the wrappers, and the two
        /// dictionaries must gain and lose keys together.
        /// </summary>
        private Dictionary<string, ObservableCollection<NewsTopicCodes>> _topicCodes;
        private Dictionary<string, ReadOnlyObservableCollection<NewsTopicCodes>> _readOnlyTopicCodes;
        /// <summary>
        /// Writable headline collections keyed by search key, paired in the same way with
        /// _readOnlyNewsHeadLines.
        /// </summary>
        private Dictionary<string, ObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>> _newsHeadLines;
        private Dictionary<string, ReadOnlyObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>> _readOnlyNewsHeadLines;
        /// <summary>
        /// Story IDs marked read, each held at most once; passed to the adapter in Initialize.
        /// </summary>
        private List<string> _storyReadList;
        
        [ImportingConstructor]
        public NewsService([Import]IConfiguration configuration, [Import]ILog logger)
        {
            _logger = logger;
            _config = configuration;
            _topicCodes = new Dictionary<string, ObservableCollection<NewsTopicCodes>>();
            _readOnlyTopicCodes = new Dictionary<string, ReadOnlyObservableCollection<NewsTopicCodes>>();
            _newsHeadLines = new Dictionary<string, ObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>>();
            _readOnlyNewsHeadLines = new Dictionary<string, ReadOnlyObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>>();
            _storyReadList = new List<string>();

            if (this != null)
            {
                // Runs during construction so the [Import] properties are filled and the ReConnect
                // listener is registered before Initialize reads UserConfigModel.
                this.Subscribe();
            }            
        }

        /// <summary>
        /// Lazy, so the user configuration is only created when Initialize first reads Value.
        /// </summary>
        [Import]
        public Lazy<UserConfigurationModel> UserConfigModel { get; set; }

        #region INewsService Members
        public bool IsConnected
        {
            get
            {
                // False before Initialize and after FinalizeService, when there is no adapter.
                return _amAdapter != null && _amAdapter.IsConnected;
            }
        }

        /// <summary>
        /// Builds the wire list from the adapter's providers, sorted by description text; for
        /// example, descriptions B then A come out as A then B. If the adapter returns null, the
        /// request is never completed.
        /// </summary>
        public void Execute(Request<object, List<NewsWireInfo>> request)
        {
            List<NewsWireInfo> newsWires = new List<NewsWireInfo>();
            List<IWireInfo> providers = _amAdapter.GetProviders();
            if (providers != null)
            {
                foreach (IWireInfo provider in providers)
                {
                    NewsWireInfo newsWire = new NewsWireInfo();
                    newsWire.Code = provider.Code;
                    newsWire.Text = provider.Description;
                    newsWires.Add(newsWire);
                }
                newsWires = new List<NewsWireInfo>(newsWires.OrderBy((newsWireInfo) => newsWireInfo.Text));
                request.InvokeComplete(newsWires);
            }
        }
       
        public void Execute(Request<MasterListRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>> request)
        {
            string lookUpType;
            // NewsTopic maps to NewsTopicCode; SectorTopic and Provider both map to
            // SectorTopicCode.
            if (request.RequestParams.LookUpType == TopicLookUpType.NewsTopic)
            {
                lookUpType = NewsTopicCode;
            }
            else
            {
                lookUpType = SectorTopicCode;
            }

            // Fetch when forced, when the key is missing, or when its stored view is null;
            // otherwise the cached view is returned with ResponseCanceled and nothing is
            // requested.
            if (request.RequestParams.IsForceUpdate || !_readOnlyTopicCodes.ContainsKey(lookUpType) || _readOnlyTopicCodes[lookUpType] == null)
            {
                // Creates the writable collection and its wrapper together, keeping both
                // dictionaries keyed alike.
                if (!_readOnlyTopicCodes.Keys.Contains(lookUpType))
                {
                    _topicCodes.Add(lookUpType, new ObservableCollection<NewsTopicCodes>());
                    _readOnlyTopicCodes.Add(lookUpType, new ReadOnlyObservableCollection<NewsTopicCodes>(_topicCodes[lookUpType]));
                }
                // The caller gets the live read-only view before the fetch starts, so anything
                // later added to the shared collection shows up through that view.
                request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>(null)
                {
                    Status = ResponseStatusCode.SuccessResponse,
                    Response = _readOnlyTopicCodes[lookUpType]
                });
                _amAdapter.RequestTopicCodes(lookUpType);
            }
            else
            {
                request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>(null)
                {
                    Status = ResponseStatusCode.ResponseCanceled,
                    Response = _readOnlyTopicCodes[lookUpType]
                });
            }
        }

        public void Subscribe(Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>>> request)
        {
            // Same cache-or-fetch rule as the topic codes, keyed by SearchKey; a second Subscribe
            // for a cached key without IsForceUpdate sends nothing to the adapter and reports
            // ResponseCanceled.
            if (request.RequestParams.IsForceUpdate || !_newsHeadLines.ContainsKey(request.RequestParams.SearchKey) || _newsHeadLines[request.RequestParams.SearchKey] == null)
            {
               if (!_readOnlyNewsHeadLines.Keys.Contains(request.RequestParams.SearchKey))
                {
                    _newsHeadLines.Add(request.RequestParams.SearchKey, new ObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>());
                    _readOnlyNewsHeadLines.Add(request.RequestParams.SearchKey, new ReadOnlyObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>(_newsHeadLines[request.RequestParams.SearchKey]));
                }
                request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>>(null)
                {
                    Status = ResponseStatusCode.SuccessResponse,
                    Response = _readOnlyNewsHeadLines[request.RequestParams.SearchKey]
                });
                // The adapter receives the whole request and was given _newsHeadLines in
                // Initialize, so anything put into the collection for this key reaches the view
                // already returned.
                _amAdapter.SubscribeNewsRequest(request.RequestParams);
            }
            else
            {
                request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>>(null)
                {
                    Status = ResponseStatusCode.ResponseCanceled,
                    Response = _readOnlyNewsHeadLines[request.RequestParams.SearchKey]
                });
            }
        }

        /// <summary>
        /// Does nothing when there is no adapter, and the cached headlines for the key are kept
        /// either way.
        /// </summary>
        public void Unsubscribe(Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>>> request)
        {
            if (_amAdapter != null)
            {
                _amAdapter.UnSubscribeNewsRequest(request.RequestParams);
            }
        }
       
        /// <summary>
        /// The string is a SearchKey from an earlier Subscribe: a known key returns the same view
        /// and asks for the next historical batch into it, while an unknown key fails with a null
        /// response.
        /// </summary>
        public void Execute(Request<string, ResponseWrapper<ReadOnlyObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>>> request)
        {
            if (_readOnlyNewsHeadLines.ContainsKey(request.RequestParams))
            {
                request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>>(null)
                {
                    Status = ResponseStatusCode.SuccessResponse,
                    Response = _readOnlyNewsHeadLines[request.RequestParams]
                });
                _amAdapter.NextHistoricalData(request.RequestParams);
            }
            else
            {
                request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine>>(null)
                {
                    Status = ResponseStatusCode.Failed,
                    Response = null
                });
            }
        }


        #endregion

        #region IService<NewsStoryRequest,ResponseWrapper<NewsStory>> Members

        public void Execute(Request<NewsStoryRequest, ResponseWrapper<NewsStory>> request)
        {
            // This method does not complete the request itself; it passes the request object on
            // together with the story ID.
            _amAdapter.RequestNewsStory(request.RequestParams.StoryID,request);
        }

        #endregion

        #region IService<MarkStoryRequest,ResponseWrapper<bool>> Members

        /// <summary>
        /// Sets IsStoryRead on every cached headline with a matching story ID across all search
        /// keys, so a story listed under several searches is marked in each.
        /// </summary>
        public void Execute(Request<MarkStoryRequest, ResponseWrapper<bool>> request)
        {
            bool isUpdated = false;
            if (_newsHeadLines != null && _newsHeadLines.Count > 0)
            {
                for (int i = 0; i < _newsHeadLines.Count; i++)
                {
                    var searchHeadLines = _newsHeadLines.ElementAt(i);
                    if (searchHeadLines.Value != null)
                    {
                        foreach (Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects.NewsHeadLine headLine in searchHeadLines.Value)
                        {
                            if (headLine.StoryId.Equals(request.RequestParams.StoryID))
                            {
                                headLine.IsStoryRead = true;
                                isUpdated = true;
                            }
                        }
                    }
                }
            }
            // The ID is recorded once, and only if some cached headline matched; an ID found in no
            // cached search leaves the list unchanged and returns false with ResponseCanceled.
            if (isUpdated)
            {
                if (!_storyReadList.Contains(request.RequestParams.StoryID))
                {
                    _storyReadList.Add(request.RequestParams.StoryID);
                }
            }
            request.InvokeComplete(new ResponseWrapper<bool>(null) { Status = isUpdated ? ResponseStatusCode.SuccessResponse : ResponseStatusCode.ResponseCanceled, Response = isUpdated });

        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Logs and swallows any exception from the disconnect, including the one raised when there
        /// is no adapter.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), "Disconnecting DorraNo");
                _amAdapter.Disconnect();
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// If a reconnect message arrives before Initialize or after FinalizeService, there is no
        /// adapter and nothing is done.
        /// </summary>
        private void Reconnect()
        {
            // Reading the field once keeps the null check and the Connect call on the same
            // adapter, even if FinalizeService clears the field in between.
            var adapter = _amAdapter;
            if (adapter == null)
            {
                return;
            }
            _logger.Debug(MethodBase.GetCurrentMethod(), "Reconnecting DorraNo");
            adapter.Connect();
        }


        #endregion

        #region IInitializeDataServices Members

        /// <summary>
        /// Disconnects only a connected adapter, then finalizes and drops it, so IsConnected turns
        /// false and Reconnect becomes a no-op.
        /// </summary>
        public void FinalizeService()
        {
            try
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), "Disposing news service");
                if (IsConnected)
                {
                    _amAdapter.Disconnect();
                }
                _amAdapter.FinalizeService();
                _amAdapter = null;
                // Clearing removes the dictionary entries only; views already handed to callers
                // keep their items, and a later request builds new collections.
                _topicCodes.Clear();
                _readOnlyTopicCodes.Clear();
                _newsHeadLines.Clear();
                _readOnlyNewsHeadLines.Clear();
                _storyReadList.Clear();
            }
            catch (Exception ex)
            {
                // If an earlier step throws, the remaining clears are skipped and the error is
                // only logged.
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Resets every cache, creates both topic-code entries up front, and builds the adapter
        /// over the service's own collections, connecting only when the adapter initializes. The
        /// return value is true in every path, and failures show only in the log.
        /// </summary>
        public bool Initialize(ConfigurationDictionary properties)
        {
            try
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), "Initializing News Service");
            _topicCodes.Clear();
            _readOnlyTopicCodes.Clear();
            _newsHeadLines.Clear();
            _readOnlyNewsHeadLines.Clear();
            _storyReadList.Clear();

            // The first read of Value creates the user configuration; its news cookies are handed
            // to the adapter.
            string newsCookies = UserConfigModel.Value.NewsCookies;
            // Created before the adapter so it receives the topic-code dictionary with both keys
            // already present, and MasterListRequest lookups find a view without adding one.
            _topicCodes.Add(NewsTopicCode, new ObservableCollection<NewsTopicCodes>());
            _readOnlyTopicCodes.Add(NewsTopicCode, new ReadOnlyObservableCollection<NewsTopicCodes>(_topicCodes[NewsTopicCode]));
            _topicCodes.Add(SectorTopicCode, new ObservableCollection<NewsTopicCodes>());
            _readOnlyTopicCodes.Add(SectorTopicCode, new ReadOnlyObservableCollection<NewsTopicCodes>(_topicCodes[SectorTopicCode]));

            // The adapter gets the same dictionary and list instances as references, which is how
            // its data reaches the callers' views.
            _amAdapter = new DorraNoAdapter(_config, _topicCodes, _newsHeadLines, _storyReadList, newsCookies);
            if (_amAdapter.Initialize())
            {                
                _amAdapter.Connect();
            }
            else
            {
                _logger.Error(MethodBase.GetCurrentMethod(), "Error initializing news adapter");
            }
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
            }
            return true;
        }
        #endregion
        #region IMessagingListener Members

        [Import]
        public SessionModel SessionData { get; set; }
        public void Subscribe()
        {
            // Fills this object's [Import] properties, such as UserConfigModel and SessionData,
            // from the shared container.
            AttributedModelServices.SatisfyImportsOnce(ClassFactory.Container, this);
            // Only ReConnect is handled; every other application state is ignored.
            MessagingService<ApplicationStateSubject>.Instance.Subscribe((subject) =>
            {
                switch (subject)
                {
                    case ApplicationStateSubject.ReConnect:
                        Reconnect();
                        break;
                }
            });
        }
        public void Unsubscribe()
        {          
        }
        #endregion
    }
}
