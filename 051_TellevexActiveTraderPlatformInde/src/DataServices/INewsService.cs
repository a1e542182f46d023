/*
 * Gathers into one contract every request type the news service answers: topic-code master lists,
 * the news wire list, headline subscriptions, further headline batches by search key, story text
 * and marking a story read, plus initialization and a connection flag.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities;
using Tellevex.Kali.Common.Abstractions;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    public interface INewsService:IInitializeDataService,IService<MasterListRequest, ResponseWrapper<ReadOnlyObservableCollection<NewsTopicCodes>>>, IService<object, List<NewsWireInfo>>, 
        IStreamingService<NewsRequest,ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>>, IService<string,ResponseWrapper<ReadOnlyObservableCollection<NewsHeadLine>>>,
        IService<NewsStoryRequest,ResponseWrapper<NewsStory>>, IService<MarkStoryRequest,ResponseWrapper<bool>>
    {
        bool IsConnected { get; }
    }
}
