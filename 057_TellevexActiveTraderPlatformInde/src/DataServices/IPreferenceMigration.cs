using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    /// <summary>
    /// A preference holder that brings its stored values up to date when the preferences are
    /// loaded. It returns true when it changed anything, so that the preferences are saved again.
    /// </summary>
    public interface IPreferenceMigration
    {
        bool MigratePreferences(Version activeTraderVersion, Version productVersion);
    }
}
