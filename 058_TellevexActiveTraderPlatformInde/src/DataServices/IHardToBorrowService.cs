using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// The locate (hard-to-borrow) lookup of a symbol for an account.
    /// </summary>
    public interface IHardToBorrowService : IService<HardToBorrowRequest, ResponseWrapper<HardToBorrowResponse>>
    {
    }
}
