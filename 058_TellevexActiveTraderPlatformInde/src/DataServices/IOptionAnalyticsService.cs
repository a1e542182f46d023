using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The option analytics data service: streamed option statistics and option filters of a
    /// symbol (LiveVol), and the Dalbebex chart, analytics and probability bar requests.
    /// </summary>
    public interface IOptionAnalyticsService :
        IStreamingService<OptionStatisticsRequest, ResponseWrapper<OptionStatisticsContainer>>,
        IStreamingService<FilterRequest, ResponseWrapper<OptionFiltersContainer>>,
        IService<OptionAnalyticsChartRequest, ResponseWrapper<OptionAnalyticsChart>>,
        IService<GetAnalyticsRequest, ResponseWrapper<ObservableCollection<OptionAnalytics>>>,
        IService<OptionAnalyticsProbabilityBarRequest, ResponseWrapper<OptionAnalyticsProbabilityBarData>>
    {
    }
}
