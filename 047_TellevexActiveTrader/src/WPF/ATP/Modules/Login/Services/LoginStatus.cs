/*
 * Login attempt outcomes: success, bad credentials, locked PIN, or connection failure,
 * certificate-related or not.
 */
namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Services
{
    public enum LoginStatus
    {
        Success,
        InvalidSsnOrPin,
        PinLocked,
        ConnectionFailure,
        ConnectionFailureCert
    }
}
