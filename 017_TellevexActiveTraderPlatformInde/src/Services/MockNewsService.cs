/*
 * Answers the news service contract with GUID-filled placeholder data instead of a live feed.
 * Every answer reaches the caller through the request's own InvokeComplete. The topic-code and
 * subscription calls pass back a read-only view first and then fill the collection behind it, so
 * callers see the items arrive as collection changes. Subscribe does that filling later, on a pool
 * thread that hands the work to UISync.Send. Connection, initialization, finalization and
 * unsubscription do no work and report ready or succeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Threading;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MockServices.Services
{
    /// <summary>
    /// Shared creation gives all importers one instance, which works because no method keeps state
    /// between calls.
    /// </summary>
    [Export(typeof(INewsService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MockNewsService :
        INewsService
    {
        public bool IsConnected => true;

        public void FinalizeService()
        {
        }

        public bool Initialize(ConfigurationDictionary properties)
        {
            return true;
        }

        public void Execute(Request<MasterListRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>> request)
        {
            var codes = new ObservableCollection<NewsTopicCodes>();
            // The wrapper is a live view over codes, so items added to codes later show through
            // it.
            var readOnlyCodes = new ReadOnlyObservableCollection<NewsTopicCodes>(codes);
            if (request == null)
            {
                request?.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>());
                return;
            }

            // Completion comes before the loop adds anything, so Response is empty when handed
            // over and gains its ten codes afterwards through change notification.
            request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>
            {
                Response = readOnlyCodes,
                Status = ResponseStatusCode.Success
            });
            // Ten entries, each with a fresh GUID string as both code and description.
            for (int i = 0, j = 10; i < j; i++)
            {
                var code = new NewsTopicCodes
                {
                    Code = Guid.NewGuid().ToString(),
                    Description = Guid.NewGuid().ToString()
                };
                codes.Add(code);
            }
        }

        /// <summary>
        /// Unlike the topic-code call, this builds the whole list before completing, and a null
        /// request returns without any completion.
        /// </summary>
        public void Execute(Request<object, List<NewsWireInfo>> request)
        {
            var results = new List<NewsWireInfo>();
            if (request == null)
            {
                return;
            }

            for (int i = 0, j = 10; i < j; i++)
            {
                var newsWireInfo = new NewsWireInfo()
                {
                    Code = Guid.NewGuid().ToString(),
                    Text = Guid.NewGuid().ToString()
                };
                results.Add(newsWireInfo);
            }
            request.InvokeComplete(results);

        }

        public void Subscribe(Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>> request)
        {
            var headlines = new ObservableCollection<NewsHeadLine>();
            var readOnlyHeadlines = new ReadOnlyObservableCollection<NewsHeadLine>(headlines);
            if (request == null)
            {
                return;
            }
            // As with topic codes, the empty view is completed first and filled afterwards.
            request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>()
            {
                Response = readOnlyHeadlines,
                Status = ResponseStatusCode.Success
            });
            // The symbol list is read here, on the calling thread, and captured for the queued
            // work.
            List<string> symbols = request.RequestParams.SymbolList;
            ThreadPool.QueueUserWorkItem(state =>
            {
                // With no symbols the bound becomes int.MaxValue, so MaximumHeadlineCount alone
                // limits the loop. For example, 3 symbols with a maximum of 5 yield 3 headlines,
                // and no symbols with a maximum of 5 yield 5.
                var symbolCount = symbols != null && symbols.Count > 0 ? symbols.Count : int.MaxValue;
                // The pool thread passes the whole fill loop to UISync.Send, so the additions run
                // there rather than directly on the pool thread.
                UISync.Send(() =>
                {
                    for (var i = 0; i < symbolCount && i < request.RequestParams.MaximumHeadlineCount; i++)
                    {
                        string symbol = null;
                        // General keyword searches always get a null symbol. Other search types
                        // take the symbol at the same index, and once the list runs out the symbol
                        // stays null.
                        if (request.RequestParams.SearchType != NewsBandType.GeneralKeyWord && symbols != null && symbols.Count > i)
                        {
                            symbol = request.RequestParams.SymbolList[i];
                        }
                        var headline = new NewsHeadLine()
                        {
                            Provider = Guid.NewGuid().ToString(),
                            StoryDate = DateTime.Now,
                            SymbolList = symbol,
                            Synopsis = Guid.NewGuid().ToString(),
                            Text = Guid.NewGuid().ToString()
                        };
                        headlines.Add(headline);
                    }
                });
            });

        }

        /// <summary>
        /// Headlines for a search text: the same canned headlines as a one-symbol subscription.
        /// </summary>
        public void Execute(Request<string, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>> request)
        {
            // A single headline whose SymbolList holds the search text itself, built in full
            // before completion.
            var headlines = new ObservableCollection<NewsHeadLine>
            {
                new NewsHeadLine { StoryId = Guid.NewGuid().ToString(), Provider = Guid.NewGuid().ToString(), StoryDate = DateTime.Now, SymbolList = request.RequestParams, Text = Guid.NewGuid().ToString() }
            };
            request.InvokeComplete(new ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>
            {
                Response = new ReadOnlyObservableCollection<NewsHeadLine>(headlines),
                Status = ResponseStatusCode.Success
            });
        }

        /// <summary>
        /// Every story answers with a canned body under the asked story id.
        /// </summary>
        public void Execute(Request<NewsStoryRequest, ResponseWrapper<NewsStory>> request)
        {
            // The requested StoryID is echoed back, and the story body is a fresh GUID string.
            request.InvokeComplete(new ResponseWrapper<NewsStory>
            {
                Response = new NewsStory { StoryID = request.RequestParams.StoryID, StoryContext = Guid.NewGuid().ToString() },
                Status = ResponseStatusCode.Success
            });
        }

        public void Execute(Request<MarkStoryRequest, ResponseWrapper<bool>> request)
        {
            // Marking a story always reports success with true.
            request.InvokeComplete(new ResponseWrapper<bool> { Response = true, Status = ResponseStatusCode.Success });
        }

        /// <summary>
        /// Subscribe keeps no handle, so there is nothing to stop here, and an already queued fill
        /// still runs.
        /// </summary>
        public void Unsubscribe(Request<NewsRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>> request)
        {
        }
    }
}
