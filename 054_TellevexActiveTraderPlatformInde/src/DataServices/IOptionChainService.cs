namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System.Collections.Generic;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
    using Tellevex.Kali.Common.Abstractions;

    /// <summary>
    /// The option chain's back end (implemented by OptionChainService): spread rows of a strategy,
    /// the expiration dates of a symbol, and the P&amp;L chart with greeks of a row.
    /// </summary>
    public interface IOptionChainService :
        IService<SpreadDataRequest, ResponseWrapper<SpreadData>>,
        IService<string, ResponseWrapper<List<ExpirationData>>>,
        IService<PLChartDataRequest, ResponseWrapper<PLDiagramAndGreeksData>>
    {
    }
}
