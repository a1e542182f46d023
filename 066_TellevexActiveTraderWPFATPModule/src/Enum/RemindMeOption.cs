/*
 * Reminder choices for an upgrade prompt. The integer values are what get written to the registry
 * under RemindMe.
 */
namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Enum
{
    public enum RemindMeOption
    {
        DOWNLOAD_NOW = 0,
        IN_ONE_DAY = 1,
        IN_ONE_WEEK = 2,
        IN_ONE_MONTH = 3,
        NEVER = 4,
        AT_NEXT_START_UP = 5,
    }
}
