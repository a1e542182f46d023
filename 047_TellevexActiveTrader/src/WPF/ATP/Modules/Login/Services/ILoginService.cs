using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Services
{
    /// <summary>
    /// Signs a user in with an ID and PIN and answers with the login status.
    /// </summary>
    public interface ILoginService : IService<LoginRequest, LoginStatus>
    {
    }
}
