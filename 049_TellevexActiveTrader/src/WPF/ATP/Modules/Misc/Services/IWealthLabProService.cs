/*
 * Extends the generic IService contract with two calls: one launches an application, the other
 * disposes the service.
 */
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Misc.BusinessObjects;
namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Misc.Services
{
    public interface IWealthLabProService : IService<object, WealthLabProModel>
    {
        void LaunchApplication();

        void Dispose();

    }
}
