/*
 * Tags a version as either the current one or the upgrade one.
 */
namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Enum
{
    public enum VersionType
    {
        Current = 0,
        Upgrade = 1,
    }
}
