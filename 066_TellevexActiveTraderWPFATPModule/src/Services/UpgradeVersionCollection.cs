/*
 * Holds the version entries parsed from the upgrade preference and answers upgrade questions about
 * the running program. Entries are filtered by their Type. The first Current entry is the
 * recommended package, and Upgrade entries are matched in list order against the major, minor and
 * build of the entry assembly's product version to pick an action. Each call recomputes its answer
 * from the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.BusinessObjects;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Enum;

using Convert = System.Convert;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Upgrade.Services
{
    public class UpgradeVersionCollection
    {
        private List<UpgradeVersion> _versionList;
        
        public UpgradeVersionCollection(List<UpgradeVersion> lstVersion)
        {
            _versionList = lstVersion;
        }

        /// <summary>
        /// Finds whether it is required to upgrade
        /// </summary>
        public bool IsRequiredUpgrade()
        {
            bool required = false;            
            UpgradeAction upgradeAction = GetUpgradeAction();
            
            if (upgradeAction == UpgradeAction.UpgradeRequired)
            {
                required = true;
            }
            return required;
        }

        /// <summary>
        /// Finds whether it is running the latest version
        /// </summary>
        public bool IsRunningCurrentVersion()
        {
            UpgradeVersion runningVersion = GetRunningVersion();
            UpgradeVersion recommendedVersion = GetNewUpgradeVersion();
            
            // Compares the running version with the first Current entry, using UpgradeVersion's
            // own ordering.
            return runningVersion.EqualOrGreater(recommendedVersion);
        }

        public UpgradeVersion GetNewUpgradeVersion()
        {           
            UpgradeVersion newversion = null;
            var currentVersion = GetUpgradeVersions(VersionType.Current);            
            if (currentVersion != null && currentVersion.Count > 0)
            {
                // Returns null when the list has no Current entry; otherwise returns the first one
                // in list order.
                newversion = currentVersion[0];
            }
            return newversion;
        }
        
        private UpgradeAction GetUpgradeAction()
        {
            List<UpgradeVersion> upgradeVersions = GetUpgradeVersions(VersionType.Upgrade);
            UpgradeVersion runningVersion = GetRunningVersion();
            
            UpgradeAction action = UpgradeAction.UpgradeNotAvailable;

            if (upgradeVersions != null && upgradeVersions.Count > -1)
            {
                // The first entry that matches decides, and later entries are not examined.
                foreach (UpgradeVersion version in upgradeVersions)
                {                    
                    // Major and Minor are compared as text, so 05 and 5 do not match.
                    if (version.Major == runningVersion.Major)
                    {
                        if (version.Minor == runningVersion.Minor || version.Minor == "*")
                        {
                            // A numeric Snap matches running builds up to and including it; a
                            // running 5.2.30 matches an entry 5.*.40 or 5.2.30 but not 5.2.29. The
                            // Snap text must convert to a 16-bit integer.
                            if (version.Snap == "*" || (version.Snap != "*" && Convert.ToInt16(version.Snap) >= Convert.ToInt16(runningVersion.Snap)))
                            {
                                // A matching entry whose action letter is empty or not R, O or D
                                // is skipped, and the search goes on.
                                if (!string.IsNullOrEmpty(version.Action))
                                {
                                    if (string.Equals(version.Action, "R", System.StringComparison.OrdinalIgnoreCase))
                                    {
                                        return UpgradeAction.UpgradeRequired;
                                    }
                                    else if (string.Equals(version.Action, "O", System.StringComparison.OrdinalIgnoreCase))
                                    {
                                        return UpgradeAction.UpgradeOptional;
                                    }
                                    else if (string.Equals(version.Action, "D", System.StringComparison.OrdinalIgnoreCase))
                                    {
                                        return UpgradeAction.UpgradeDisabled;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // With no matching entry the result stays UpgradeNotAvailable.
            return action;
        }

        private List<UpgradeVersion> GetUpgradeVersions(VersionType versionType)
        {
            List<UpgradeVersion> upgradeVersions;
            upgradeVersions = (from version in _versionList where version.Type == versionType select version).ToList();
            return upgradeVersions;
        }   

        private UpgradeVersion GetRunningVersion()
        {
            Assembly ass = Assembly.GetEntryAssembly();
            System.Version ver = ass.GetName().Version;
            UpgradeVersion upgradeVersion = new UpgradeVersion();

            if (ass != null)
            {
                // The file's product version string replaces the assembly version and must parse
                // as a System.Version.
                System.Diagnostics.FileVersionInfo fVerInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(ass.Location);
                ver = new System.Version(fVerInfo.ProductVersion);
            }
            
            upgradeVersion.Major = ver.Major.ToString();
            upgradeVersion.Minor = ver.Minor.ToString();
            // The build number serves as Snap.
            upgradeVersion.Snap = ver.Build.ToString();
            return upgradeVersion;
        }
    }
}
