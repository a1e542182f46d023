/*
 * Stands in for the login service as a single shared exported part, completing each login request
 * through its callback without any network call or credential check.
 */
using System.ComponentModel.Composition;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Services;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MockServices.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ILoginService))]
    public class MockLoginService : ILoginService
    {
        public void Execute(Request<LoginRequest, LoginStatus> request)
        {
            // Every login request completes as Success, whatever credentials the request carries.
            request.InvokeComplete(LoginStatus.Success);
        }
    }
}
