/*
 * Possible outcomes of an upgrade check, ranging from none available to an error.
 */
namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Enum
{
    public enum UpgradeAction
    {
        UpgradeNotAvailable = 0,
        UpgradeOptional = 1,
        UpgradeRequired = 2,
        UpgradeDisabled = 3,
        UpgradeCheckError = 4,
    }
}
