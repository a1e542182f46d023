using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.Kali.Common.Abstractions;
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// Support and resistance levels of a symbol for Trade Armor's price slider.
    /// </summary>
    public interface ISupportResistanceService : IService<SupportResistanceRequest, ResponseWrapper<TradeArmorSupportResistance>>
    {
    }
}
