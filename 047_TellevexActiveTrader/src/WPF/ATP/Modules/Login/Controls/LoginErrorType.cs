/*
 * Kinds of login failure, covering rejected credentials or version, entitlement, connectivity,
 * certificates, locked PINs and environment faults.
 */
namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Controls
{
    public enum LoginErrorType
    {
        INVALID_LOGIN,
        INVALID_VERSION,
        NOT_ENTITLED,
        UNABLE_TO_CONNECT,
        INVALID_CERTIFICATE,
        PIN_LOCKED,
        PIN_LOCKED_NO_SQA,
        OPERATING_SYSTEM,
        CONFIGURATION_ERROR
    }
}
